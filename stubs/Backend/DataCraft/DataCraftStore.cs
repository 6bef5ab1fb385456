// Backend stand-in, DataCraft part: the store of the DataCraft replacement (nodes with their fields and relations,
// stored files and received events), kept in memory and, when a data folder is given, in <dataFolder>/datacraft.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Backend
{
	/// <summary>One stored value of a node; a list field is several fields with the same key.</summary>
	public sealed class DcField
	{
		public string Key { get; set; }
		public string Value { get; set; }
		public string ValueType { get; set; }
		public string Relation { get; set; }
		public string ExtraProperties { get; set; }
	}

	public sealed class DcNode
	{
		public int Id { get; set; }
		public string AppIdentifier { get; set; }
		public string NodeDefinitionName { get; set; }
		/// <summary>global, leaf, unit or user.</summary>
		public string Scope { get; set; }
		public string ScopeId { get; set; }
		public List<DcField> Fields { get; set; } = new List<DcField>();

		public IEnumerable<DcField> FieldsOf(string key) => Fields.Where(f => string.Equals(f.Key, key, StringComparison.OrdinalIgnoreCase));
	}

	public sealed class DcFile
	{
		public string Value { get; set; }
		public string FileName { get; set; }
		public string ContentType { get; set; }
	}

	/// <summary>A node type as the server defines it: the scope new nodes go to and which fields hold lists of files.</summary>
	public sealed class DcDefinition
	{
		public string Scope { get; set; } = "user";
		public List<string> FileLists { get; set; } = new List<string>();
	}

	public sealed class DataCraftStore
	{
		private sealed class State
		{
			public int NextId { get; set; } = 1;
			public List<DcNode> Nodes { get; set; } = new List<DcNode>();
			public List<DcFile> Files { get; set; } = new List<DcFile>();
		}

		private static readonly JsonSerializerOptions json = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, WriteIndented = true };

		public readonly Dictionary<string, DcDefinition> Definitions = new Dictionary<string, DcDefinition>(StringComparer.OrdinalIgnoreCase);
		public readonly HashSet<string> ApiKeys = new HashSet<string>();
		public readonly List<JsonObject> Events = new List<JsonObject>();
		private readonly Dictionary<string, byte[]> fileData = new Dictionary<string, byte[]>();
		private readonly string folder;
		private State state = new State();

		/// <summary>Reads the definitions and seed nodes of every seed/datacraft*.json; then the stored state of the data folder, if any.</summary>
		public DataCraftStore(string seedFolder, string dataFolder)
		{
			folder = string.IsNullOrEmpty(dataFolder) ? null : Path.Combine(dataFolder, "datacraft");
			var seeds = Directory.Exists(seedFolder) ? Directory.GetFiles(seedFolder, "datacraft*.json").OrderBy(f => f).ToList() : new List<string>();
			foreach (var file in seeds)
			{
				var seed = JsonNode.Parse(File.ReadAllText(file)).AsObject();
				foreach (var (type, definition) in seed["definitions"]?.AsObject() ?? new JsonObject())
					Definitions[type] = definition.Deserialize<DcDefinition>(json);
				foreach (var key in seed["apiKeys"]?.AsArray() ?? new JsonArray())
					ApiKeys.Add((string)key);
			}

			if (folder != null && File.Exists(Path.Combine(folder, "state.json")))
			{
				state = JsonSerializer.Deserialize<State>(File.ReadAllText(Path.Combine(folder, "state.json")), json);
				foreach (var line in File.Exists(Path.Combine(folder, "events.jsonl")) ? File.ReadAllLines(Path.Combine(folder, "events.jsonl")) : Array.Empty<string>())
					Events.Add(JsonNode.Parse(line).AsObject());
				return;
			}

			foreach (var file in seeds)
				foreach (var seedNode in JsonNode.Parse(File.ReadAllText(file))["nodes"]?.AsArray() ?? new JsonArray())
					add_seedNode(seedNode.AsObject());
			Save();
		}

		public DcDefinition DefinitionOf(string type) => Definitions.TryGetValue(type, out var d) ? d : new DcDefinition();

		public IEnumerable<DcNode> Nodes => state.Nodes;

		public DcNode Find(string type, string appIdentifier) =>
			state.Nodes.FirstOrDefault(n => string.Equals(n.NodeDefinitionName, type, StringComparison.OrdinalIgnoreCase) && n.AppIdentifier == appIdentifier);

		public DcNode Find(int id) => state.Nodes.FirstOrDefault(n => n.Id == id);

		public DcNode Create(string type, string appIdentifier, string scope, string scopeId)
		{
			var node = new DcNode { Id = state.NextId++, NodeDefinitionName = type, AppIdentifier = appIdentifier, Scope = scope, ScopeId = scopeId };
			state.Nodes.Add(node);
			return node;
		}

		public void Delete(DcNode node)
		{
			state.Nodes.Remove(node);
			foreach (var field in node.Fields.Where(f => f.ValueType == "File").ToList())
				DeleteFile(field.Value);
		}

		public DcFile FileOf(string value) => state.Files.FirstOrDefault(f => f.Value == value);

		public byte[] DataOf(DcFile file)
		{
			if (fileData.TryGetValue(file.Value, out var data))
				return data;
			return folder == null ? null : File.ReadAllBytes(Path.Combine(folder, "files", file.Value));
		}

		public DcFile AddFile(string fileName, string contentType, byte[] data)
		{
			var file = new DcFile { Value = Guid.NewGuid().ToString("N") + Path.GetExtension(fileName).ToLowerInvariant(), FileName = fileName, ContentType = contentType };
			state.Files.Add(file);
			if (folder == null)
				fileData[file.Value] = data;
			else
			{
				Directory.CreateDirectory(Path.Combine(folder, "files"));
				File.WriteAllBytes(Path.Combine(folder, "files", file.Value), data);
			}
			return file;
		}

		public void DeleteFile(string value)
		{
			var file = FileOf(value);
			if (file == null)
				return;
			state.Files.Remove(file);
			fileData.Remove(value);
			if (folder != null && File.Exists(Path.Combine(folder, "files", value)))
				File.Delete(Path.Combine(folder, "files", value));
		}

		public void AddEvent(JsonObject dcEvent)
		{
			Events.Add(dcEvent);
			if (folder != null)
				File.AppendAllText(Path.Combine(folder, "events.jsonl"), dcEvent.ToJsonString() + "\n");
		}

		/// <summary>Writes the nodes and file list to the data folder (nothing without one).</summary>
		public void Save()
		{
			if (folder == null)
				return;
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "state.json"), JsonSerializer.Serialize(state, json));
		}

		/// <summary>A seed node in its plain form: {type, appIdentifier, scope, scopeId, fields: {key: "value" | ["v1", ...] | {relation, value} | [{relation, value}, ...]}}.</summary>
		private void add_seedNode(JsonObject seedNode)
		{
			string type = (string)seedNode["type"];
			var node = Create(type, (string)seedNode["appIdentifier"], (string)seedNode["scope"] ?? DefinitionOf(type).Scope, (string)seedNode["scopeId"]);
			foreach (var (key, value) in seedNode["fields"]?.AsObject() ?? new JsonObject())
				foreach (var item in value is JsonArray array ? array.ToList() : new List<JsonNode> { value })
					node.Fields.Add(item is JsonObject relation
						? new DcField { Key = key, ValueType = "NodeRelation", Relation = (string)relation["relation"], Value = (string)relation["value"] }
						: new DcField { Key = key, ValueType = "String", Value = item?.ToString() });
		}
	}
}
