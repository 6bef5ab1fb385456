using System.Net;
using System.Net.Sockets;
using Backend;
using Microsoft.AspNetCore.Builder;

namespace Tests.Support
{
	/// <summary>The backend stand-in started in-process on a free loopback port, shared by a test class.</summary>
	public sealed class BackendFixture : System.IDisposable
	{
		public string Url { get; }
		private readonly WebApplication app;

		public BackendFixture()
		{
			// Port 0 makes the OS choose a free port.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			// Released here so the backend can bind it.
			listener.Stop();
			Url = $"http://127.0.0.1:{port}";
			app = BackendServer.Create(Url);
			// Constructors cannot await, so startup blocks until listening.
			app.StartAsync().GetAwaiter().GetResult();
		}

		public void Dispose() => app.StopAsync().GetAwaiter().GetResult();
	}
}
