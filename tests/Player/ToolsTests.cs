using System;
using System.Linq;
using System.Text;
using Backend;
using MiriNor;
using SELTAVEL;
using Tests.Support;
using UnityEngine;
using Xunit;
using static Tests.Player.PlayedGame;
using AudioManager = SELTAVEL.AudioManager;

namespace Tests.Player
{
	/// <summary>The tools around a played game: the bug reporter and viewer, the cheats, music and volume.</summary>
	public class ToolsTests : IClassFixture<BackendFixture>, IDisposable
	{
		private readonly BackendFixture backend;

		public ToolsTests(BackendFixture backend)
		{
			this.backend = backend;
			UnityHost.Reset();
		}

		public void Dispose() => UnityHost.Reset();

		static void ReportABug()
		{
			foreach (string command in new[] { "press optionsButton", "press bugReportButton", "type inputField Het hek gaat niet open", "press submitButton" })
			{
				Type(command);
				UnityHost.RunFrames(30);
			}
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Popup>() != null, 600));   // the thanks
		}

		[Fact]
		public void BugReporter_FromTheOptions_UploadsTheReportWithTheSave()
		{
			Start(backend.Url);

			ReportABug();

			DataCraftStore store = DataCraftServer.StoreOf(backend.Url);
			lock (store)
			{
				DcNode report = store.Nodes.Last(n => n.NodeDefinitionName == "BugReport");
				Assert.Equal("Het hek gaat niet open", report.FieldsOf("Report").Single().Value);
				SaveFile save = JsonUtility.FromJson<SaveFile>(Encoding.UTF8.GetString(store.DataOf(store.FileOf(report.FieldsOf("Save").Single().Value))));
				Assert.Equal(5, save.Get_AllSaveData("building").Count());
			}
		}
	

		[Fact]
		public void BugReportViewer_ListsTheReports_AndRunsTheReportedSave()
		{
			Start(backend.Url);
			ReportABug();

			LogIn(backend.Url, "beheer", "zadel");                                 // the GlobalAdmin, a new run
			Type("scene 3");
			Assert.True(UnityHost.RunUntil(() => Shown<Window_BugReportViewer_Listing>() != null, 600));
			Type("press openSaveFileButton");
			Assert.True(UnityHost.RunUntil(() => Shown<Window_BugReportViewer>() == null && Singleton<BuildingManager>.Instance.Get_Instances().Count() == 5, 600));
			Assert.Equal(new[] { "house", "shed_0", "board", "mailbox", "stable_small_0" }, Singleton<BuildingManager>.Instance.Get_Instances().Select(b => b.TypeID));
		}

		static void Press(string button)
		{
			Type("press " + button);
			UnityHost.RunFrames(10);
		}

		[Fact]
		public void Cheats_FromTheCheatTreeAndKeypad_GiveMoneyTalentAndFinishTheTutorial()
		{
			Start(backend.Url);
			Type("hold cheatTree 2");
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Dev_Access>() != null, 300));
			foreach (string key in "201180".Select(digit => "key_" + digit).Append("enterKey"))
				Press(key);
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Dev_Cheats>() != null, 300));
			int money = Singleton<FinanceManager>.Instance.Money, talent = Singleton<UnlockManager>.Instance.UnclaimedTalentPoints;

			Press("giveMoneyButton");
			Assert.Equal(money + 10000, Singleton<FinanceManager>.Instance.Money);
			Press("giveTalentPointButton");
			Assert.Equal(talent + 1, Singleton<UnlockManager>.Instance.UnclaimedTalentPoints);
			Press("finishTutorialButton");
			Assert.True(Singleton<QuestManager>.Instance.Get_IsTutorialFinished());
		}

		[Fact]
		public void Music_TheRadioChangesTracks_VolumeAndMuteSetTheMasterVolume()
		{
			Start(backend.Url);
			AudioSource music = Singleton<MusicManager>.Instance.GetComponentInChildren<AudioSource>();
			string[] tracks = { "country", "pop", "classic" };
			Assert.True(UnityHost.RunUntil(() => music.isPlaying, 60));                           // the day fades the radio in
			int track = Array.IndexOf(tracks, music.clip.name);
			Type("touch radio");
			Assert.True(UnityHost.RunUntil(() => track + 1 == tracks.Length ? !music.isPlaying : music.clip.name == tracks[track + 1], 60));

			foreach (string command in new[] { "press optionsButton", "set volumeSlider 0.4" })
			{
				Type(command);
				UnityHost.RunFrames(30);
			}
			Assert.Equal(0.4f, AudioManager.Get_Volume(AudioManager.Channel.Master), 2);
			Assert.Equal(0.4f, music.volume, 2);
			Press("muteButton");
			Assert.Equal(0f, AudioManager.Get_Volume(AudioManager.Channel.Master));
			Assert.Equal(0f, music.volume);
			Press("muteButton");
			Assert.Equal(1f, AudioManager.Get_Volume(AudioManager.Channel.Master));
		}
	}
}
