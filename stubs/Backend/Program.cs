// Backend stand-in: one small program that plays the servers the game talks to, on loopback only:
// the sign-in server (SignIn/, a plain stand-in for Keycloak and the licence bridge) and the
// DataCraft server (DataCraft/, a small working replacement), and the game's download host (seed/downloads: the latest version per platform). Start: dotnet run --project stubs/Backend -- [url] [dataFolder]
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;

namespace Backend
{
	public static class BackendServer
	{
		public const string DefaultUrl = "http://127.0.0.1:5080";

		/// <summary>Builds the server on the given loopback url; dataFolder may be null (memory only).</summary>
		public static WebApplication Create(string url, string dataFolder = null)
		{
			var builder = WebApplication.CreateBuilder();
			builder.WebHost.UseUrls(url);
			builder.Logging.SetMinimumLevel(LogLevel.Warning);
			var app = builder.Build();
			SignInServer.Map(app, url, dataFolder);
			DataCraftServer.Map(app, url, dataFolder);
			app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.Combine(AppContext.BaseDirectory, "seed", "downloads")) });
			return app;
		}

		public static async Task Main(string[] args)
		{
			string url = args.Length > 0 ? args[0] : DefaultUrl;
			string dataFolder = args.Length > 1 ? args[1] : null;
			var app = Create(url, dataFolder);
			Console.WriteLine($"Backend stand-in listening on {url}");
			await app.RunAsync();
		}
	}
}
