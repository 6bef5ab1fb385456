// Backend stand-in, DataCraft part: a small working replacement of the DataCraft server that MHDataCraftClient talks to.
// Events base: {url}/datacraft/events (seed, event chunks); API base: {url}/datacraft/api (nodes, queries, files).
// Callers sign in with a Bearer access token of the sign-in part (or an X-API-KEY from the seed); users see global,
// leaf and unit nodes and their own user nodes; a teacher of a group (its Teachers field) also those of its Players.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Backend
{
	public static class DataCraftServer
	{
		public const string EventsPath = "/datacraft/events";
		public const string ApiPath = "/datacraft/api";
		/// <summary>Largest file an upload may carry.</summary>
		public const int MaxUploadBytes = 8 * 1024 * 1024;
		public static readonly string[] AllowedExtensions = { ".png", ".jpg", ".jpeg", ".gif", ".json", ".txt", ".pdf", ".docx", ".xlsx", ".pptx", ".mp4" };

		private sealed class Caller
		{
			public string Sub;
			public bool Admin;
		}

		private static readonly ConcurrentDictionary<string, DataCraftStore> stores = new ConcurrentDictionary<string, DataCraftStore>();

		/// <summary>The store served at this base url (for a host: what the server holds; lock it while reading).</summary>
		public static DataCraftStore StoreOf(string baseUrl) => stores[baseUrl.TrimEnd('/')];

		public static void Map(WebApplication app, string baseUrl, string dataFolder)
		{
			var store = new DataCraftStore(Path.Combine(AppContext.BaseDirectory, "seed"), dataFolder);
			stores[baseUrl.TrimEnd('/')] = store;
			var events = app.MapGroup(EventsPath);
			var api = app.MapGroup(ApiPath);

			events.MapPost("/seed", handler(baseUrl, store, seed));
			events.MapPost("/event/chunk", handler(baseUrl, store, eventChunk));
			api.MapPost("/nodes", handler(baseUrl, store, createNode));
			api.MapPatch("/nodes/{id:int}", handler(baseUrl, store, patchNode));
			api.MapGet("/nodes/byTypeAndAppId/{type}/{appId}", handler(baseUrl, store, (ctx, s, c, body) => getNode(ctx, s, c, false)));
			api.MapDelete("/nodes/byTypeAndAppId/{type}/{appId}", handler(baseUrl, store, (ctx, s, c, body) => getNode(ctx, s, c, true)));
			api.MapGet("/nodes/byTypeAndAppId/{type}/{appId}/field/{prop}", handler(baseUrl, store, getField));
			api.MapGet("/nodes/byId/{id:int}/field/{prop}", handler(baseUrl, store, getField));
			api.MapPost("/query/nodes/{type}", handler(baseUrl, store, query));
			api.MapPost("/files/upload", handler(baseUrl, store, upload));
			api.MapGet("/files/download", handler(baseUrl, store, download));
			api.MapDelete("/files/nodes/{type}/{appId}/{prop}/{value}", handler(baseUrl, store, deleteFile));
		}

		/// <summary>Checks the caller, reads a JSON body and runs the handler with the store locked.</summary>
		private static Delegate handler(string baseUrl, DataCraftStore store, Func<HttpContext, DataCraftStore, Caller, JsonNode, IResult> f)
		{
			return (Func<HttpContext, Task<IResult>>)(async ctx =>
			{
				var caller = callerOf(ctx, baseUrl, store);
				if (caller == null)
					return Results.Text("Niet ingelogd: een geldig access token of API key is nodig.", statusCode: 401);
				JsonNode body = null;
				if (ctx.Request.ContentType?.StartsWith("application/json") == true)
				{
					string text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
					try
					{
						body = string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
					}
					catch (JsonException e)
					{
						return Results.Text("Ongeldige JSON: " + e.Message, statusCode: 400);
					}
				}
				if (ctx.Request.HasFormContentType)
					await ctx.Request.ReadFormAsync();
				lock (store)
					return f(ctx, store, caller, body);
			});
		}

		private static Caller callerOf(HttpContext ctx, string baseUrl, DataCraftStore store)
		{
			string apiKey = ctx.Request.Headers["X-API-KEY"];
			if (!string.IsNullOrEmpty(apiKey))
				return store.ApiKeys.Contains(apiKey) ? new Caller { Admin = true } : null;
			string authorization = ctx.Request.Headers.Authorization;
			if (authorization == null || !authorization.StartsWith("Bearer "))
				return null;
			SignInRealm realm;
			try
			{
				realm = SignInServer.RealmOf(baseUrl);
			}
			catch (KeyNotFoundException)
			{
				return null;
			}
			JsonObject claims;
			SignInUser user;
			lock (realm)
			{
				claims = realm.ReadAccessToken(authorization.Substring("Bearer ".Length).Trim());
				user = claims == null ? null : realm.FindUser((string)claims["sub"]);
			}
			if (user == null)
				return null;
			return new Caller { Sub = user.Sub, Admin = user.Profile?["GlobalAdmin"]?.GetValue<bool>() == true };
		}

		#region permissions
		private static bool isTeacherOf(DataCraftStore store, string teacher, string student) =>
			teacher != null && store.Nodes.Any(n => string.Equals(n.NodeDefinitionName, "Group", StringComparison.OrdinalIgnoreCase)
				&& n.FieldsOf("Teachers").Any(f => f.Value == teacher) && n.FieldsOf("Players").Any(f => f.Value == student));

		private static bool canRead(DataCraftStore store, Caller caller, DcNode node) =>
			caller.Admin || node.Scope != "user" || node.ScopeId == caller.Sub || isTeacherOf(store, caller.Sub, node.ScopeId);

		private static bool canWrite(Caller caller, DcNode node) => caller.Admin || (node.Scope == "user" && node.ScopeId == caller.Sub);

		private static IResult forbidden(DcNode node) =>
			Results.Text($"Geen toegang tot {node.NodeDefinitionName} '{node.AppIdentifier}'.", statusCode: 403);

		private static IResult notFound(string what) => Results.Text($"{what} niet gevonden.", statusCode: 404);
		#endregion

		#region values
		/// <summary>A property of a JSON object whatever the casing of its name (camelCase from seeds, PascalCase from immediate saves).</summary>
		private static JsonNode get(JsonNode o, string name) =>
			o is JsonObject obj ? obj.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value : null;

		private static string getString(JsonNode o, string name) => get(o, name) is JsonValue v ? v.ToString() : null;

		/// <summary>The value mode: a name (set, append, remove, deleteAll) or its number.</summary>
		private static string modeOf(JsonNode value)
		{
			var mode = get(value, "mode");
			if (mode == null)
				return "set";
			if (mode.GetValueKind() == JsonValueKind.Number)
				return new[] { "set", "append", "remove", "deleteall" }[mode.GetValue<int>()];
			return mode.ToString().ToLowerInvariant();
		}

		/// <summary>Applies DataCraftEventValues to a node: file fields only change by upload; a relation with values seeds the related node too.</summary>
		private static string applyValues(DataCraftStore store, Caller caller, DcNode node, JsonNode values)
		{
			foreach (var value in values as JsonArray ?? new JsonArray())
			{
				string key = getString(value, "key"), type = getString(value, "type"), text = getString(value, "value"), relation = getString(value, "relation");
				if (string.Equals(type, "File", StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(key))
					continue;
				if (!string.IsNullOrEmpty(relation) && get(value, "relationValues") is JsonArray related && related.Count > 0)
				{
					var error = seedNode(store, caller, relation, text, related, out _);
					if (error != null)
						return error;
				}
				var field = new DcField { Key = key, Value = text, ValueType = !string.IsNullOrEmpty(relation) ? "NodeRelation" : type ?? "String", Relation = relation };
				switch (modeOf(value))
				{
					case "append":
						if (text != null)
							node.Fields.Add(field);
						break;
					case "remove":
						node.Fields.RemoveAll(f => string.Equals(f.Key, key, StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(text) || f.Value == text));
						break;
					case "deleteall":
						node.Fields.RemoveAll(f => string.Equals(f.Key, key, StringComparison.OrdinalIgnoreCase));
						break;
					default:
						node.Fields.RemoveAll(f => string.Equals(f.Key, key, StringComparison.OrdinalIgnoreCase));
						if (text != null)
							node.Fields.Add(field);
						break;
				}
			}
			return null;
		}

		/// <summary>Creates or updates the node type/appId (a new id when appId is empty); null or the error text.</summary>
		private static string seedNode(DataCraftStore store, Caller caller, string type, string appId, JsonNode values, out string generated)
		{
			generated = null;
			if (string.IsNullOrEmpty(appId))
				appId = generated = Guid.NewGuid().ToString();
			var node = store.Find(type, appId);
			if (node == null)
			{
				string scope = store.DefinitionOf(type).Scope;
				string scopeId = scope != "user" ? null : string.Equals(type, "User", StringComparison.OrdinalIgnoreCase) ? appId : caller.Sub;
				if (scope == "user" ? scopeId != caller.Sub && !caller.Admin : !caller.Admin)
					return $"Geen toegang om {type} '{appId}' aan te maken.";
				node = store.Create(type, appId, scope, scopeId);
			}
			else if (!canWrite(caller, node))
				return $"Geen toegang tot {type} '{appId}'.";
			return applyValues(store, caller, node, values);
		}

		private static JsonObject nodeJson(DcNode node, IEnumerable<string> fields = null) => new JsonObject
		{
			["id"] = node.Id,
			["appIdentifier"] = node.AppIdentifier,
			["nodeDefinitionName"] = node.NodeDefinitionName,
			["scope"] = node.Scope,
			["scopeId"] = node.ScopeId,
			["fields"] = new JsonArray(node.Fields.Where(f => fields == null || fields.Contains(f.Key, StringComparer.OrdinalIgnoreCase)).Select(fieldJson).ToArray()),
		};

		private static JsonNode fieldJson(DcField field) => new JsonObject
		{
			["key"] = field.Key,
			["value"] = field.Value,
			["valueType"] = field.ValueType,
			["relation"] = field.Relation,
			["extraProperties"] = field.ExtraProperties,
		};

		private static IResult json(JsonNode node) => Results.Text(node.ToJsonString(), "application/json");
		#endregion

		#region seed and events
		private static IResult seed(HttpContext ctx, DataCraftStore store, Caller caller, JsonNode body)
		{
			if (body is not JsonArray items)
				return Results.Text("De seed moet een lijst van waarden zijn.", statusCode: 400);
			var generatedIds = new JsonArray();
			for (int i = 0; i < items.Count; i++)
			{
				string type = getString(items[i], "relation");
				if (string.IsNullOrEmpty(type))
					return Results.Text($"Waarde {i} heeft geen relation (het node-type).", statusCode: 400);
				var error = seedNode(store, caller, type, getString(items[i], "value"), get(items[i], "relationValues"), out var generated);
				if (error != null)
					return Results.Text(error, statusCode: 403);
				if (generated != null)
					generatedIds.Add(new JsonObject { ["generatedAppId"] = generated, ["index"] = i });
			}
			store.Save();
			return json(new JsonObject { ["generatedIds"] = generatedIds });
		}

		/// <summary>Stores a chunk of events. A chunk that is not a list of events with a type and a timestamp is refused whole (400);
		/// an event whose relation value names no node type or node is stored neither and listed in failures.</summary>
		private static IResult eventChunk(HttpContext ctx, DataCraftStore store, Caller caller, JsonNode body)
		{
			if (body is not JsonArray chunk || chunk.Any(e => e is not JsonObject || string.IsNullOrEmpty(getString(e, "type"))
				|| !DateTime.TryParse(getString(e, "timestamp"), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out _)))
				return Results.Text("Ongeldige chunk: elk event heeft een type en een timestamp nodig.", statusCode: 400);
			var failures = new JsonArray();
			foreach (JsonObject dcEvent in chunk.Cast<JsonObject>().ToList())
			{
				var badRelation = (get(dcEvent, "values") as JsonArray ?? new JsonArray()).FirstOrDefault(v => getString(v, "type") == "NodeRelation"
					&& (string.IsNullOrEmpty(getString(v, "relation")) || string.IsNullOrEmpty(getString(v, "value"))));
				if (badRelation != null)
				{
					failures.Add($"Event {getString(dcEvent, "type")}: relatie '{getString(badRelation, "key")}' mist een node-type of identifier.");
					continue;
				}
				dcEvent["receivedBy"] = caller.Sub;
				store.AddEvent((JsonObject)dcEvent.DeepClone());
			}
			return json(new JsonObject { ["failures"] = failures });
		}
		#endregion

		#region nodes
		private static IResult createNode(HttpContext ctx, DataCraftStore store, Caller caller, JsonNode body)
		{
			string type = getString(body, "nodeDefinitionName"), appId = getString(body, "appIdentifier");
			if (string.IsNullOrEmpty(type))
				return Results.Text("NodeDefinitionName ontbreekt.", statusCode: 400);
			if (string.IsNullOrEmpty(appId))
				appId = Guid.NewGuid().ToString();
			var node = store.Find(type, appId);
			if (node == null)
			{
				string scope = getString(body, "scope") switch
				{
					"global" => "global", "leaf" or "workspace" => "leaf", "unit" => "unit", "user" => "user",
					_ => store.DefinitionOf(type).Scope,
				};
				string scopeId = getString(body, "scopeId");
				if (scope == "user" && string.IsNullOrEmpty(scopeId))
					scopeId = caller.Sub;
				if (scope == "leaf" && string.IsNullOrEmpty(scopeId))
					scopeId = ctx.Request.Headers["DefaultLeafScopeId"];
				if (!caller.Admin && (scope != "user" || scopeId != caller.Sub))
					return Results.Text($"Geen toegang om {type} in scope {scope} aan te maken.", statusCode: 403);
				node = store.Create(type, appId, scope, scopeId);
			}
			else if (!canWrite(caller, node))
				return forbidden(node);
			var error = applyValues(store, caller, node, get(body, "dataCraftValues"));
			store.Save();
			return error != null ? Results.Text(error, statusCode: 403) : json(nodeJson(node));
		}

		private static IResult patchNode(HttpContext ctx, DataCraftStore store, Caller caller, JsonNode body)
		{
			var node = store.Find(int.Parse((string)ctx.Request.RouteValues["id"]));
			if (node == null)
				return notFound($"Node {ctx.Request.RouteValues["id"]}");
			if (!canWrite(caller, node))
				return forbidden(node);
			var error = applyValues(store, caller, node, get(body, "dataCraftValues"));
			store.Save();
			return error != null ? Results.Text(error, statusCode: 403) : json(nodeJson(node));
		}

		private static IResult getNode(HttpContext ctx, DataCraftStore store, Caller caller, bool delete)
		{
			string type = (string)ctx.Request.RouteValues["type"], appId = (string)ctx.Request.RouteValues["appId"];
			var node = store.Find(type, appId);
			if (node == null)
				return notFound($"{type} '{appId}'");
			if (!(delete ? canWrite(caller, node) : canRead(store, caller, node)))
				return forbidden(node);
			if (!delete)
			{
				string fields = ctx.Request.Query["fields"];
				return json(nodeJson(node, string.IsNullOrEmpty(fields) ? null : fields.Split(',')));
			}
			store.Delete(node);
			store.Save();
			return Results.Ok();
		}

		private static IResult getField(HttpContext ctx, DataCraftStore store, Caller caller, JsonNode body)
		{
			var values = ctx.Request.RouteValues;
			var node = values.ContainsKey("id") ? store.Find(int.Parse((string)values["id"])) : store.Find((string)values["type"], (string)values["appId"]);
			if (node == null)
				return notFound("Node");
			if (!canRead(store, caller, node))
				return forbidden(node);
			return json(new JsonArray(node.FieldsOf((string)values["prop"]).Select(fieldJson).ToArray()));
		}

		/// <summary>POST query/nodes/{type}: the nodes of the type in the included scopes that the caller may see, that match every
		/// filter and required relation, sorted by id, one page of them, with only the asked fields.</summary>
		private static IResult query(HttpContext ctx, DataCraftStore store, Caller caller, JsonNode body)
		{
			string type = (string)ctx.Request.RouteValues["type"];
			bool flag(string name, bool standard) => get(body, name) is JsonValue v ? v.GetValue<bool>() : standard;
			int number(string name, int standard) => get(body, name) is JsonValue v ? v.GetValue<int>() : standard;
			bool browseAll = flag("browseAllAsGlobalAdmin", false);
			if (browseAll && !caller.Admin)
				return Results.Text("Alle nodes bekijken is alleen voor globale beheerders.", statusCode: 403);
			string requiredLeaf = getString(body, "requiredLeafScopeId"), requiredUser = getString(body, "requiredUserScopeId");
			if (string.IsNullOrEmpty(requiredUser))
				requiredUser = caller.Sub;
			bool includeExtra = flag("includeExtraPermissionNodes", false);

			bool inScope(DcNode n) => browseAll || n.Scope switch
			{
				"global" => flag("includeGlobalNodes", true),
				"leaf" => flag("includeLeafNodes", true) && (string.IsNullOrEmpty(requiredLeaf) || n.ScopeId == requiredLeaf),
				"unit" => flag("includeUnitNodes", true),
				"user" => flag("includeUserNodes", true) && (requiredUser == null || n.ScopeId == requiredUser || (includeExtra && isTeacherOf(store, caller.Sub, n.ScopeId))),
				_ => false,
			};

			var filters = (get(body, "filters") as JsonObject ?? new JsonObject()).Select(p => (p.Key, values: (p.Value as JsonArray ?? new JsonArray()).Select(v => v?.ToString()).ToList())).ToList();
			var relations = (get(body, "requiredRelations") as JsonObject ?? new JsonObject()).Select(p => (p.Key, value: p.Value?.ToString())).ToList();
			var matches = store.Nodes
				.Where(n => string.Equals(n.NodeDefinitionName, type, StringComparison.OrdinalIgnoreCase))
				.Where(n => inScope(n) && canRead(store, caller, n))
				.Where(n => filters.All(f => n.FieldsOf(f.Key).Any(field => f.values.Contains(field.Value))))
				.Where(n => relations.All(r => n.FieldsOf(r.Key).Any(field => field.Value == r.value)))
				.OrderBy(n => n.Id).ToList();
			if (flag("sortDescending", false))
				matches.Reverse();

			int limit = number("limit", 0), page = Math.Max(1, number("page", 1));
			bool paginated = flag("paginated", false);
			int size = limit > 0 ? limit : paginated ? Math.Max(1, number("hitsPerPage", 30)) : Math.Max(1, matches.Count);
			var pageNodes = limit > 0 || paginated ? matches.Skip((page - 1) * size).Take(size).ToList() : matches;
			var fields = get(body, "fields") is JsonArray asked ? asked.Select(f => f?.ToString()).ToList() : null;
			bool counts = flag("retrievePageCountInfo", true);
			return json(new JsonObject
			{
				["result"] = new JsonArray(pageNodes.Select(n => (JsonNode)nodeJson(n, fields)).ToArray()),
				["page"] = page,
				["totalPages"] = counts ? (matches.Count + size - 1) / size : 0,
				["totalResults"] = counts ? matches.Count : 0,
			});
		}
		#endregion

		#region files
		/// <summary>The node named by nodeId, or by appIdentifier and nodeDefinitionName, in the query.</summary>
		private static DcNode fileNode(HttpContext ctx, DataCraftStore store)
		{
			var q = ctx.Request.Query;
			return int.TryParse(q["nodeId"], out int id) && id > 0 ? store.Find(id) : store.Find(q["nodeDefinitionName"], q["appIdentifier"]);
		}

		private static IResult upload(HttpContext ctx, DataCraftStore store, Caller caller, JsonNode body)
		{
			string key = ctx.Request.Query["nodePropertyKey"];
			var file = ctx.Request.HasFormContentType ? ctx.Request.Form.Files["file"] : null;
			if (file == null || string.IsNullOrEmpty(key))
				return Results.Text("Een bestand (file) en nodePropertyKey zijn nodig.", statusCode: 400);
			string extension = Path.GetExtension(file.FileName).ToLowerInvariant();
			if (!AllowedExtensions.Contains(extension))
				return Results.Text($"Bestandstype '{extension}' is niet toegestaan.", statusCode: 400);
			if (file.Length > MaxUploadBytes)
				return Results.Text($"Een bestand mag niet meer dan {MaxUploadBytes / (1024 * 1024)} MB zijn.", statusCode: 400);

			var node = fileNode(ctx, store);
			if (node == null)
			{
				string type = ctx.Request.Query["nodeDefinitionName"], appId = ctx.Request.Query["appIdentifier"];
				if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(appId))
					return notFound("Node");
				var error = seedNode(store, caller, type, appId, null, out _);
				if (error != null)
					return Results.Text(error, statusCode: 403);
				node = store.Find(type, appId);
			}
			if (!canWrite(caller, node))
				return forbidden(node);

			using var stream = new MemoryStream();
			file.CopyTo(stream);
			string contentType = string.IsNullOrEmpty(file.ContentType) ? "application/octet-stream" : file.ContentType;
			var stored = store.AddFile(file.FileName, contentType, stream.ToArray());
			if (!store.DefinitionOf(node.NodeDefinitionName).FileLists.Contains(key, StringComparer.OrdinalIgnoreCase))
			{
				foreach (var old in node.FieldsOf(key).ToList())
					store.DeleteFile(old.Value);
				node.Fields.RemoveAll(f => string.Equals(f.Key, key, StringComparison.OrdinalIgnoreCase));
			}
			var field = new DcField
			{
				Key = key, Value = stored.Value, ValueType = "File",
				ExtraProperties = new JsonObject { ["fileName"] = file.FileName, ["contentType"] = contentType }.ToJsonString(),
			};
			node.Fields.Add(field);
			store.Save();
			return json(fieldJson(field));
		}

		private static IResult download(HttpContext ctx, DataCraftStore store, Caller caller, JsonNode body)
		{
			var node = fileNode(ctx, store);
			if (node == null)
				return notFound("Node");
			if (!canRead(store, caller, node))
				return forbidden(node);
			string value = ctx.Request.Query["value"];
			var field = node.FieldsOf(ctx.Request.Query["nodePropertyKey"]).LastOrDefault(f => f.ValueType == "File" && (string.IsNullOrEmpty(value) || f.Value == value));
			var file = field == null ? null : store.FileOf(field.Value);
			if (file == null)
				return notFound("Bestand");
			return Results.Bytes(store.DataOf(file), file.ContentType, file.FileName);
		}

		private static IResult deleteFile(HttpContext ctx, DataCraftStore store, Caller caller, JsonNode body)
		{
			var values = ctx.Request.RouteValues;
			var node = store.Find((string)values["type"], (string)values["appId"]);
			if (node == null)
				return notFound("Node");
			if (!canWrite(caller, node))
				return forbidden(node);
			string value = Uri.UnescapeDataString((string)values["value"]);
			var field = node.FieldsOf((string)values["prop"]).FirstOrDefault(f => f.ValueType == "File" && f.Value == value);
			if (field == null)
				return notFound("Bestand");
			node.Fields.Remove(field);
			store.DeleteFile(value);
			store.Save();
			return Results.Ok();
		}
		#endregion
	}
}
