using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Backend;
using Microsoft.AspNetCore.Builder;
using Telrevia.DataCraft.Lib.Models;
using Telrevia.DataCraft.Unity;
using Xunit;
using DC = Telrevia.DataCraft.Unity.DataCraft;

namespace Tests.DataCraft
{
	/// <summary>The backend started with a data folder, as the README starts it.</summary>
	public class DataFolderTests : DataCraftTestBase
	{
		private readonly string folder = Path.Combine(Path.GetTempPath(), "datacraft-test-" + Guid.NewGuid().ToString("N"));
		private WebApplication server;

		public DataFolderTests() : base(freeUrl())
		{
			server = start();
		}

		private static string freeUrl()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return $"http://127.0.0.1:{port}";
		}

		private WebApplication start()
		{
			var app = BackendServer.Create(url, folder);
			Task.Run(() => app.StartAsync()).GetAwaiter().GetResult();
			return app;
		}

		public override void Dispose()
		{
			Task.Run(() => server.StopAsync()).GetAwaiter().GetResult();
			Directory.Delete(folder, true);
			base.Dispose();
		}

		[Fact]
		public void DataFolder_KeepsNodesFilesAndEvents_OverARestart()
		{
			Login();
			var note = DC.CreateUserNode<NoteNode>();
			note.Text = "kept";
			Await(DC.ImmediateSaveNewNodeAsync(note));
			note.Attachment = DataCraftFile.CreateEmpty(note, nameof(NoteNode.Attachment));
			Await(note.Attachment.UploadFileAsync(new byte[] { 1, 2, 3 }, "kept.json", note));
			DC.Commit(new DataCraftEvent("session_end", "the last event"));
			Await(DC.PushAsync());

			Task.Run(() => server.StopAsync()).GetAwaiter().GetResult();
			server = start();
			Login();
			var stored = Await(DC.GetNodeAsync<NoteNode>(note.AppIdentifier));
			Assert.Equal("kept", stored.Text);
			Assert.Equal(new byte[] { 1, 2, 3 }, Await(stored.Attachment.DownloadByteArrayAsync()));
			lock (Store)
				Assert.Contains(Store.Events, e => (string)e["type"] == "session_end");
		}
	}
}
