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

		/// <summary>Listeners of the game's static events whose object was destroyed with the last day's scene.</summary>
		static string[] DestroyedListeners()
		{
			var events = new (string name, UnityEngine.Events.UnityEventBase e)[] { ("onTimePauseChange", TimeManager.onTimePauseChange), ("onTimeMultiplierChange", TimeManager.onTimeMultiplierChange),
				("onNewMinuteStep", TimeManager.onNewMinuteStep), ("onNewHourStep", TimeManager.onNewHourStep), ("onStartOfDay", TimeManager.onStartOfDay), ("onEndOfDay", TimeManager.onEndOfDay),
				("onMoneyChange", FinanceManager.onMoneyChange), ("onSeasonSet", EnvironmentManager.onSeasonSet), ("onWindowAdded", SELTAVEL.WindowManager.onWindowAdded),
				("onLocalizationLoaded", LocalizationManager.onLocalizationLoaded), ("onStateChange", WallState.onStateChange) };
			FieldInfo listeners = typeof(UnityEngine.Events.UnityEventBase).GetField("listeners", BindingFlags.Instance | BindingFlags.NonPublic);
			return events.SelectMany(e => ((System.Collections.Generic.List<Delegate>)listeners.GetValue(e.e))
				.Where(d => d.Target is UnityEngine.Object o && o == null).Select(d => e.name + ": " + d.Method.DeclaringType.Name + "." + d.Method.Name)).ToArray();
		}

		/// <summary>The errors logged since then, but the ground plane's missing LOD material ("lod, season": its materials are the world's part).</summary>
		static string[] Errors(int from) => UnityHost.Log.Skip(from).Where(l => (l.type == LogType.Error || l.type == LogType.Exception)
			&& !System.Text.RegularExpressions.Regex.IsMatch(l.message, @"^\d+, -?\d+$")).Select(l => l.message).ToArray();

		[Fact]
		public void ThreeDays_EachEndsSavedOnlineAndTheNextStartsWithoutStaleListeners()
		{
			Start(backend.Url);
			int logFrom = UnityHost.Log.Count;
			UnityHost.FrameDeltaTime = 0.1f;
			for (int day = 1; day <= 3; day++)
			{
				GameManager today = UnityEngine.Object.FindAnyObjectByType<GameManager>();
				Assert.True(UnityHost.RunUntil(() => today == null, 20000));       // 20:00, the end-of-day screen, the save, the reload
				UnityHost.RunFrames(120);
				Assert.NotNull(Shown<EndOfDayScreen>());                            // the start-of-day screen
				Assert.Equal(day, Singleton<TimeManager>.Instance.CurrentDay);
				Assert.Empty(DestroyedListeners());
				Type("press continueButton");
				Assert.True(UnityHost.RunUntil(() => InputManager.Instance.Get_CurrentInputPhase() != InputManager.InputPhase.DISABLED, 1200));
			}
			Assert.Equal(3, UnityHost.Log.Skip(logFrom).Count(l => l.message == "SaveFile uploaded"));
			Assert.Empty(Errors(logFrom));
		}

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
