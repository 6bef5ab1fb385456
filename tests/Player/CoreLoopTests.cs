using System;
using System.Linq;
using System.Reflection;
using MiriNor;
using SELTAVEL;
using Tests.Support;
using TMPro;
using UnityEngine;
using Xunit;
using static Tests.Player.PlayedGame;

namespace Tests.Player
{
	/// <summary>The core loop of a played day, driven through the Player's console: clock and fast forward, the end of the day,
	/// the resource bar, notifications, markers, analytics and loading a save.</summary>
	public class CoreLoopTests : IClassFixture<BackendFixture>, IDisposable
	{
		private readonly BackendFixture backend;

		public CoreLoopTests(BackendFixture backend)
		{
			this.backend = backend;
			UnityHost.Reset();
		}

		public void Dispose() => UnityHost.Reset();

		static T Field<T>(object target, string name)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
				if (t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly) is FieldInfo f) return (T)f.GetValue(target);
			throw new MissingFieldException(target.GetType().Name, name);
		}

		static int Steps(TimeManager time) => time.CurrentTime.Hour * TimeManager.minuteStepsPerHour + time.CurrentTime.MinuteStep;

		[Fact]
		public void Time_ClockRunsFastForwardsWhileHeldAndPausesUnderAWindow()
		{
			Start(backend.Url);
			TimeManager time = Singleton<TimeManager>.Instance;
			UnityHost.FrameDeltaTime = 0.1f;
			Assert.True(UnityHost.RunUntil(() => time.CurrentTime.Hour >= 7, 2000));
			TimeUI clock = Singleton<TimeUI>.Instance;
			Assert.Equal(time.CurrentTime.Hour.ToString("00"), Field<TextMeshProUGUI>(clock, "timeHourText").text);
			Assert.Equal(time.CurrentTime.Minute.ToString("00"), Field<TextMeshProUGUI>(clock, "timeMinuteText").text);

			int before = Steps(time);
			Type("hold timesFiveButton 3");                        // 30 frames of 0.1 s at x5: a step each 3 frames and the step's own frame
			Assert.InRange(Steps(time) - before, 6, 8);
			Assert.Equal(1f, time.TimeMultiplier);
			before = Steps(time);
			Type("hold timesTwoButton 3");
			Assert.InRange(Steps(time) - before, 3, 4);         // x1 would make 2
			Assert.Equal(1f, time.TimeMultiplier);

			Type("touch board");
			UnityHost.RunFrames(10);
			Type("press openWindowButton");
			UnityHost.RunFrames(10);
			Assert.True(time.IsTimePaused);
			before = Steps(time);
			UnityHost.RunFrames(100);
			Assert.Equal(before, Steps(time));
			Type("press closeButton");
			UnityHost.RunFrames(30);
			Assert.False(time.IsTimePaused);
		}
	}
}
