using System;
using System.Linq;
using SELTAVEL;
using MiriNor;
using Tests.Support;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static Tests.Player.PlayedGame;
using ConsoleInput = Player.ConsoleInput;

namespace Tests.Player
{
	/// <summary>Progression from the Player: quests and the tutorial, unlocks and talent points, buffs, the trophy case, lessons, special and game events.</summary>
	public class ProgressionTests : IClassFixture<BackendFixture>, IDisposable
	{
		private readonly BackendFixture backend;
		private readonly ITestOutputHelper output;

		public ProgressionTests(BackendFixture backend, ITestOutputHelper output)
		{
			this.backend = backend;
			this.output = output;
			UnityHost.Reset();
		}

		public void Dispose() => UnityHost.Reset();

		/// <summary>Goes through a dialogue as a player does: the first answer where answers are shown, else on.</summary>
		static void Talk()
		{
			for (int i = 0; i < 30 && Shown<AvatarSpeech>() is AvatarSpeech speech && ConsoleInput.Get_Button("continueButton") != null; i++)
			{
				Type(ConsoleInput.Get_Button("response_0") != null ? "press response_0" : "press continueButton");
				UnityHost.RunFrames(30);
			}
		}

		static T Field<T>(object target, string name) => (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);

		[Fact]
		public void Boss_GivesTheFirstTutorialQuest_ShownInTheQuestPanel()
		{
			Start(backend.Url);
			QuestManager quests = Singleton<QuestManager>.Instance;
			UnityHost.FrameDeltaTime = 0.1f;
			UnityHost.RunFrames(200);                                           // the boss walks in

			Type("touch boss");
			UnityHost.RunFrames(60);
			Talk();

			Assert.True(quests.Get_IsQuestActive(Quest.tutorialStartQuestID));
			Assert.NotNull(ConsoleInput.Get_Button("placeButton"));                                 // the boss's horse is to be placed
			QuestListing listing = Shown<QuestListing>();
			Assert.Equal(Quest.tutorialStartQuestID, listing.quest.identifier);
			Assert.Equal(2, listing.GetComponentsInChildren<QuestStepListing>().Length);
			UnityHost.RunFrames(100);
			Assert.False(quests.Get_IsQuestFinished(Quest.tutorialStartQuestID));                  // no horse placed yet

			Type("press hideButton");
			UnityHost.RunFrames(30);
			Assert.False(Field<GameObject>(quests, "isShowingObject").activeSelf);
			Type("press showButton");
			UnityHost.RunFrames(30);
			Assert.True(Field<GameObject>(quests, "isShowingObject").activeSelf);
		}
	}
}
