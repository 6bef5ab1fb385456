using System.Collections.Generic;
using System.Linq;
using Telrevia.DataCraft.Lib.Interfaces;
using Telrevia.DataCraft.Lib.Models;
using UnityEngine;

namespace Telrevia.DataCraft.Unity
{
    public static class NodeReferenceExtensionMethods
    {
        public static void LoadNode<T>(this NodeReference<T> nodeReference,
            MHDataCraftClient.NodeRelationCallback<T> successCallback, MHDataCraftClient.ErrorCallback onFailureCallback)
            where T : INode, new()
        {
            // An already-loaded reference succeeds at once, without a request.
            if (nodeReference.Node != null)
            {
                successCallback(nodeReference);
                return;
            }

            MHDataCraftClient.Instance.LoadRelation<T>(nodeReference, successCallback, onFailureCallback);
        }

        /// <summary>
        /// Never reports why a load failed; every error becomes false.
        /// </summary>
        public static async Awaitable<bool> TryLoadNodeAsync<T>(this NodeReference<T> nodeReference)
            where T : INode, new()
        {
            var tcs = new AwaitableCompletionSource<bool>();

            // Unlike LoadNode, this always sends a request, even if Node is already set.
            MHDataCraftClient.Instance.LoadRelation<T>(nodeReference,
                (node) => tcs.SetResult(true),
                (errorReason) => tcs.SetResult(false)
            );

            return await tcs.Awaitable;
        }

        /// <summary>
        /// Assigns the NodeReference.Node from the local list instead of making a new call.
        /// List could only be of T or have the App Identifiers on the object T - this will not load any nested relations.
        /// </summary>
        /// <param name="nodeReference">The Node Reference you are trying to load.</param>
        /// <param name="preloadedItems">The items you want to search in.</param>
        public static void LoadFromPreloadedList<T>(this NodeReference<T> nodeReference, IEnumerable<T> preloadedItems)
            where T : INode, new()
        {
            if (nodeReference.Node != null)
            {
                return;
            }

            // The first item with a matching AppIdentifier wins; with no match, Node becomes
            // default(T).
            nodeReference.Node = preloadedItems.FirstOrDefault(i => i.AppIdentifier == nodeReference.AppIdentifier);
        }

        public static void LoadFromPreloadedList<T>(this IEnumerable<NodeReference<T>> nodeReferenceList,
            IEnumerable<T> preloadedItems) where T : INode, new()
        {
            // Loaded references are kept, and preloadedItems is searched again for each reference,
            // so cost grows with both sizes.
            foreach (var item in nodeReferenceList)
            {
                if (item.Node != null)
                {
                    continue;
                }

                item.Node = preloadedItems.FirstOrDefault(i => i.AppIdentifier == item.AppIdentifier);
            }
        }
    }
}
