/*
 * A Unity component that queues events and calls two HTTP services: an event service for seeding
 * and chunked event posts, and an analytics service for node create, update and delete, queries,
 * field reads and file transfer. Awake points the shared DCLib singleton at this component's JSON
 * settings and parse class, so DCLib serialization and parsing depend on Awake having run. Each
 * network call builds a URL and a body, then starts a coroutine (JsonWebRequest, UploadWebRequest
 * or DownloadWebRequest). That coroutine adds DefaultHeaders and the DefaultLeafScopeId header and
 * passes the outcome to a lambda, which maps failures to ErrorReason. Shared state is
 * DefaultHeaders (an API key or a bearer token, kept exclusive), DefaultEventValues (added to each
 * committed event) and the EventsToSend queue, which Push drains.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using HeyRed.Mime;
using JetBrains.Annotations;
using Telrevia.DataCraft.Api.Models;
using Telrevia.DataCraft.Lib.Attributes;
using Telrevia.DataCraft.Lib.Interfaces;
using Telrevia.DataCraft.Lib.Models;
using Telrevia.DataCraft.Events.Shared.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using UnityEngine.Networking;
using Telrevia.DataCraft.Lib;

namespace Telrevia.DataCraft.Unity
{
    public class MHDataCraftClient : MonoBehaviour
    {
        /// <summary>
        /// Set only by the first Awake; any later instance destroys its own GameObject and leaves
        /// this unchanged.
        /// </summary>
        private static MHDataCraftClient _instance;

        public static MHDataCraftClient Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Commit adds these to the Values of each event, so they go out with every event queued
        /// afterwards. Entries are not deduplicated, so adding the same key twice sends it twice.
        /// </summary>
        public List<DataCraftEventValue> DefaultEventValues { get; set; } = new();
        /// <summary>
        /// Serialized so it can be set in the Inspector; prefix for the seed and event chunk
        /// endpoints.
        /// </summary>
        [SerializeField] private string eventBaseUrl = "https://events.datacraft.example";
        /// <summary>
        /// Serialized for the Inspector; prefix for the node, query, field and file endpoints.
        /// </summary>
        [SerializeField] private string analyticsBaseUrl = "https://api.datacraft.example";
        /// <summary>
        /// All three request coroutines add these after their fixed headers. It holds either
        /// X-API-KEY or Authorization, because SetApiKey and LoginWithAccessToken each throw when
        /// the other's header is already present.
        /// </summary>
        public Dictionary<string, string> DefaultHeaders { get; set; } = new();
        /// <summary>
        /// Pending events. Push replaces this list with a new one before sending, so events
        /// committed while a push is in flight land in the new list and not in the batch being
        /// sent.
        /// </summary>
        public List<DataCraftEvent> EventsToSend { get; set; } = new();
        public string Response { get; set; } = string.Empty;
        /// <summary>
        /// Camel-cased property names and ignored reference loops. Awake adds a camel-case
        /// StringEnumConverter, so enum values go out as names such as "global" rather than
        /// numbers. DCLib's serializer and deserializer delegates use this same settings object.
        /// </summary>
        public JsonSerializerSettings JsonSettings = new()
        {
            ContractResolver = new JsonContractResolver()
            {
                NamingStrategy = new CamelCaseNamingStrategy()
            },
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };


        private void Awake()
        {
            // A second instance removes its GameObject and returns before the DCLib setup, so the
            // converter, JSON hooks and parse class stay those of the first instance.
            if (_instance != null)
            {
                Destroy(gameObject);
                DateTime.Parse(DateTime.UtcNow.ToString());
                return;
            }

            // Runs only on the instance that becomes the singleton, so the converter is added to
            // JsonSettings once.
            JsonSettings.Converters.Add(new StringEnumConverter()
            {
                NamingStrategy = new CamelCaseNamingStrategy()
            });

            // DCLib's JSON hooks are set to Newtonsoft with JsonSettings, so values that DCLib
            // extracts or converts use the same naming as this client's request bodies.
            DCLib.Instance.JsonObjectHandler = new DCLib.JsonObjectConverter<Telrevia.DataCraft.Events.Shared.Models.JsonObject>();
            DCLib.Instance.AdditionalParseClass = typeof(DataCraftUnityTypesParseMethods);
            DCLib.Instance.DCJsonSerializer = (o) => JsonConvert.SerializeObject(o, JsonSettings);
            DCLib.Instance.DCJsonDeserializer = (type, o) => JsonConvert.DeserializeObject(o, type, JsonSettings);

            // Assigned last, so Instance is non-null only once DCLib has been configured.
            _instance = this;
        }

        public void EnableDebugLogging()
        {
            // Sends DCLib's log lines to the Unity console, including the request bodies and
            // responses that JsonWebRequest logs.
            DCLib.Instance.LogHandler = Debug.Log;
        }

        public void DisableDebugLogging()
        {
            // Discards DCLib log lines only; the Debug.Log, LogWarning and LogError calls this
            // class makes directly still print.
            DCLib.Instance.LogHandler = _ => { };
        }

        public void SetApiKey(string apiKey)
        {
            // The API key and the bearer token are mutually exclusive; this check and the one in
            // LoginWithAccessToken stop both from being sent.
            if (DefaultHeaders.ContainsKey("Authorization")) throw new Exception("Do not call SetApiKey when using LoginWithAccessToken.");
            var h = "X-API-KEY";
            // Removing first lets a later call replace the key, because Dictionary.Add throws on a
            // duplicate key.
            if (DefaultHeaders.ContainsKey(h)) DefaultHeaders.Remove(h);
            DefaultHeaders.Add(h, apiKey);
        }

        public void UpdateAccessToken(string accessToken)
        {
            var h = "Authorization";
            if (DefaultHeaders.ContainsKey(h)) DefaultHeaders.Remove(h);
            // Stored as "Bearer <token>". A later call swaps in the new token the same way,
            // through remove then add.
            DefaultHeaders.Add(h, $"Bearer {accessToken}");
        }

        public void AddDefaultEventRelation(string key, INode value)
        {
            // Relations are keyed by the node's AppIdentifier, so a node without one cannot be
            // referenced.
            if (string.IsNullOrEmpty(value.AppIdentifier))
                throw new ArgumentException("Node has no app identifier, can't set this as relation.");
            // Relation holds the definition name that DCLib derives from the node's runtime type,
            // not from the INode parameter type.
            DefaultEventValues.Add(new DataCraftEventValue()
            {
                Key = key,
                Type = "NodeRelation",
                Relation = DCLib.Instance.GetNameFromNodeType(value.GetType()),
                Value = value.AppIdentifier
            });
        }

        public void AddDefaultEventField(string key, string value)
        {
            DefaultEventValues.Add(new DataCraftEventValue() { Key = key, Type = "String", Value = value });
        }

        public void AddDefaultEventField(string key, int value)
        {
            // Ints, doubles and floats all share the Number type and are written with the
            // invariant culture.
            DefaultEventValues.Add(new DataCraftEventValue() { Key = key, Type = "Number", Value = value.ToString(System.Globalization.CultureInfo.InvariantCulture) });
        }

        public void AddDefaultEventField(string key, double value)
        {
            // The invariant culture fixes the decimal point: 1.5 is sent as "1.5" even where the
            // local culture writes "1,5".
            DefaultEventValues.Add(new DataCraftEventValue() { Key = key, Type = "Number", Value = value.ToString(System.Globalization.CultureInfo.InvariantCulture) });
        }

        public void AddDefaultEventField(string key, float value)
        {
            DefaultEventValues.Add(new DataCraftEventValue() { Key = key, Type = "Number", Value = value.ToString(System.Globalization.CultureInfo.InvariantCulture) });
        }

        public void AddDefaultEventField(string key, DateTime value)
        {
            // The round-trip "o" format keeps fractional seconds and the Kind (a Z or an offset
            // suffix), so the value parses back to the same DateTime.
            DefaultEventValues.Add(new DataCraftEventValue() { Key = key, Type = "DateTime", Value = value.ToString("o") });
        }

        public void SetSelectedOrganisationalUnit(string id)
        {
            // Sent on every request as the DefaultLeafScopeId header, and used by the node queries
            // below as RequiredLeafScopeId.
            DCLib.Instance.DefaultLeafScopeId = id;
        }

        public void SetTestUserIdForApiKey(string id)
        {
            // The same DCLib field that LoginWithAccessToken sets; the node queries use it as
            // RequiredUserScopeId.
            DCLib.Instance.DefaultUserScopeId = id;
        }

        public void LoginWithAccessToken<T>(string accessToken, string userId, NodeCallback<T> userRetrievedCallback, ErrorCallback errorCallback) where T : INode, new()
        {
            // Mirror of the check in SetApiKey: an existing API key forbids token login.
            if (DefaultHeaders.ContainsKey("X-API-KEY")) throw new Exception("Do not call LoginWithAccessToken when using SetApiKey.");
            UpdateAccessToken(accessToken);
            // The user id becomes the default user scope for later queries.
            DCLib.Instance.DefaultUserScopeId = userId;

            // The seed body is one relation entry naming T's definition and userId, with no field
            // values.
            var seedMethod = $"{eventBaseUrl}/seed";
            var eventValues = new[]
            {
                new DataCraftEventValue()
                {
                    Key = "",
                    Relation = DCLib.Instance.GetNameFromNodeType(typeof(T)),
                    Value = userId,
                    RelationValues = Array.Empty<DataCraftEventValue>()
                }
            };
            var data = JsonConvert.SerializeObject(eventValues, JsonSettings);
            // A seed failure is only logged; errorCallback is not told about it.
            StartCoroutine(JsonWebRequest("POST", seedMethod, data, (response, hasError, statusCode) =>
            {
                if (hasError)
                {
                    Debug.LogError("[Datacraft] Error after seeding user node: " + response);
                }
            }));
            // Now to retrieve the user model so that the user can start editing it and update his own model
            GetNode(userId, userRetrievedCallback, errorReason =>
            {
                // GetNode starts right after the seed request without waiting for it, so the two
                // requests run at the same time. NotFound here is not an error: the caller gets a
                // new T that carries only userId.
                if (errorReason == ErrorReason.NotFound)
                {
                    // When the user is not found, we do return an empty model which can be updated by the user. 
                    userRetrievedCallback.Invoke(new T() { AppIdentifier = userId });
                }
                else
                {
                    errorCallback.Invoke(errorReason);
                }
            });
        }

        public void Commit(DataCraftEvent dataCraftEvent)
        {
            // The defaults are added to the caller's event object itself, so committing the same
            // event twice appends them twice.
            foreach (var d in DefaultEventValues)
            {
                dataCraftEvent.Values.Add(d);
            }

            EventsToSend.Add(dataCraftEvent);
        }

        public void CommitAndPush(DataCraftEvent dataCraftEvent, OkCallback callback = null, ErrorCallback errorCallback = null)
        {
            // Push sends the whole queue, not just this event.
            Commit(dataCraftEvent);
            Push(callback, errorCallback);
        }

        public void Clear()
        {
            EventsToSend.Clear();
        }

        public void Push(OkCallback callback = null, ErrorCallback errorCallback = null)
        {
            // With an empty queue, Push reports success at once and sends no request.
            if (EventsToSend.Count == 0)
            {
                if (callback != null)
                {
                    callback.Invoke();
                }

                return;
            }

            var data = JsonConvert.SerializeObject(EventsToSend, JsonSettings);
            // The batch is kept in backup for a possible retry, and the queue is swapped for a
            // fresh list before the request starts.
            var backup = EventsToSend.ToArray();
            EventsToSend = new();
            StartCoroutine(JsonWebRequest("POST", $"{eventBaseUrl}/event/chunk", data,
                (response, hasError, statusCode) =>
                {
                    try
                    {
                        // Client errors (400 to 499) drop the batch, which is not put back in the
                        // queue. The mapping used here and in every request below is 404 to
                        // NotFound, 401 or 403 to Unauthorized, and anything else to OtherError.
                        if (hasError && statusCode >= 400 && statusCode < 500)
                        {
                            Debug.LogError($"[Datacraft] Api responsed with {statusCode}, events haven't been pushed.");
                            if (errorCallback != null)
                            {
                                errorCallback.Invoke(statusCode == 404 ? ErrorReason.NotFound
                                    : statusCode == 401 || statusCode == 403 ? ErrorReason.Unauthorized
                                    : ErrorReason.OtherError);
                            }
                            return;
                        }
                        else if (hasError)
                        {
                            // Any other failure, such as a 5xx status or a connection error, puts
                            // the batch back in the queue for the next Push and reports
                            // OtherError.
                            Debug.LogWarning($"[Datacraft] Api responsed with an error ({statusCode}), event push failed but will be retried next time.");
                            // Retry sending the events next time
                            var newEvents = new List<DataCraftEvent>(); 
                            // The failed batch goes ahead of events committed during the request,
                            // keeping commit order: batch [A, B] plus newly committed [C] gives
                            // [A, B, C].
                            newEvents.AddRange(backup);
                            newEvents.AddRange(EventsToSend);
                            EventsToSend = newEvents;
                            if (errorCallback != null) errorCallback.Invoke(ErrorReason.OtherError);
                            return;
                        }
                        else
                        {
                            // On success the body is read as ChunkInfo. Per-event failures in it
                            // are only logged, and the ok callback still runs.
                            var result = JsonConvert.DeserializeObject<ChunkInfo>(response, JsonSettings);
                            if (result.Failures.Any())
                            {
                                Debug.LogError("[Datacraft] Niet alle events zijn verwerkt, waarschijnlijk heb je niet de juiste permissies om dit te doen.");
                                foreach (var m in result.Failures)
                                {
                                    Debug.LogError(m);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A parse failure or other exception reports OtherError and skips the ok
                        // callback; the batch is not put back in the queue.
                        Debug.LogException(e);
                        errorCallback?.Invoke(ErrorReason.OtherError);
                        return;
                    }

                    // Reached only after a successful response, including when the server listed
                    // some events as failed.
                    if (callback != null) callback.Invoke();
                }));
        }

        /// <summary>
        /// Posts the node straight to the node endpoint instead of going through events. The
        /// caller's node is changed: it may get a new GUID AppIdentifier before sending, and it
        /// takes AppIdentifier and Id from the server reply.
        /// </summary>
        public void ImmediateCreateNode<T>(T node, [CanBeNull] IEnumerable<string> fieldsToSave = null, int updateReferenceDepth = 0, OkCallback callback = null, ErrorCallback errorCallback = null) where T : NodeModel
        {
            var nodeName = DCLib.Instance.GetNameFromNodeType(node.GetType());
            DCLib.Instance.LogHandler($"[DataCraft] Immediate create node of type {nodeName} ({node.GetType().Name})");
            // Verify that there is an Identifier set
            if (string.IsNullOrEmpty(node.AppIdentifier))
            {
                // The GUID is written to the caller's node, so retrying with the same object
                // reuses it.
                var appId = Guid.NewGuid().ToString();
                Debug.Log("[Datacraft] Identifier of node has not been set, setting this to " + appId);
                node.AppIdentifier = appId;
            }

            var identifier = node.AppIdentifier;
            
            // Values are extracted with the given reference depth. The Where filters below are
            // lazy and run when the body is serialized.
            var dataCraftValues = DCLib.Instance.ExtractNodeValues(node, updateReferenceDepth);
            if (fieldsToSave != null)
            {
                // fieldsToSave matches keys exactly and case-sensitively; an empty list sends no
                // values, and null sends all of them.
                dataCraftValues = dataCraftValues.Where(f => fieldsToSave.Any(fts => fts == f.Key));
            }
            // File-typed values are left out whatever fieldsToSave says; file content is sent by
            // UploadFile.
            dataCraftValues = dataCraftValues.Where(f => !string.Equals(f.Type, "file", StringComparison.OrdinalIgnoreCase));

            // Serialized without JsonSettings, so this body does not go through the camel-case
            // resolver that the event calls use. Scope is lowercased by hand, so Global becomes
            // "global".
            var nodeData = JsonConvert.SerializeObject(new
            {
                node.AppIdentifier,
                NodeDefinitionName = nodeName,
                Scope = node.Scope.ToString().ToLowerInvariant(),
                node.ScopeId,
                dataCraftValues
            });
            
            StartCoroutine(JsonWebRequest("POST", $"{analyticsBaseUrl}/nodes", nodeData, ((response, hasError, statusCode) =>
            {
                if (hasError)
                {
                    Debug.LogError($"[Datacraft] {statusCode} Error after creating node {nodeName},{identifier} : {response}");
                    if (errorCallback != null)
                    {
                        errorCallback.Invoke(statusCode == 404 ? ErrorReason.NotFound
                            : statusCode == 401 || statusCode == 403 ? ErrorReason.Unauthorized
                            : ErrorReason.OtherError);
                    }

                    return;
                }

                // When the node that got created on the server is different. (E.g. the user scoped node with the users id
                // as appIdentifier.) Then we need to make sure that the ID in our rest-request is updated with the response
                // id from the create-node call.
                var responseNode = JsonConvert.DeserializeObject<T>(response, JsonSettings);
                // An empty body deserializes to null and leaves the node as it was. Only a reply
                // with a non-empty AppIdentifier overwrites the local identifiers.
                if (!string.IsNullOrEmpty(responseNode?.AppIdentifier))
                {
                    node.AppIdentifier = responseNode.AppIdentifier;
                    // Create also copies the server's numeric Id, which ImmediateUpdateNode needs
                    // for its URL.
                    node.Id = responseNode.Id;
                }
                
                if (callback != null) callback.Invoke();
            })));
        }

        /// <summary>
        /// PATCHes only the filtered values to the node's numeric Id, so the node must already
        /// carry the server Id, for example one set by ImmediateCreateNode. A missing AppIdentifier
        /// still gets a GUID, but the URL does not change.
        /// </summary>
        public void ImmediateUpdateNode<T>(T node, [CanBeNull] IEnumerable<string> fieldsToSave = null, int updateReferenceDepth = 0, OkCallback callback = null, ErrorCallback errorCallback = null) where T : NodeModel
        {
            var nodeName = DCLib.Instance.GetNameFromNodeType(node.GetType());
            // Verify that there is an Identifier set
            if (string.IsNullOrEmpty(node.AppIdentifier))
            {
                var appId = Guid.NewGuid().ToString();
                Debug.Log("[Datacraft] Identifier of node has not been set, setting this to " + appId);
                node.AppIdentifier = appId;
            }

            var identifier = node.AppIdentifier;
            var dataCraftValues = DCLib.Instance.ExtractNodeValues(node, updateReferenceDepth);
            if (fieldsToSave != null)
            {
                dataCraftValues = dataCraftValues.Where(f => fieldsToSave.Any(fts => fts == f.Key));
            }

            dataCraftValues = dataCraftValues.Where(f => !string.Equals(f.Type, "file", StringComparison.OrdinalIgnoreCase));
            // The body carries only the values; the URL identifies the node.
            var nodeData = JsonConvert.SerializeObject(new
            {
                dataCraftValues
            });


            StartCoroutine(JsonWebRequest("PATCH", $"{analyticsBaseUrl}/nodes/{node.Id}", nodeData,
                (response, hasError, statusCode) =>
                {
                    if (hasError)
                    {
                        Debug.LogError($"[Datacraft] {statusCode} Error after updating node {nodeName},{identifier} : {response}");
                        if (errorCallback != null)
                        {
                            errorCallback.Invoke(statusCode == 404 ? ErrorReason.NotFound
                                : statusCode == 401 || statusCode == 403 ? ErrorReason.Unauthorized
                                : ErrorReason.OtherError);
                        }

                        return;
                    }

                    // When the node that got created on the server is different. (E.g. the user scoped node with the users id
                    // as appIdentifier.) Then we need to make sure that the ID in our rest-request is updated with the response
                    // id from the create-node call.
                    var responseNode = JsonConvert.DeserializeObject<T>(response, JsonSettings);
                    // Unlike create, only AppIdentifier is copied back and Id stays as it was.
                    if (!string.IsNullOrEmpty(responseNode?.AppIdentifier))
                    {
                        node.AppIdentifier = responseNode.AppIdentifier;
                    }

                    if (callback != null) callback.Invoke();
                }));
        }

        public void DeleteNode<T>(T node, OkCallback callback = null, ErrorCallback errorCallback = null) where T : NodeModel
        {
            var nodeName = DCLib.Instance.GetNameFromNodeType(node.GetType());
            var identifier = node.AppIdentifier;
            // Deletes by definition name and AppIdentifier rather than by Id. The empty body means
            // JsonWebRequest attaches no upload handler.
            StartCoroutine(JsonWebRequest("DELETE", $"{analyticsBaseUrl}/nodes/byTypeAndAppId/{nodeName}/{identifier}", "",
                ((response, hasError, statusCode) =>
            {
                if (hasError)
                {
                    Debug.LogError(
                        $"[Datacraft] {statusCode} Error after deleting node {nodeName},{identifier} : {response}");
                    if (errorCallback != null)
                    {
                        errorCallback.Invoke(statusCode == 404 ? ErrorReason.NotFound
                            : statusCode == 401 || statusCode == 403 ? ErrorReason.Unauthorized
                            : ErrorReason.OtherError);
                    }
                    return;
                }

                
                // Null-conditional, so the ok callback is optional here.
                callback?.Invoke();
            })));
        }

        /// <summary>
        /// Goes through the seed endpoint as one NodeRelation entry naming the node's definition
        /// and AppIdentifier, with the filtered fields as its RelationValues. A GUID AppIdentifier
        /// is assigned first when none is set.
        /// </summary>
        public void CreateOrUpdateNode(INode node, [CanBeNull] IEnumerable<string> fieldsToSave = null, int updateReferenceDepth = 0, OkCallback callback = null, ErrorCallback errorCallback = null)
        {
            var nodeName = DCLib.Instance.GetNameFromNodeType(node.GetType());
            // Verify that there is an Identifier set
            if (string.IsNullOrEmpty(node.AppIdentifier))
            {
                var appId = Guid.NewGuid().ToString();
                Debug.Log("[Datacraft] Identifier of node has not been set, setting this to " + appId);
                node.AppIdentifier = appId;
            }

            var identifier = node.AppIdentifier;
            
            var dataCraftValues = DCLib.Instance.ExtractNodeValues(node, updateReferenceDepth);
            if (fieldsToSave != null)
            {
                dataCraftValues = dataCraftValues.Where(f => fieldsToSave.Any(fts => fts == f.Key));
            }
            dataCraftValues = dataCraftValues.Where(f => !string.Equals(f.Type, "file", StringComparison.OrdinalIgnoreCase));
            // Single-element array, matching the array shape that LoginWithAccessToken and
            // CreateOrUpdateNodes post to the same endpoint.
            var eventData = new DataCraftEventValue[1]
            {
                new()
                    {
                    Key = "",
                    Relation = nodeName,
                    Type = "NodeRelation",
                    Value = identifier,
                    RelationValues = dataCraftValues
                    }
            };
            var data = JsonConvert.SerializeObject(eventData, JsonSettings);
            
            StartCoroutine(JsonWebRequest("POST", $"{eventBaseUrl}/seed", data,((response, hasError, statusCode) =>
            {
                if (hasError)
                {
                    Debug.LogError($"[Datacraft] {statusCode} Error after seeding node {nodeName},{identifier} : {response}");
                    if (errorCallback != null)
                    {
                        errorCallback.Invoke(statusCode == 404 ? ErrorReason.NotFound
                            : statusCode == 401 || statusCode == 403 ? ErrorReason.Unauthorized
                            : ErrorReason.OtherError);
                    }
                    return;
                }

                // GeneratedIds lists the identifiers the server assigned. When it holds one entry,
                // that entry replaces the node's AppIdentifier. With more than one entry Single
                // throws, and the ok callback does not run.
                var seedResponse = JsonConvert.DeserializeObject<SeedInfo>(response, JsonSettings);
                if (seedResponse.GeneratedIds.Any())
                {
                    // We assume that if there are generated Id's then there is just one. As the client library is
                    // designed to create nodes one at a time.
                    node.AppIdentifier = seedResponse.GeneratedIds.Single().GeneratedAppId; 
                    DCLib.Instance.LogHandler("[Datacraft] Generated ID: " + node.AppIdentifier);
                }
                
                if (callback != null) callback.Invoke();
            })));
        }

        /// <summary>
        /// Seeds many nodes in one request. Unlike CreateOrUpdateNode, it assigns no AppIdentifier,
        /// passes no reference depth and does not read generated ids from the reply.
        /// </summary>
        public void CreateOrUpdateNodes(IEnumerable<INode> nodes, [CanBeNull] IEnumerable<string> fieldsToSave = null, OkCallback callback = null,
            ErrorCallback errorCallback = null)
        {
            // The Select is lazy and runs once per node during serialization, which builds one
            // relation entry each.
            var data = JsonConvert.SerializeObject(
                nodes.Select(r =>
                {
                    var dataCraftValues = DCLib.Instance.ExtractNodeValues(r);
                    if (fieldsToSave != null)
                    {
                        dataCraftValues = dataCraftValues.Where(f => fieldsToSave.Any(fts => fts == f.Key));
                    }
                    dataCraftValues = dataCraftValues.Where(f => !string.Equals(f.Type, "file", StringComparison.OrdinalIgnoreCase));
            
                    return new DataCraftEventValue()
                    {
                        Key = "",
                        Relation = DCLib.Instance.GetNameFromNodeType(r.GetType()),
                        Value = r.AppIdentifier,
                        RelationValues = dataCraftValues
                    };
                }),
                JsonSettings);

            StartCoroutine(JsonWebRequest("POST", $"{eventBaseUrl}/seed", data, ((response, hasError, statusCode) =>
            {
                if (hasError)
                {
                    Debug.LogError("[Datacraft] Error after seeding nodes: " + response);
                    if (errorCallback != null)
                    {
                        errorCallback.Invoke(statusCode == 404 ? ErrorReason.NotFound
                            : statusCode == 401 || statusCode == 403 ? ErrorReason.Unauthorized
                            : ErrorReason.OtherError);
                    }

                    return;
                }

                if (callback != null) callback.Invoke();
            })));
        }

        public void GetNode<T>(string appIdentifier, NodeCallback<T> callback, ErrorCallback errorCallback)
            where T : INode, new()
        {
            // Asks for the property list that DCLib derives for T.
            GetNode(appIdentifier, DCLib.Instance.GetNodeProperties<T>(false), callback, errorCallback);
        }

        /// <summary>
        /// Reads one property's field entries for a node addressed by definition name and
        /// AppIdentifier.
        /// </summary>
        public void GetNodeField(string nodeTypeName, string nodeAppIdentifier, string propertyName, Action<IEnumerable<NodeField>> succesCallback, Action<ErrorReason> errorCallback)
        {
            var method =
                $"{analyticsBaseUrl}/nodes/byTypeAndAppId/{nodeTypeName}/{nodeAppIdentifier}/field/{propertyName}";
            StartCoroutine(JsonWebRequest("GET", method, "", (response, hasError, statusCode) =>
            {
                if (hasError)
                {
                    errorCallback.Invoke(statusCode == 404 ? ErrorReason.NotFound
                        : statusCode == 401 || statusCode == 403 ? ErrorReason.Unauthorized
                        : ErrorReason.OtherError);
                    return;
                }

                try
                {
                    // succesCallback runs inside the try, so an exception thrown by the caller's
                    // own callback is also logged and reported as OtherError.
                    var result = JsonConvert.DeserializeObject<IEnumerable<NodeField>>(response, JsonSettings);
                    succesCallback.Invoke(result);
                }
                catch (Exception e)
                {
                    Debug.LogError($"[Datacraft] Failed to deserialize node field");
                    Debug.LogException(e);
                    errorCallback.Invoke(ErrorReason.OtherError);
                }
            }));
        }
        
        /// <summary>
        /// Same as the overload above, but addresses the node by its numeric Id.
        /// </summary>
        public void GetNodeField(int nodeId, string propertyName, Action<IEnumerable<NodeField>> succesCallback, Action<ErrorReason> errorCallback)
        {
            var method =
                $"{analyticsBaseUrl}/nodes/byId/{nodeId}/field/{propertyName}";
            StartCoroutine(JsonWebRequest("GET", method, "", (response, hasError, statusCode) =>
            {
                if (hasError)
                {
                    errorCallback.Invoke(statusCode == 404 ? ErrorReason.NotFound
                        : statusCode == 401 || statusCode == 403 ? ErrorReason.Unauthorized
                        : ErrorReason.OtherError);
                    return;
                }

                try
                {
                    var result = JsonConvert.DeserializeObject<IEnumerable<NodeField>>(response, JsonSettings);
                    succesCallback.Invoke(result);
                }
                catch (Exception e)
                {
                    Debug.LogError($"[Datacraft] Failed to deserialize node field");
                    Debug.LogException(e);
                    errorCallback.Invoke(ErrorReason.OtherError);
                }
            }));
        }

        public void GetNode<T>(string appIdentifier, IEnumerable<string> propertiesToGet, NodeCallback<T> callback, ErrorCallback errorCallback) where T : INode, new()
        {
            var nodeName = DCLib.Instance.GetNameFromNodeType(typeof(T));
            // ["name", "age"] gives "?fields=name,age". An empty list sends no fields parameter.
            // The names are not URL-escaped.
            var propertiesToGetString = string.Join<string>(',', propertiesToGet);
            var properties = propertiesToGet.Any() ? "?fields=" + propertiesToGetString : "";
            StartCoroutine(JsonWebRequest("GET", $"{analyticsBaseUrl}/nodes/byTypeAndAppId/{nodeName}/{appIdentifier}{properties}", "",
                (response, hasError, statusCode) =>
                {
                    if (hasError)
                    {
                        errorCallback.Invoke(statusCode == 404 ? ErrorReason.NotFound
                            : statusCode == 401 || statusCode == 403 ? ErrorReason.Unauthorized
                            : ErrorReason.OtherError);
                        return;
                    }

                    Node nodeResponse;
                    T resultNode;
                    try
                    {
                        // The reply is read as a generic Node, then DCLib maps it to T. A failure
                        // in either step gives OtherError.
                        nodeResponse = JsonConvert.DeserializeObject<Node>(response, JsonSettings);
                        resultNode = DCLib.Instance.ToNode<T>(nodeResponse);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"[Datacraft] Failed to deserialize node: The Response Was: " + response);
                        Debug.LogException(e);
                        errorCallback.Invoke(ErrorReason.OtherError);
                        return;
                    }

                    // Outside the try, so an exception in the caller's callback propagates instead
                    // of being reported as OtherError.
                    callback.Invoke(resultNode);
                }));
        }

        public void GetNodes<T>(NodesCallback<T> callback, ErrorCallback errorCallback) where T : INode, new()
        {
            GetNodes(DCLib.Instance.GetNodeProperties<T>(false), callback, errorCallback);
        }

        /// <summary>
        /// page is passed through as given, starting from 1 by default with 30 hits per page;
        /// includeAdditionalPermissionNodes sets IncludeExtraPermissionNodes.
        /// </summary>
        public void GetNodesPaginated<T>(PaginatedNodesCallback<T> callback, ErrorCallback errorCallback, int page = 1, int hitsPerPage = 30, bool includeAdditionalPermissionNodes = true) where T : INode, new()
        {
            var queryOptions = new DataCraftQueryOptions()
            {
                Paginated = true,
                HitsPerPage = hitsPerPage,
                Page = page,
                IncludeExtraPermissionNodes = includeAdditionalPermissionNodes
            };

            // Without a DataCraftScopeAttribute, the Include*Nodes flags keep the
            // DataCraftQueryOptions defaults. With one, all four are cleared and then set from the
            // attribute flags.
            if (typeof(T).IsDefined(typeof(DataCraftScopeAttribute)))
            {
                queryOptions.IncludeUnitNodes = false;
                queryOptions.IncludeGlobalNodes = false;
                queryOptions.IncludeLeafNodes = false;
                queryOptions.IncludeUserNodes = false;
                foreach(var a in typeof(T).GetCustomAttributes(typeof(DataCraftScopeAttribute)))
                {
                    // Several attributes combine as a union. An attribute with Global|User sets
                    // IncludeGlobalNodes and IncludeUserNodes and leaves Leaf and Unit false. Each
                    // continue moves the inner loop to the next flag.
                    foreach (var s in new[] { DataCraftScopes.Global, DataCraftScopes.Leaf, DataCraftScopes.User, DataCraftScopes.Unit }.Where(f => ((DataCraftScopeAttribute)a).Scope.HasFlag(f)))
                    switch(s)
                    {
                        case DataCraftScopes.Global:
                            queryOptions.IncludeGlobalNodes = true;
                            continue;
                        case DataCraftScopes.Leaf:
                            queryOptions.IncludeLeafNodes = true;
                            continue;
                        case DataCraftScopes.User:
                            queryOptions.IncludeUserNodes = true;
                            continue;
                        case DataCraftScopes.Unit:
                            queryOptions.IncludeUnitNodes = true;
                            continue;
                    }
                }
            }

            // The scope ids are set only when non-empty. Otherwise the option stays as
            // constructed, and QueryNodes' serializer omits it if it is null.
            if (!string.IsNullOrEmpty(DCLib.Instance.DefaultLeafScopeId))
            {
                queryOptions.RequiredLeafScopeId = DCLib.Instance.DefaultLeafScopeId;
            }
            if(!string.IsNullOrEmpty(DCLib.Instance.DefaultUserScopeId))
            {
                queryOptions.RequiredUserScopeId = DCLib.Instance.DefaultUserScopeId;
            }

            QueryNodes(queryOptions, callback, errorCallback);
        }

        /// <summary>
        /// Shared by all node queries: posts the options to the versioned query endpoint for T's
        /// definition and turns the reply into a DataCraftPaginatedNodes&lt;T&gt;.
        /// </summary>
        public void QueryNodes<T>(DataCraftQueryOptions queryOptions, PaginatedNodesCallback<T> callback, ErrorCallback errorCallback) where T : INode, new()
        {
            var nodeName = DCLib.Instance.GetNameFromNodeType(typeof(T));

            // When the caller gave no list, T's property list is filled in; this writes to the
            // caller's options object.
            if (queryOptions.Fields == null)
            {
                queryOptions.Fields = DCLib.Instance.GetNodeProperties<T>(false);
            }

            // Separate settings instead of JsonSettings: null options are left out of the body,
            // default values are kept, and with no StringEnumConverter any enum-typed option is
            // written as a number.
            var body = JsonConvert.SerializeObject(queryOptions, new JsonSerializerSettings
            {
                ContractResolver = new JsonContractResolver
                {
                    NamingStrategy = new CamelCaseNamingStrategy(),
                },
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                NullValueHandling = NullValueHandling.Ignore,
                DefaultValueHandling = DefaultValueHandling.Include
            });
            StartCoroutine(JsonWebRequest("POST", $"{analyticsBaseUrl}/query/nodes/{nodeName}?version=2", body, (response, hasError, statusCode) =>
            {
                if (hasError)
                {
                    Debug.LogError($"[Datacraft] Api returned {statusCode} {response}");
                    errorCallback.Invoke(statusCode == 404 ? ErrorReason.NotFound
                        : statusCode == 401 || statusCode == 403 ? ErrorReason.Unauthorized
                        : ErrorReason.OtherError);
                    return;
                }

                // An empty body counts as no results and gives one empty page.
                if (string.IsNullOrEmpty(response))
                {
                    callback.Invoke(new DataCraftPaginatedNodes<T>()
                    {
                        Nodes = new List<T>(),
                        Page = 1,
                        TotalPages = 1,
                        TotalNodes = 0
                    });
                    return;
                }
                DataCraftQueryResult queryResult;
                IEnumerable<T> resultNodes;
                try
                {
                    queryResult = JsonConvert.DeserializeObject<DataCraftQueryResult>(response, JsonSettings);
                    // ToList runs the DCLib conversion here, inside the try, rather than lazily
                    // later in the caller's code.
                    resultNodes = queryResult.Result.Select(n => DCLib.Instance.ToNode<T>(n)).ToList();
                }
                catch (Exception e)
                {
                    Debug.LogError("[Datacraft] Failed to deserialize datacraft query result: The Response Was: " + response);
                    Debug.LogException(e);
                    errorCallback.Invoke(ErrorReason.OtherError);
                    return;
                }

                // Page counts come from the server as returned; for non-paginated queries they are
                // passed on but not used by GetNodes.
                callback.Invoke(new DataCraftPaginatedNodes<T>()
                {
                    Nodes = resultNodes,
                    Page = queryResult.Page,
                    TotalPages = queryResult.TotalPages,
                    TotalNodes = queryResult.TotalResults
                });
            }));
        }

        /// <summary>
        /// Non-paginated and without page counts, so the whole result comes in one reply and only
        /// Nodes is handed on.
        /// </summary>
        public void GetNodes<T>(IEnumerable<string> propertiesToGet, NodesCallback<T> callback, ErrorCallback errorCallback) where T : INode, new()
        {
            var queryOptions = new DataCraftQueryOptions()
            {
                Fields = propertiesToGet,
                Paginated = false,
                RetrievePageCountInfo = false
            };

            if (typeof(T).IsDefined(typeof(DataCraftScopeAttribute)))
            {
                var fw = typeof(T).GetCustomAttributes(typeof(DataCraftScopeAttribute));
                queryOptions.IncludeUnitNodes = false;
                queryOptions.IncludeGlobalNodes = false;
                queryOptions.IncludeLeafNodes = false;
                queryOptions.IncludeUserNodes = false;
                foreach (var a in fw)
                {
                    foreach (var s in new[] { DataCraftScopes.Global, DataCraftScopes.Leaf, DataCraftScopes.User, DataCraftScopes.Unit }.Where(f => ((DataCraftScopeAttribute)a).Scope.HasFlag(f)))
                    switch(s)
                    {
                        case DataCraftScopes.Global:
                            queryOptions.IncludeGlobalNodes = true;
                            continue;
                        case DataCraftScopes.Leaf:
                            queryOptions.IncludeLeafNodes = true;
                            continue;
                        case DataCraftScopes.User:
                            queryOptions.IncludeUserNodes = true;
                            continue;
                        case DataCraftScopes.Unit:
                            queryOptions.IncludeUnitNodes = true;
                            continue;
                    }
                }
            }
            // Copied even when null or empty, unlike in GetNodesPaginated; a null value is left
            // out of the body by QueryNodes' serializer.
            queryOptions.RequiredLeafScopeId = DCLib.Instance.DefaultLeafScopeId;
            queryOptions.RequiredUserScopeId = DCLib.Instance.DefaultUserScopeId;

            QueryNodes<T>(queryOptions, result =>
            {
                callback.Invoke(result.Nodes);
            }, errorCallback);
        }

        /// <summary>
        /// Like GetNodes with T's default properties, plus the filters dictionary passed to the
        /// server unchanged as the Filters option.
        /// </summary>
        public void GetNodesFiltered<T>(Dictionary<string, IEnumerable<string>> filters, NodesCallback<T> callback, ErrorCallback errorCallback) where T : INode, new()
        {
            var queryOptions = new DataCraftQueryOptions()
            {
                Fields = DCLib.Instance.GetNodeProperties<T>(false),
                Paginated = false,
                Filters = filters
            };

            if (typeof(T).IsDefined(typeof(DataCraftScopeAttribute)))
            {
                var fw = typeof(T).GetCustomAttributes(typeof(DataCraftScopeAttribute));
                queryOptions.IncludeUnitNodes = false;
                queryOptions.IncludeGlobalNodes = false;
                queryOptions.IncludeLeafNodes = false;
                queryOptions.IncludeUserNodes = false;
                foreach (var a in fw)
                {
                    foreach (var s in new[] { DataCraftScopes.Global, DataCraftScopes.Leaf, DataCraftScopes.User, DataCraftScopes.Unit }.Where(f => ((DataCraftScopeAttribute)a).Scope.HasFlag(f)))
                    switch(s)
                    {
                        case DataCraftScopes.Global:
                            queryOptions.IncludeGlobalNodes = true;
                            continue;
                        case DataCraftScopes.Leaf:
                            queryOptions.IncludeLeafNodes = true;
                            continue;
                        case DataCraftScopes.User:
                            queryOptions.IncludeUserNodes = true;
                            continue;
                        case DataCraftScopes.Unit:
                            queryOptions.IncludeUnitNodes = true;
                            continue;
                    }
                }
            }
            queryOptions.RequiredLeafScopeId = DCLib.Instance.DefaultLeafScopeId;
            queryOptions.RequiredUserScopeId = DCLib.Instance.DefaultUserScopeId;

            QueryNodes<T>(queryOptions, result =>
            {
                callback.Invoke(result.Nodes);
            }, errorCallback);
        }

        /// <summary>
        /// Loads the relation into the NodeReference and calls the callback with the NodeReference.
        /// </summary>
        public void LoadRelation<T>(NodeReference<T> nodeReference, NodeRelationCallback<T> callback, ErrorCallback errorCallback) where T : INode, new()
        {
            // Addresses the target by the reference's Type and AppIdentifier and asks for no field
            // list.
            StartCoroutine(JsonWebRequest("GET", $"{analyticsBaseUrl}/nodes/byTypeAndAppId/{nodeReference.Type}/{nodeReference.AppIdentifier}", "", (response, hasError, statusCode) =>
            {
                if (hasError)
                {
                    errorCallback.Invoke(statusCode == 404 ? ErrorReason.NotFound
                        : statusCode == 401 || statusCode == 403 ? ErrorReason.Unauthorized
                        : ErrorReason.OtherError);
                    return;
                }

                try
                {
                    var reference = JsonConvert.DeserializeObject<Node>(response, JsonSettings);
                    var node = DCLib.Instance.ToNode<T>(reference);
                    // The loaded node is stored on the same reference object the caller passed,
                    // and that object is handed back.
                    nodeReference.Node = node;
                    callback.Invoke(nodeReference);
                }
                catch (Exception e)
                {
                    Debug.LogError("[Datacraft] Failed to deserialize node relation: The Response Was: " + response);
                    Debug.LogException(e);
                    errorCallback.Invoke(ErrorReason.OtherError);
                }
            }));
        }

        /// <summary>
        /// Wraps LoadRelation in an Awaitable. An error becomes an Exception whose message is the
        /// ErrorReason name, such as "NotFound".
        /// </summary>
        public async Awaitable<T> LoadRelationAsync<T>(NodeReference<T> nodeReference) where T : global::Telrevia.DataCraft.Lib.Interfaces.INode, new()
        {
            var tcs = new AwaitableCompletionSource<T>();
            LoadRelation(nodeReference, node =>
                {
                    tcs.SetResult(node.Node);
                },
                errorReason =>
                {
                    tcs.SetException(new Exception(errorReason.ToString()));
                });
            return await tcs.Awaitable;
        }

        /// <summary>
        /// Fills only references whose Node is still null, using the first preloaded item with an
        /// equal AppIdentifier; unmatched references stay null. Each reference scans the whole
        /// preloaded list.
        /// </summary>
        public void MatchRelations<T>(IEnumerable<NodeReference<T>> list, IEnumerable<T> preloadedItems) where T : INode
        {
            foreach (var item in list)
            {
                if (item.Node == null)
                {
                    item.Node = preloadedItems.Where(i => i.AppIdentifier == item.AppIdentifier).FirstOrDefault();
                }
            }
        }

        public void DeleteFile(string nodeDefinitionName, string nodeAppIdentifier, string nodePropertyKey, string value, OkCallback callback, ErrorCallback errorCallback)
        {
            // Only value is URL-escaped; the other path segments are inserted as given.
            var path = $"{analyticsBaseUrl}/files/nodes/{nodeDefinitionName}/{nodeAppIdentifier}/{nodePropertyKey}/{UnityWebRequest.EscapeURL(value)}";

            StartCoroutine(JsonWebRequest("DELETE", path, "", (response, hasError, statusCode) =>
            {
                if (hasError)
                {
                    errorCallback.Invoke(statusCode == 404 ? ErrorReason.NotFound
                        : statusCode == 401 || statusCode == 403 ? ErrorReason.Unauthorized
                        : ErrorReason.OtherError);
                    return;
                }

                callback.Invoke();
            }));
        }

        public void UploadFile(byte[] data, string nodePropertyKey, string filename, INode node,
            FileUploadedCallback callback, ErrorCallback errorCallback, ProgressCallback progressCallback)
        {
            // A node with a positive Id is found by that Id; otherwise by AppIdentifier plus
            // definition name. Id 0 with AppIdentifier "abc" gives
            // "&appIdentifier=abc&nodeDefinitionName=...", and Id 42 gives "&nodeId=42".
            var appIdOrId = node.Id <= 0
                ? $"&appIdentifier={node.AppIdentifier}&nodeDefinitionName={DCLib.Instance.GetNameFromNodeType(node.GetType())}"
                : $"&nodeId={node.Id}";
            StartCoroutine(UploadWebRequest(
                $"{analyticsBaseUrl}/files/upload?nodePropertyKey={nodePropertyKey}{appIdOrId}",
                data, filename,
                (response, hasError, statusCode) =>
                {
                    if (hasError)
                    {
                        // The error text is first checked for two fixed phrases from the server,
                        // which map to InvalidFileType and FileTooBig whatever the status code is.
                        if (response.Contains("is niet toegestaan."))
                        {
                            errorCallback.Invoke(ErrorReason.InvalidFileType);
                            return;
                        }

                        if (response.Contains("mag niet meer dan"))
                        {
                            errorCallback.Invoke(ErrorReason.FileTooBig);
                            return;
                        }

                        Debug.LogError($"[Datacraft] Error after uploading file: " + response);
                        errorCallback.Invoke(statusCode == 404 ? ErrorReason.NotFound
                            : statusCode == 401 || statusCode == 403 ? ErrorReason.Unauthorized
                            : ErrorReason.OtherError);
                        return;
                    }

                    try
                    {
                        var nv = JsonConvert.DeserializeObject<NodeField>(response, JsonSettings);
                        // ExtraProperties holds a JSON string that is parsed a second time. A null
                        // becomes "{}", which gives default properties. A value that is not a
                        // string fails the cast and reports OtherError.
                        var extraProperties =
                            JsonConvert.DeserializeObject<DataCraftFileProperties>((string)nv.ExtraProperties ?? "{}");
                        // The returned file refers to the node object that was passed in.
                        callback.Invoke(new DataCraftFile()
                        {
                            Node = node,
                            HasFile = true,
                            ExtraProperties = extraProperties,
                            Key = nv.Key,
                            Value = nv.Value,
                            ValueType = nv.ValueType
                        });
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("[Datacraft] Failed to deserialize node field: The Response Was: " + response);
                        Debug.LogException(e);
                        errorCallback.Invoke(ErrorReason.OtherError);
                    }
                }, progressCallback));
        }

        public delegate void DownloadToPathCallback(string path);
        public delegate void DownloadByteArrayCallback(byte[] byteArray);

        public void DownloadFile(string filePath,
            string nodePropertyKey, INode node,
            DownloadToPathCallback callback,
            ErrorCallback errorCallback, ProgressCallback progressCallback, [CanBeNull] string value)
        {
            var appIdOrId = node.Id <= 0
                ? $"&appIdentifier={node.AppIdentifier}&nodeDefinitionName={DCLib.Instance.GetNameFromNodeType(node.GetType())}"
                : $"&nodeId={node.Id}";
            // An optional value is added as one more query parameter, without URL escaping.
            if (!string.IsNullOrEmpty(value)) appIdOrId = $"{appIdOrId}&value={value}";
            StartCoroutine(
                DownloadWebRequest("GET",
                    $"{analyticsBaseUrl}/files/download?nodePropertyKey={nodePropertyKey}{appIdOrId}", filePath,
                    (hasError, statusCode, data) =>
                    {
                        if (hasError)
                        {
                            errorCallback.Invoke(statusCode == 404 ? ErrorReason.NotFound
                                : statusCode == 401 || statusCode == 403 ? ErrorReason.Unauthorized
                                : ErrorReason.OtherError);
                            return;
                        }

                        // The caller gets back the path it passed in; when the body is written to
                        // a file, no bytes are returned.
                        callback.Invoke(filePath);
                    }, progressCallback));
        }

        public void DownloadFile(
            string nodePropertyKey, INode node,
            DownloadByteArrayCallback callback,
            ErrorCallback errorCallback, ProgressCallback progressCallback, [CanBeNull] string value)
        {
            var appIdOrId = node.Id <= 0
                ? $"&appIdentifier={node.AppIdentifier}&nodeDefinitionName={DCLib.Instance.GetNameFromNodeType(node.GetType())}"
                : $"&nodeId={node.Id}";
            if (!string.IsNullOrEmpty(value)) appIdOrId = $"{appIdOrId}&value={value}";
            // Passing null as the path makes DownloadWebRequest buffer the body in memory and
            // return its bytes.
            StartCoroutine(
                DownloadWebRequest("GET",
                    $"{analyticsBaseUrl}/files/download?nodePropertyKey={nodePropertyKey}{appIdOrId}", null,
                    (hasError, statusCode, data) =>
                    {
                        if (hasError)
                        {
                            errorCallback.Invoke(statusCode == 404 ? ErrorReason.NotFound
                                : statusCode == 401 || statusCode == 403 ? ErrorReason.Unauthorized
                                : ErrorReason.OtherError);
                            return;
                        }

                        callback.Invoke(data);
                    }, progressCallback));
        }

        /// <summary>
        /// InvalidFileType and FileTooBig come only from UploadFile; the other three come from the
        /// status mapping used in each request callback.
        /// </summary>
        public enum ErrorReason
        {
            NotFound,
            Unauthorized,
            OtherError,
            InvalidFileType,
            FileTooBig
        }

        public delegate void ErrorCallback(ErrorReason reason);

        public delegate void NodeCallback<T>(T node) where T : INode;

        public delegate void OkCallback();

        public delegate void NodesCallback<T>(IEnumerable<T> node) where T : INode;

        public delegate void ProgressCallback(float progress);

        public delegate void FileUploadedCallback(DataCraftFile newField);

        /// <summary>
        /// statusCode is UnityWebRequest.responseCode, hence long.
        /// </summary>
        protected delegate void InternalCallback(string response, bool hasError, long statusCode);

        protected delegate void InternalDownloadCallback(bool hasError, long statusCode, byte[] data);

        public delegate void NodeRelationCallback<T>(NodeReference<T> nodeReference) where T : INode;

        public delegate void PaginatedNodesCallback<T>(DataCraftPaginatedNodes<T> result) where T : INode, new();

        /// <summary>
        /// Request coroutine for every call except upload and download: it sends an optional JSON
        /// body, waits for the reply, and passes the text, an error flag and the status code to
        /// responseParser.
        /// </summary>
        private IEnumerator JsonWebRequest(string method, string url, string jsonData, InternalCallback responseParser,
            Dictionary<string, string> headers = null)
        {
            Debug.Log("[Datacraft] Calling " + method + " " + url);
            using (var request = new UnityWebRequest(url, method))
            {
                // An empty body attaches no upload handler, which is how the GET and DELETE calls
                // here are sent.
                if (!string.IsNullOrEmpty(jsonData))
                {
                    var bodyRaw = Encoding.UTF8.GetBytes(jsonData);

                    // Set data
                    request.uploadHandler = new UploadHandlerRaw(bodyRaw);
                    request.uploadHandler.contentType = "application/json";
                }

                request.downloadHandler = new DownloadHandlerBuffer();
                // The full body is logged through DCLib's LogHandler, which EnableDebugLogging and
                // DisableDebugLogging switch.
                var headerLogging =
                    $"[DataCraft] API: Sending {method} {url}\r\n" +
                    $"                    DefaultLeafScopeId: {DCLib.Instance.DefaultLeafScopeId}\r\n" +
                    "                    BODY:\r\n" +
                    $"                    {jsonData}\r\n" +
                    "                ";
                DCLib.Instance.LogHandler(headerLogging);
                request.SetRequestHeader("Accept", "application/json");
                // The leaf scope id goes out as a header on every request, uploads and downloads
                // included.
                request.SetRequestHeader("DefaultLeafScopeId", DCLib.Instance.DefaultLeafScopeId);
                if (headers != null)
                {
                    foreach (var (key, value) in headers)
                    {
                        request.SetRequestHeader(key, value);
                    }
                }

                // Defaults are set after any per-call headers, so for a shared name the default is
                // the value written last.
                foreach (var (key, value) in DefaultHeaders)
                {
                    request.SetRequestHeader(key, value);
                }


                // Make request and begin waiting for response
                yield return request.SendWebRequest();

                DCLib.Instance.LogHandler("[Datacraft] Response from " + method + " " + url + ": " +
                                          request.downloadHandler.text);
                // Only connection and protocol errors count as failures; any other result reaches
                // the parser as success.
                if (request.result == UnityWebRequest.Result.ConnectionError ||
                    request.result == UnityWebRequest.Result.ProtocolError)
                {
                    // Called inside the using block, before the request is disposed, so
                    // downloadHandler.text is still readable.
                    responseParser(request.downloadHandler.text, true, request.responseCode);
                }
                else
                {
                    responseParser(request.downloadHandler.text, false, request.responseCode);
                }
            }
        }

        /// <summary>
        /// Multipart upload: the file goes in a form field named "file", with a MIME type chosen
        /// from the filename's extension, and progress is polled every frame.
        /// </summary>
        private IEnumerator UploadWebRequest(string url, byte[] fileData, string filename, InternalCallback responseParser, ProgressCallback progressCallback
            )
        {
            var mime = MimeTypesMap.GetMimeType(filename);
            var formData = new WWWForm();
            formData.AddBinaryData("file", fileData, filename, mime);
            using (var request = UnityWebRequest.Post(url, formData))
            {
                request.SetRequestHeader("Accept", "application/json");
                request.SetRequestHeader("DefaultLeafScopeId", DCLib.Instance.DefaultLeafScopeId);
                foreach (var (key, value) in DefaultHeaders)
                {
                    // Only header names are logged, not their values.
                    DCLib.Instance.LogHandler(key);
                    request.SetRequestHeader(key, value);
                }

                var logging = $"[DataCraft] API: Uploading {url}";
                DCLib.Instance.LogHandler(logging);
                // The send is not yielded on directly, so the loop below can report uploadProgress
                // (0 to 1) each frame; progressCallback must not be null.
                request.SendWebRequest();
                while (!request.isDone)
                {
                    progressCallback(request.uploadProgress);
                    yield return null;
                }

                if (request.result == UnityWebRequest.Result.ConnectionError ||
                    request.result == UnityWebRequest.Result.ProtocolError)
                {
                    responseParser(request.downloadHandler.text, true, request.responseCode);
                }
                else
                {
                    responseParser(request.downloadHandler.text, false, request.responseCode);
                }
            }
        }

        /// <summary>
        /// Downloads either to a file, when saveToFilePath is non-empty, or into memory. Bytes are
        /// returned only for the in-memory case and only on success.
        /// </summary>
        private IEnumerator DownloadWebRequest(string method, string url, [CanBeNull] string saveToFilePath,
            InternalDownloadCallback
                responseParser, ProgressCallback progressCallback)
        {
            using (var request = new UnityWebRequest(url, method))
            {
                request.SetRequestHeader("Accept", "application/json");
                request.SetRequestHeader("DefaultLeafScopeId", DCLib.Instance.DefaultLeafScopeId);
                foreach (var (key, value) in DefaultHeaders)
                {
                    request.SetRequestHeader(key, value);
                }

                var logging = $"[DataCraft] API: Downloading {method} {url}";
                DCLib.Instance.LogHandler(logging);

                var downloadToPath = !string.IsNullOrEmpty(saveToFilePath);

                if (downloadToPath)
                {
                    // removeFileOnAbort deletes a partly written file if the request is aborted.
                    request.downloadHandler = new DownloadHandlerFile(saveToFilePath) { removeFileOnAbort = true };
                }
                else
                {
                    request.downloadHandler = new DownloadHandlerBuffer();
                }

                request.SendWebRequest();
                while (!request.isDone)
                {
                    // Called every frame until done, so progressCallback must not be null.
                    progressCallback(request.downloadProgress);
                    DCLib.Instance.LogHandler($"DataCraft Download Progress: {request.downloadProgress}");
                    yield return null;
                }


                if (request.result == UnityWebRequest.Result.ConnectionError ||
                    request.result == UnityWebRequest.Result.ProtocolError)
                {
                    DCLib.Instance.LogHandler($"Download error {request.responseCode}: {request.error}: {request.downloadHandler.text}");
                    // On error the data is null, whichever download handler was used.
                    responseParser(true, request.responseCode, null);
                }
                else
                {
                    DCLib.Instance.LogHandler(
                        $"Download OK ");
                    // A file download returns null data because the bytes went to disk.
                    responseParser(false, request.responseCode, downloadToPath ? null : request.downloadHandler.data);
                }
            }
        }
    }
}
