/*
 * Tracks asynchronous DataCraft requests so that a coroutine can wait until all of them have
 * answered. Each fetcher starts its request in its constructor and sets isDone from the success or
 * error callback. DataCraftFetcherGroup collects fetchers, and Routine_Await polls them once per
 * frame until every one is done, then runs onFinished. Failed requests also count as done, so the
 * group finishes even when requests fail, and callers must check isError themselves.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Telrevia.DataCraft.Unity;
using Telrevia.DataCraft.Lib.Interfaces;
using Telrevia.DataCraft.Lib.Models;
using Telrevia.Unity.Auth;
using Telrevia.DataCraft.NodeModels;
using Telrevia.DataCraft.Api.Models;

namespace SELTAVEL
{
    public abstract class DataCraftFetcher
    {
        public bool isDone { get; protected set; }
        public bool isError { get; protected set; }
    }

    public class DataCraftFetcherGroup
    {
        List<DataCraftFetcher> fetchers = new List<DataCraftFetcher>();

        public void Do_Add(DataCraftFetcher fetcher)
        {
            fetchers.Add(fetcher);
        }

        public IEnumerator Routine_Await(Action onFinished)
        {
            Debug.Log("Starting DataCraftFetcherGroup " + fetchers.Count);
            // An empty group logs an error and ends without ever calling onFinished.
            if (FrankUtility.Get_IsEmptyCollection(fetchers))
            {
                Debug.LogError("No fetchers in list");
                yield break;
            }

            while (true)
            {
                bool isFinished = true;
                // The check stops at the first fetcher still pending, and the whole list is
                // checked again on the next frame.
                foreach (var item in fetchers)
                {
                    if (!item.isDone)
                    {
                        isFinished = false;
                        break;
                    }
                }

                if (isFinished)
                {
                    break;
                }

                // Yielding null waits one frame when this routine runs as a Unity coroutine.
                yield return null;
            }

            Debug.Log("Finished DataCraftFetcherGroup");
            onFinished?.Invoke();
        }
    }

    public class DataCraftFetcherT<T>: DataCraftFetcher where T: INode, new()
    {
        public DataCraftFetcherT(Action<IEnumerable<T>> onFetched)
        {
            MHDataCraftClient.Instance.GetNodes((IEnumerable<T> nodes) => {
                this.isDone = true;
                this.isError = false;
                onFetched?.Invoke(nodes);
            }, (MHDataCraftClient.ErrorReason error) => {
                this.isDone = true;
                this.isError = true;
                // On error onFetched is never called; only isError shows the failure.
                Debug.LogError(error);
            });
        }

        public DataCraftFetcherT(Action<IEnumerable<T>> onFetched, Dictionary<string, string> filter)
        {
            DataCraftQueryOptions options = new DataCraftQueryOptions
            {
                Filters = new Dictionary<string, IEnumerable<string>>()
            };

            // Each filter entry becomes a one-item list, so {"day": "3"} becomes Filters["day"] =
            // ["3"].
            foreach(var item in filter)
                options.Filters.Add(item.Key, new List<string> { item.Value });

            MHDataCraftClient.Instance.QueryNodes(options, (DataCraftPaginatedNodes<T> nodes) => {
                this.isDone = true;
                this.isError = false;
                // onFetched receives only the Nodes of the returned paginated result.
                onFetched?.Invoke(nodes.Nodes);
            }, (MHDataCraftClient.ErrorReason error) => {
                this.isDone = true;
                this.isError = true;
                Debug.LogError($"Could not fetch {typeof(T)}" + error);
            });
        }
    }

    public class DataCraftFetcherUser: DataCraftFetcher
    {
        public DataCraftFetcherUser(Action<UserNode> onFetched)
        {
            this.isDone = false;

            // Takes the access token and subject from the loginInfo of the LoginStarter singleton,
            // so a login must have filled them before this fetcher is created.
            MHDataCraftClient.Instance.LoginWithAccessToken<UserNode>(MiriNor.Singleton<LoginStarter>.Instance.loginInfo.AccessToken, 
                MiriNor.Singleton<LoginStarter>.Instance.loginInfo.UserInfo.Sub,
                (user) => {
                    Debug.Log("Fetched user: " + user.DisplayName);
                    this.isDone = true;
                    this.isError = false;
                    onFetched?.Invoke(user);
                },
                (error) => {
                    Debug.LogError("Could not fetch user: " + error.ToString());
                    this.isDone = true;
                    this.isError = true;
                });
        }
    }
}
