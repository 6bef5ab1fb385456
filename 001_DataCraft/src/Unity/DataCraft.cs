using Telrevia.DataCraft.Api.Models;
using Telrevia.DataCraft.Lib;
using Telrevia.DataCraft.Lib.Builders;
using Telrevia.DataCraft.Lib.Interfaces;
using JetBrains.Annotations;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Telrevia.DataCraft.Unity
{
    /// <summary>
    /// Static facade over the shared MHDataCraftClient.Instance. Each async method turns the
    /// client's success and failure callbacks into a Unity Awaitable through an
    /// AwaitableCompletionSource, so callers can await instead of passing callbacks.
    /// </summary>
    public class DataCraft
    {
        /// <summary>
        /// Sets the DataCraft API key used in all requests by all DataCraft client instances.
        /// </summary>
        /// <param name="apiKey"></param>
        public static void SetApiKey(string apiKey)
        {
            // The key is stored on the shared client instance, so it affects every later request
            // from any caller, including requests already waiting to run.
            MHDataCraftClient.Instance.SetApiKey(apiKey);
        }

        /// <summary>
        /// Enables logging for debugging purposes.
        /// </summary>
        public static void EnableDebugLogging()
        {
            // Toggles logging on the shared client, so the change applies globally rather than to
            // one caller.
            MHDataCraftClient.Instance.EnableDebugLogging();
        }

        /// <summary>
        /// Disables logging for debugging purposes.
        /// </summary>
        public static void DisableDebugLogging()
        {
            MHDataCraftClient.Instance.DisableDebugLogging();
        }

        /// <summary>
        /// Instantiates a model object that can be stored in the global scope.
        /// </summary>
        /// <typeparam name="T"> A node model type that extends the type NodeModel </typeparam>
        /// <param name="appIdentifier"></param>
        /// <returns></returns>
        public static T CreateGlobalNode<T>(string appIdentifier = null) where T: Lib.Models.NodeModel, new()
        {
            var node = new T();

            node.Scope = Lib.Models.DataCraftScopes.Global;
            // Global nodes carry no scope id. This is cleared explicitly, so any value set by T's
            // constructor is discarded.
            node.ScopeId = null;

            // A null or empty appIdentifier leaves AppIdentifier as T's constructor set it. An
            // empty string is never written.
            if (!string.IsNullOrEmpty(appIdentifier))
            {
                node.AppIdentifier = appIdentifier;
            }

            return node;
        }

        /// <summary>
        /// Instantiates a model object that can be stored in a leaf scope - leaf.
        /// </summary>
        /// <typeparam name="T"> A node model type that extends the type NodeModel </typeparam>
        /// <param name="vestigingsId"></param>
        /// <param name="appIdentifier"></param>
        /// <returns></returns>
        public static T CreateLeafNode<T>(string vestigingsId = null, string appIdentifier = null) where T : Lib.Models.NodeModel, new()
        {
            var node = new T();

            node.Scope = Lib.Models.DataCraftScopes.Workspace;
            // A null or empty vestigingsId falls back to DCLib.Instance.DefaultLeafScopeId. That
            // default is read at creation time, so it must be configured before this call.
            node.ScopeId = string.IsNullOrEmpty(vestigingsId) ? DCLib.Instance.DefaultLeafScopeId : vestigingsId;

            if (!string.IsNullOrEmpty(appIdentifier))
            {
                node.AppIdentifier = appIdentifier;
            }

            return node;
        }

        /// <summary>
        /// Instantiates a model object that can be stored in a user scope. 
        /// Only a logged in user can create and modify nodes of the respective model type.
        /// </summary>
        /// <typeparam name="T"> A node model type that extends the type NodeModel </typeparam>
        /// <param name="userId"></param>
        /// <param name="appIdentifier"></param>
        /// <returns></returns>
        public static T CreateUserNode<T>(string userId = null, string appIdentifier = null) where T: Lib.Models.NodeModel, new()
        {
            var node = new T();

            node.Scope = Lib.Models.DataCraftScopes.User;
            // A null or empty userId falls back to DCLib.Instance.DefaultUserScopeId, read at
            // creation time. Passing an empty string behaves exactly like passing nothing.
            node.ScopeId = string.IsNullOrEmpty(userId) ? DCLib.Instance.DefaultUserScopeId : userId;

            if (!string.IsNullOrEmpty(appIdentifier))
            {
                node.AppIdentifier = appIdentifier;
            }

            return node;
        }

        /// <summary>
        /// Attempts to retrieve a logged in user by the given access token. 
        /// 
        /// Warning: A valid access token and the DataCraft API key by which it was generated is required. 
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        /// <exception cref="DataCraftException"></exception>
        public static async Awaitable<T> LoginWithAccessTokenAsync<T>(string accessToken, string userId) where T : INode, new()
        {
            // The await below finishes only once the client invokes one of the two callbacks. If
            // neither runs, the caller waits indefinitely. Every async wrapper in this class
            // follows the same pattern.
            var completionSource = new AwaitableCompletionSource<T>();

            MHDataCraftClient.Instance.LoginWithAccessToken<T>(accessToken, userId, 
                (node) =>
            {
                completionSource.SetResult(node);
            }, (reason) =>
                {
                // The failure reason is wrapped in a DataCraftException, so it is thrown from the
                // await in the calling code rather than passed to a callback.
                completionSource.SetException(new DataCraftException(reason));
            });
            
            return await completionSource.Awaitable;
        }

        /// <summary>
        /// Gets a single value of the property of the requested node type in the requested store.
        /// </summary>
        /// <param name="nodeTypeName"></param>
        /// <param name="nodeAppIdentifier"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        /// <exception cref="DataCraftException"></exception>
        public static async Awaitable<IEnumerable<NodeField>> GetNodeFieldAsync(string nodeTypeName, string nodeAppIdentifier, string propertyName)
        {
            var completionSource = new AwaitableCompletionSource<IEnumerable<NodeField>>();

            // Returns an enumerable of fields even though the summary speaks of a single value.
            // Callers must handle zero or several entries.
            MHDataCraftClient.Instance.GetNodeField(nodeTypeName, nodeAppIdentifier, propertyName, (fields) =>
            {
                completionSource.SetResult(fields);
            }, (reason) =>
            {
                completionSource.SetException(new DataCraftException(reason));
            });
            return await completionSource.Awaitable;
        }

        /// <summary>
        /// Gets a single value of the property of the requested node type in the requested store.
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        /// <exception cref="DataCraftException"></exception>
        public static async Awaitable<IEnumerable<NodeField>> GetNodeFieldAsync(int nodeId, string propertyName)
        {
            var completionSource = new AwaitableCompletionSource<IEnumerable<NodeField>>();

            // Identifies the node by numeric id instead of type name and app identifier; otherwise
            // it behaves like the overload above.
            MHDataCraftClient.Instance.GetNodeField(nodeId, propertyName, (fields) =>
            {
                completionSource.SetResult(fields);
            }, (reason) =>
            {
                completionSource.SetException(new DataCraftException(reason));
            });
            return await completionSource.Awaitable;
        }


        /// <summary>
        /// Gets a node of the specified node type by its app identifier asynchronously.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="appIdentifier"></param>
        /// <returns></returns>
        /// <exception cref="DataCraftException"></exception>
        public static async Awaitable<T> GetNodeAsync<T>(string appIdentifier) where T : INode, new()
        {
            var completionSource = new AwaitableCompletionSource<T>();

            MHDataCraftClient.Instance.GetNode<T>(appIdentifier,
                (node) =>
                {
                    completionSource.SetResult(node);
                }, (reason) =>
                {
                    completionSource.SetException(new DataCraftException(reason));
                });
            return await completionSource.Awaitable;
        }

        /// <summary>
        /// Gets a node of the specified node type by its app identifier asynchronously.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="appIdentifier"></param>
        /// <param name="propertiesToGet"></param>
        /// <returns></returns>
        /// <exception cref="DataCraftException"></exception>
        public static async Awaitable<T> GetNodeAsync<T>(string appIdentifier, IEnumerable<string> propertiesToGet) where T : INode, new()
        {
            var completionSource = new AwaitableCompletionSource<T>();

            // propertiesToGet is forwarded unchanged to limit which properties the client
            // requests.
            MHDataCraftClient.Instance.GetNode<T>(appIdentifier, propertiesToGet,
                (node) =>
                {
                    completionSource.SetResult(node);
                }, (reason) =>
                {
                    completionSource.SetException(new DataCraftException(reason));
                });
            return await completionSource.Awaitable;
        }

        /// <summary>
        /// Gets all nodes of the specified node type that are available for the logged in user asynchronously.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        /// <exception cref="DataCraftException"></exception>
        public static async Awaitable<IEnumerable<T>> GetNodesAsync<T>() where T : INode, new()
        {
            var completionSource = new AwaitableCompletionSource<IEnumerable<T>>();

            // Returns every node of type T available to the current login. There is no limit or
            // paging here, unlike the query overloads.
            MHDataCraftClient.Instance.GetNodes<T>((nodes) =>
                {
                    completionSource.SetResult(nodes);
                }, (reason) =>
                {
                    completionSource.SetException(new DataCraftException(reason));
                });
            return await completionSource.Awaitable;
        }

        /// <summary>
        /// Asychronously queries nodes where each query condition operator evaluates to true when querying for
        /// ALL query conditions (i.e. AND-operator).
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="builder"></param>
        /// <returns></returns>
        /// <exception cref="DataCraftException"></exception>
        public static async Awaitable<IEnumerable<T>> GetNodesAsync<T>(System.Action<DataCraftQueryBuilder> builder) where T : INode, new()
        {
            var queryBuilder = new DataCraftQueryBuilder();
            // The default limit of 500 is set before the caller's builder runs, so a limit set
            // inside the builder replaces it. Moving this after builder(queryBuilder) would
            // silently override the caller's limit.
            queryBuilder.SetLimit(500);
            builder(queryBuilder);

            var queryOptions = queryBuilder.Build();
            // Set after Build, so this overrides any pagination setting made in the builder. This
            // overload always issues a non-paginated query.
            queryOptions.Paginated = false;

            var completionSource = new AwaitableCompletionSource<IEnumerable<T>>();

            MHDataCraftClient.Instance.QueryNodes<T>(queryOptions,
            (result) =>
                {
                    // Only the node list is handed back. Any other data on the query result is
                    // dropped here; use PaginateNodesAsync when that data is needed.
                    completionSource.SetResult(result.Nodes);
                },
            (reason) =>
                {
                    completionSource.SetException(new DataCraftException(reason));
                });

            return await completionSource.Awaitable;
        }

        /// <summary>
        /// Queries nodes asynchronously and returns a  paginated response containing the requested nodes.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="page"></param>
        /// <param name="hitsPerPage"></param>
        /// <param name="includeAdditionalPermissionNodes"></param>
        /// <returns></returns>
        /// <exception cref="DataCraftException"></exception>
        public static async Awaitable<DataCraftPaginatedNodes<T>> PaginateNodesAsync<T>(int page = 1, int hitsPerPage = 30, bool includeAdditionalPermissionNodes = true) where T : INode, new()
        {
            var completionSource = new AwaitableCompletionSource<DataCraftPaginatedNodes<T>>();

            // The callbacks come before page, hitsPerPage and includeAdditionalPermissionNodes in
            // this call, so the argument order differs from this method's own signature. With no
            // arguments this requests page 1 with 30 hits per page and includes
            // additional-permission nodes.
            MHDataCraftClient.Instance.GetNodesPaginated<T>((result) =>
            {
                completionSource.SetResult(result);
            }, (reason) => 
            {
                completionSource.SetException(new DataCraftException(reason));
            }, page, hitsPerPage, includeAdditionalPermissionNodes);

            return await completionSource.Awaitable;
        }

        /// <summary>
        /// Asychronously queries nodes - paginated - where each query condition operator evaluates to true when querying for
        /// ALL query conditions (i.e. AND-operator).
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="builder"></param>
        /// <returns></returns>
        /// <exception cref="DataCraftException"></exception>
        public static async Awaitable<DataCraftPaginatedNodes<T>> PaginateNodesAsync<T>(System.Action<DataCraftQueryBuilder> builder) where T : INode, new()
        {
            // Unlike the non-paginated overload, no default limit is applied. The page size comes
            // only from the builder or from Build's own defaults.
            var queryBuilder = new DataCraftQueryBuilder();
            builder(queryBuilder);

            var queryOptions = queryBuilder.Build();
            // Forced to true after Build for the same reason as the non-paginated overload: the
            // builder cannot switch this query to non-paginated.
            queryOptions.Paginated = true;

            var completionSource = new AwaitableCompletionSource<DataCraftPaginatedNodes<T>>();

            MHDataCraftClient.Instance.QueryNodes<T>(queryOptions,
            (result) =>
            {
                completionSource.SetResult(result);
            },
            (reason) => 
            {
                completionSource.SetException(new DataCraftException(reason));
            });

            return await completionSource.Awaitable;
        }

        /// <summary>
        /// Gets all nodes of the specified node type that are available for the logged in user asynchronously.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="propertiesToGet"></param>
        /// <returns></returns>
        /// <exception cref="DataCraftException"></exception>
        public static async Awaitable<IEnumerable<T>> GetNodesAsync<T>(IEnumerable<string> propertiesToGet) where T : INode, new()
        {
            var completionSource = new AwaitableCompletionSource<IEnumerable<T>>();

            MHDataCraftClient.Instance.GetNodes<T>(propertiesToGet,
            (nodes) =>
            {
                completionSource.SetResult(nodes);
            }, (reason) =>
            {
                completionSource.SetException(new DataCraftException(reason));
            });
            return await completionSource.Awaitable;
        }

        /// <summary>
        /// Saves multiple nodes asynchronously.
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="fieldsToSave"></param>
        /// <returns></returns>
        public static async Awaitable SaveNodesAsync(IEnumerable<INode> nodes, [CanBeNull] IEnumerable<string> fieldsToSave = null)
        {
            var completionSource = new AwaitableCompletionSource();

            // fieldsToSave is forwarded unchanged, including null. How null is interpreted is left
            // to the client.
            MHDataCraftClient.Instance.CreateOrUpdateNodes(nodes, fieldsToSave, () =>
            {
                completionSource.SetResult();
            }, (reason) =>
            {
                completionSource.SetException(new DataCraftException(reason));
            });

            await completionSource.Awaitable;
        }

        /// <summary>
        /// Saves a node asynchronously. 
        /// 
        /// Warning: Due to potential deep reference updates you can not update multiple nodes in parallel!
        /// </summary>
        /// <param name="node"></param>
        /// <param name="fieldsToSave"></param>
        /// <param name="updateReferenceDepth"></param>
        /// <returns></returns>
        public static async Awaitable SaveNodeAsync(INode node, [CanBeNull] IEnumerable<string> fieldsToSave = null, int updateReferenceDepth = 0)
        {
            var completionSource = new AwaitableCompletionSource();

            // updateReferenceDepth defaults to 0. Per the summary, saves that update references
            // should not run in parallel with other node saves.
            MHDataCraftClient.Instance.CreateOrUpdateNode(node, fieldsToSave, updateReferenceDepth, () =>
            {
                completionSource.SetResult();
            }, (reason) =>
            {
                completionSource.SetException(new DataCraftException(reason));
            });

            await completionSource.Awaitable;

        }

        /// <summary>
        /// Immediately saves a new node asynchronously. 
        /// 
        /// Warning: This method is intended for IMMEDIATE use e.g. for assets that must
        /// be saved right away so that they can be used later on.
        /// 
        ///          You do not have to call this method to save nodes whenever possible.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="fieldsToSave"></param>
        /// <returns></returns>
        /// <exception cref="DataCraftException"></exception>
        public static async Awaitable ImmediateSaveNewNodeAsync<T>(T node, [CanBeNull] IEnumerable<string> fieldsToSave = null, int updateReferenceDepth = 0) where T : Lib.Models.NodeModel
        {
            var completionSource = new AwaitableCompletionSource();

            // Same callback-to-Awaitable bridge as SaveNodeAsync, but routed through
            // ImmediateCreateNode. Only NodeModel subclasses are accepted here, while
            // SaveNodeAsync takes any INode.
            MHDataCraftClient.Instance.ImmediateCreateNode(node, fieldsToSave, updateReferenceDepth, () =>
            {
                completionSource.SetResult();
            }, (reason) =>
            {
                completionSource.SetException(new DataCraftException(reason));
            });
            
            await completionSource.Awaitable;
        }

        /// <summary>
        /// Immediately saves an existing node asynchronously.
        /// 
        /// Warning: This method is intended for IMMEDIATE use e.g. for assets that must
        /// be saved right away so that they can be used later on.
        /// 
        ///          You do not have to call this method to save nodes whenever possible.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="fieldsToSave"></param>
        /// <returns></returns>
        /// <exception cref="DataCraftException"></exception>
        public static async Awaitable ImmediateSaveExistingNodeAsync<T>(T node, [CanBeNull] IEnumerable<string> fieldsToSave = null, int updateReferenceDepth = 0) where T : Lib.Models.NodeModel
        {
            var completionSource = new AwaitableCompletionSource();

            // Routed through ImmediateUpdateNode. Use this for a node that already exists and
            // ImmediateSaveNewNodeAsync for a new one; the two are not interchangeable.
            MHDataCraftClient.Instance.ImmediateUpdateNode(node, fieldsToSave, updateReferenceDepth, () =>
            {
                completionSource.SetResult();
            }, (reason) =>
            {
                completionSource.SetException(new DataCraftException(reason));
            });

            await completionSource.Awaitable;
        }

        /// <summary>
        /// Deletes a node permanently asynchronously.
        /// 
        /// Warning: If the node you try to delete has additional permissions you are NOT allowed to access then
        /// the delete operation will fail.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="node"></param>
        /// <returns></returns>
        /// <exception cref="DataCraftException"></exception>
        public static async Awaitable DeleteNodeAsync<T>(T node) where T : Lib.Models.NodeModel
        {
            var completionSource = new AwaitableCompletionSource();

            // Per the summary, failure to access additional permissions on the node arrives here
            // as the failure callback and surfaces as a DataCraftException.
            MHDataCraftClient.Instance.DeleteNode(node, () =>
            {
                completionSource.SetResult();
            }, (reason) =>
            {
                completionSource.SetException(new DataCraftException(reason));
            });

            await completionSource.Awaitable;
        }

        /// <summary>
        /// Creates a new DataCraft Event that can be committed to the internal cache.
        /// No data is pushed after committing. Events are pushed either immediately or after reaching a specified
        /// batch size.
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public static DataCraftEvent CreateEvent(string eventName, string description)
        {
            // This only constructs the event. Nothing here adds it to the cache; it must be passed
            // to Commit, CommitAndPush or CommitAndPushAsync.
            return new DataCraftEvent(eventName, description);
        }

        /// <summary>
        /// Commits a DataCraft event to the internal cache. Calling Push starts up the pushing process, if not already
        /// in progress.
        /// </summary>
        /// <param name="dcEvent"></param>
        public static void Commit(DataCraftEvent dcEvent)
        {
            MHDataCraftClient.Instance.Commit(dcEvent);
        }

        /// <summary>
        /// Pushes events managed within the cache.
        /// </summary>
        public static void Push()
        {
            // Both callbacks are null, so this is fire-and-forget. The caller gets no signal of
            // completion or failure; use PushAsync to observe the outcome.
            MHDataCraftClient.Instance.Push(null, null);
        }

        /// <summary>
        /// Adds event into the cache. Subsequently it pushes the events within the cache.
        /// </summary>
        /// <param name="dcEvent"></param>
        public static void CommitAndPush(DataCraftEvent dcEvent)
        {
            // Fire-and-forget like Push. The event is committed, but any push failure is not
            // reported to the caller; CommitAndPushAsync reports it.
            MHDataCraftClient.Instance.CommitAndPush(dcEvent, null, null);
        }

        /// <summary>
        /// Adds event into the cache and pushes asynchronously. 
        /// </summary>
        /// <param name="dcEvent"></param>
        public static async Awaitable CommitAndPushAsync(DataCraftEvent dcEvent)
        {
            var completionSource = new AwaitableCompletionSource();

            // The completion here reflects the CommitAndPush call on the shared client. Per the
            // class comments, the push may cover other events already cached, not only dcEvent.
            MHDataCraftClient.Instance.CommitAndPush(dcEvent, () =>
            {
                completionSource.SetResult();
            }, (reason) =>
            {
                completionSource.SetException(new DataCraftException(reason));
            });

            await completionSource.Awaitable;
        }

        /// <summary>
        /// Pushes events managed within the cache asynchronously.
        /// </summary>
        public static async Awaitable PushAsync()
        {
            var completionSource = new AwaitableCompletionSource();

            MHDataCraftClient.Instance.Push(() =>
            {
                completionSource.SetResult();
            }, (reason) =>
            {
                completionSource.SetException(new DataCraftException(reason));
            });

            await completionSource.Awaitable;
        }
    }
}
