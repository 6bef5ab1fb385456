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

		/// <summary>Plays on to the start of that day (days count from 0) as a player does: each evening's end-of-day screen, then continue.</summary>
		static void PlayToDay(int day)
		{
			UnityHost.FrameDeltaTime = 0.5f;
			while (Singleton<TimeManager>.Instance.CurrentDay < day)
			{
				GameManager today = UnityEngine.Object.FindAnyObjectByType<GameManager>();
				Assert.True(UnityHost.RunUntil(() => today == null, 20000));                 // the evening's save reloads the scene
				UnityHost.RunFrames(60);
				Type("press continueButton");
				Assert.True(UnityHost.RunUntil(() => InputManager.Instance.Get_CurrentInputPhase() != InputManager.InputPhase.DISABLED, 1200));
			}
			UnityHost.FrameDeltaTime = 0.1f;
		}

		static string[] Characters() => UnityEngine.Object.FindObjectsByType<CharacterModel>(FindObjectsSortMode.None).Select(m => m.Get_PrefabKey()).ToArray();

		[Fact]
		public void SpecialEvents_TheVetBringsTheDogOnDayFive_TheSalesmanUnlocksTheLawnmowerOnDayEight()
		{
			Start(backend.Url);
			PlayToDay(5);
			Assert.True(UnityHost.RunUntil(() => Characters().Contains("doctor") && Characters().Contains("dog"), 300));
			Assert.True(UnityHost.RunUntil(() => PastTheGate("doctor"), 600));  // the vet walks up
			int money = Singleton<FinanceManager>.Instance.Money;

			Type("touch doctor");
			UnityHost.RunFrames(60);
			Talk();                                                              // yes, the dog stays
			UnityHost.RunFrames(60);
			Type("press placeButton");                                          // the free doghouse where the camera looks
			UnityHost.RunFrames(300);

			Assert.Contains("doghouse", Singleton<BuildingManager>.Instance.Get_Instances().Select(b => b.TypeID));
			Assert.Equal(money, Singleton<FinanceManager>.Instance.Money);
			Assert.DoesNotContain("doctor", Characters());                      // the vet left
			Assert.Contains("dog", Characters());

			PlayToDay(8);
			Assert.True(UnityHost.RunUntil(() => Characters().Contains("salesman"), 300));
			Assert.True(UnityHost.RunUntil(() => PastTheGate("salesman"), 600)); // he walks up
			Assert.False(Singleton<UnlockManager>.Instance.Get_HasUnlock(UnlockType.Buildings_Lawnmower));
			Type("touch salesman");
			UnityHost.RunFrames(60);
			Type("press continueButton");
			UnityHost.RunFrames(30);
			Type("press response_1");                                            // no, thanks
			UnityHost.RunFrames(30);
			Talk();
			UnityHost.RunFrames(300);

			Assert.True(Singleton<UnlockManager>.Instance.Get_HasUnlock(UnlockType.Buildings_Lawnmower));
			Assert.True(Singleton<QuestManager>.Instance.Get_IsQuestTriggerable("quest_buildings_lawnmower"));
			Assert.DoesNotContain("lawnmowerbase", Singleton<BuildingManager>.Instance.Get_Instances().Select(b => b.TypeID));
			Assert.DoesNotContain("salesman", Characters());                    // he left
			Assert.DoesNotContain(UnityHost.Log, l => l.type == LogType.Exception && l.message.Contains("SpecialEventManager"));
		}
	}
}
