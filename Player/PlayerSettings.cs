using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Player
{
	/// <summary>The Player's settings: player.json beside the program, each overridable by an argument (--backend, --downloads, --data, --scene, --platform).</summary>
	public class PlayerSettings
	{
		/// <summary>Address of the backend (sign-in realm, DataCraft and licence bridge).</summary>
		[JsonProperty("backend")] public string Backend = "http://127.0.0.1:5080";
		/// <summary>Address that stands for the game's download host (downloads.example: the latest version per platform); the backend when not set.</summary>
		[JsonProperty("downloads")] public string Downloads;
		/// <summary>Data folder: Application.persistentDataPath and PlayerPrefs.</summary>
		[JsonProperty("data")] public string Data = "./playerdata";
		/// <summary>Build index of the scene to open.</summary>
		[JsonProperty("scene")] public int Scene;
		/// <summary>The platform the game runs as.</summary>
		[JsonProperty("platform")] public RuntimePlatform Platform = RuntimePlatform.WindowsPlayer;

		public const string RealmPath = "/realms/telrevia";
		public const string DataCraftEventsPath = "/datacraft/events";
		public const string DataCraftApiPath = "/datacraft/api";

		public string Realm => Backend.TrimEnd('/') + RealmPath;
		public string DataCraftEvents => Backend.TrimEnd('/') + DataCraftEventsPath;
		public string DataCraftApi => Backend.TrimEnd('/') + DataCraftApiPath;
		public string DataFolder => Path.GetFullPath(Data, AppContext.BaseDirectory);

		public static PlayerSettings Load(string[] args)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "player.json");
			PlayerSettings settings = File.Exists(file) ? JsonConvert.DeserializeObject<PlayerSettings>(File.ReadAllText(file)) : new PlayerSettings();
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				string value = args[i + 1];
				switch (args[i])
				{
					case "--backend": settings.Backend = value; break;
					case "--downloads": settings.Downloads = value; break;
					case "--data": settings.Data = Path.GetFullPath(value); break;
					case "--scene": settings.Scene = int.Parse(value); break;
					case "--platform": settings.Platform = Enum.Parse<RuntimePlatform>(value, true); break;
					default: throw new ArgumentException("Unknown setting " + args[i] + " (use --backend, --downloads, --data, --scene, --platform)");
				}
			}
			return settings;
		}
	}
}
