using System;
using System.Linq;
using SELTAVEL;
using MiriNor;
using Tests.Support;
using UnityEngine;
using Xunit;
using static Tests.Player.PlayedGame;
using ConsoleInput = Player.ConsoleInput;

namespace Tests.Player
{
	/// <summary>Progression from the Player: quests and the tutorial, unlocks and talent points, buffs, the trophy case, lessons, special and game events.</summary>
	public class ProgressionTests : IClassFixture<BackendFixture>, IDisposable
	{
		private readonly BackendFixture backend;

		public ProgressionTests(BackendFixture backend)
		{
			this.backend = backend;
			UnityHost.Reset();
		}

		public void Dispose() => UnityHost.Reset();

		/// <summary>Goes through a dialogue as a player does: the first answer where answers are shown, else on.</summary>
		static void Talk()
		{
			for (int i = 0; i < 30 && Shown<AvatarSpeech>() != null && ConsoleInput.Get_Button("continueButton") != null; i++)
			{
				Type(ConsoleInput.Get_Button("response_0") != null ? "press response_0" : "press continueButton");
				UnityHost.RunFrames(30);
			}
		}

		static T Field<T>(object target, string name) => (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);

		[Fact]
		public void Tutorial_TheBossGivesAQuest_ShownInThePanel_PlacingHisHorsesFinishesIt_TheNextOneFollows()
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

			for (int i = 0; i < 2; i++)                                          // each horse into a free box of the stable: the camera's middle picks it
			{
				DragCameraOnto(UnityEngine.Object.FindObjectsByType<HorseArea_Stable>(FindObjectsSortMode.None).OrderBy(b => b.name).First(b => b.Get_HasRoom()));
				Type("press placeButton");
				UnityHost.RunFrames(60);
			}
			Assert.Equal(2, Singleton<HorseManager>.Instance.Get_HorseCount());
			Assert.True(UnityHost.RunUntil(() => quests.Get_IsQuestFinished(Quest.tutorialStartQuestID), 300));
			Assert.Null(Shown<QuestListing>());

			UnityHost.RunFrames(100);
			Type("touch boss");                                                  // the next quest
			UnityHost.RunFrames(60);
			Talk();
			Assert.True(quests.Get_IsQuestActive("quest_tutorial2"));
			Assert.True(Singleton<UnlockManager>.Instance.Get_HasUnlock(UnlockType.Service_Manure));
			Assert.True(quests.Get_IsQuestTriggerable("quest_tutorial3"));
		}
	}
}
