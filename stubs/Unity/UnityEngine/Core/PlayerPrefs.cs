// Stand-in for Unity: PlayerPrefs, kept in a JSON file in the persistent data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		/// <summary>
		/// Calls from any thread are serialized by this lock in this stub, while Unity allows
		/// PlayerPrefs only on the main thread and throws elsewhere.
		/// </summary>
		static readonly object gate = new object();

		internal static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

		internal static void ClearCache() { lock (gate) values = null; }

		static Dictionary<string, object> load()
		{
			if (values != null) return values;
			values = new Dictionary<string, object>();
			if (!File.Exists(FilePath)) return values;
			using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(FilePath));
			foreach (JsonProperty p in doc.RootElement.EnumerateObject())
			{
				string type = p.Value.GetProperty("t").GetString();
				JsonElement v = p.Value.GetProperty("v");
				values[p.Name] = type == "i" ? v.GetInt32() : type == "f" ? (object)v.GetSingle() : v.GetString();
			}
			return values;
		}

		static void write()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			using var stream = new MemoryStream();
			using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
			{
				w.WriteStartObject();
				foreach (var kv in values)
				{
					w.WriteStartObject(kv.Key);
					switch (kv.Value)
					{
						case int i: w.WriteString("t", "i"); w.WriteNumber("v", i); break;
						case float f: w.WriteString("t", "f"); w.WriteNumber("v", f); break;
						default: w.WriteString("t", "s"); w.WriteString("v", (string)kv.Value); break;
					}
					w.WriteEndObject();
				}
				w.WriteEndObject();
			}
			File.WriteAllBytes(FilePath, stream.ToArray());
		}

		/// <summary>
		/// Each set or DeleteKey writes the whole file at once in this stub, unlike Unity, which
		/// keeps changes in memory until Save or quit.
		/// </summary>
		static void set(string key, object value) { lock (gate) { load()[key] = value; write(); } }
		static T get<T>(string key, T defaultValue) { lock (gate) return load().TryGetValue(key, out object v) && v is T t ? t : defaultValue; }

		public static void SetInt(string key, int value) => set(key, value);
		public static void SetFloat(string key, float value) => set(key, value);
		public static void SetString(string key, string value) => set(key, value ?? "");
		public static int GetInt(string key) => get(key, 0);
		public static int GetInt(string key, int defaultValue) => get(key, defaultValue);
		public static float GetFloat(string key) => get(key, 0f);
		public static float GetFloat(string key, float defaultValue) => get(key, defaultValue);
		public static string GetString(string key) => get(key, "");
		public static string GetString(string key, string defaultValue) => get(key, defaultValue);
		public static bool HasKey(string key) { lock (gate) return load().ContainsKey(key); }
		public static void DeleteKey(string key) { lock (gate) { if (load().Remove(key)) write(); } }
		public static void Save() { lock (gate) { load(); write(); } }
	}
}
