using System;
using System.Linq;
using System.Text;
using Backend;
using SELTAVEL;
using Tests.Support;
using UnityEngine;
using Xunit;
using static Tests.Player.PlayedGame;

namespace Tests.Player
{
	/// <summary>The tools around a played game: the bug reporter.</summary>
	public class ToolsTests : IClassFixture<BackendFixture>, IDisposable
	{
		private readonly BackendFixture backend;

		public ToolsTests(BackendFixture backend)
		{
			this.backend = backend;
			UnityHost.Reset();
		}

		public void Dispose() => UnityHost.Reset();

		[Fact]
		public void BugReporter_FromTheOptions_UploadsTheReportWithTheSave()
		{
			Start(backend.Url);

			foreach (string command in new[] { "press optionsButton", "press bugReportButton", "type inputField Het hek gaat niet open", "press submitButton" })
			{
				Type(command);
				UnityHost.RunFrames(30);
			}

			DataCraftStore store = DataCraftServer.StoreOf(backend.Url);
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Popup>() != null, 600));   // the thanks
			lock (store)
			{
				DcNode report = store.Nodes.Single(n => n.NodeDefinitionName == "BugReport");
				Assert.Equal("Het hek gaat niet open", report.FieldsOf("Report").Single().Value);
				SaveFile save = JsonUtility.FromJson<SaveFile>(Encoding.UTF8.GetString(store.DataOf(store.FileOf(report.FieldsOf("Save").Single().Value))));
				Assert.Equal(5, save.Get_AllSaveData("building").Count());
			}
		}
	}
}
