/*
 * Caches news nodes fetched from DataCraft in static state and records through PlayerPrefs which
 * ones the player has read. Get_News is the entry point: it fetches when nothing is cached or the
 * cache is more than an hour of Time.time old, and while a fetch runs other callers wait frame by
 * frame for it. Fetched nodes are sorted newest first and filtered before they are cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiriNor;
using Telrevia.DataCraft.Unity;
using UnityEngine;

namespace SELTAVEL
{
	public static class NewsManager
	{
		//========================================================
		// CONSTS/STATIC
		//========================================================
		private const string prefsNewsCountKey = "news_read_count";
		private const string prefsNewsIdKey    = "news_read_";
		
		/// <summary>
		/// Measured in Time.time seconds between fetches.
		/// </summary>
		private const float minFetchGap = 3600; // 1 hour
		
		//========================================================
		// VARS/PROPS
		//========================================================
		private static float fetchTime;
		/// <summary>
		/// Stays set through the network await, so concurrent Get_News calls wait instead of
		/// starting a second fetch.
		/// </summary>
		private static bool  isFetching;
		
		private static IEnumerable<NewsNode> newsNodes;


		//========================================================
		// PUBLIC
		//========================================================
		public static async Awaitable<bool> Get_HasNewNews()
		{
			// Returns true as soon as any current news id is missing from the stored ids, so with
			// nothing stored any news counts as new.
			var readNews = new string[PlayerPrefs.GetInt(prefsNewsCountKey, 0)];
			for(var i = 0; i < readNews.Length; i++)
			{
				readNews[i] = PlayerPrefs.GetString(prefsNewsIdKey + i);
			}
			
			var news = await Get_News();
			foreach(var newsNode in news)
			{
				if(!readNews.Contains(newsNode.AppIdentifier))
					return true;
			}

			return false;
		}
		public static async Awaitable<bool> Get_HasNews()
		{
			var news = await Get_News();
			return !FrankUtility.Get_IsEmptyCollection(news);
		}
		public static async Awaitable<IEnumerable<NewsNode>> Get_News()
		{
			if(isFetching)
				return await do_WaitForFetch();

			//===========================================================
			// This will fetch news if needed and return news otherwise
			if(newsNodes is null)
				return await do_FetchNews();
			
			//===========================================================
			// Don't spamm it, update time after x time in game
			if(Time.time - fetchTime > minFetchGap)
				return await do_FetchNews();

			//===========================================================
			// We already fetched and filtered, return it
			return newsNodes;
		}
		
		/// <summary>
		/// Replaces the stored ids with the current news ids, which marks everything fetched as
		/// read. Storing 2 ids over 3 deletes news_read_0..2 and then writes 0..1 with count 2.
		/// Callers cannot await this method.
		/// </summary>
		public static async void Do_SaveReadNews()
		{
			var news = await Get_News();
			
			// First remove previous keys
			var count = PlayerPrefs.GetInt(prefsNewsCountKey, 0);
			for(var i = 0; i < count; i++)
			{
				PlayerPrefs.DeleteKey(prefsNewsIdKey + i);
			}
			
			// Write news keys
			count = news.Count();
			PlayerPrefs.SetInt(prefsNewsCountKey, count);
			for(var i = 0; i < count; i++)
			{
				PlayerPrefs.SetString(prefsNewsIdKey + i, news.ElementAt(i).AppIdentifier);
			}
			
			PlayerPrefs.Save();
		}

		

		
		//========================================================
		// PRIVATE
		//========================================================
		private static bool get_ShowForPlatform(NewsNode newsNode)
		{
			// Any platform key other than windows, ios or android uses the Mac flag.
			return AppVersion.Get_PlatformKey() switch { "windows" => newsNode.ShowForWindows, "ios" => newsNode.ShowForIOS, "android" => newsNode.ShowForAndroid, _ => newsNode.ShowForMac };
		}

		private static async Awaitable<IEnumerable<NewsNode>> do_FetchNews()
		{
			isFetching = true;
			fetchTime  = Time.time;
			
			// The finally clears isFetching even if the fetch throws, so waiters stop looping. In
			// that case newsNodes keeps its earlier value.
			try {
			newsNodes = await DataCraft.GetNodesAsync<NewsNode>();
			} finally { isFetching = false; }
			Debug.Log("News count before filter: " + newsNodes.Count());
			
			// OrderBy followed by Reverse puts the newest date first.
			newsNodes = newsNodes.OrderBy(n => n.Date).Reverse();
			newsNodes = do_FilterNewsNodes(newsNodes);

			Debug.Log("News count after filter: " + newsNodes.Count());

			return newsNodes;
		}

		private static async Awaitable<IEnumerable<NewsNode>> do_WaitForFetch()
		{
			while(isFetching)
				await Awaitable.NextFrameAsync();

			return newsNodes;
		}

		private static IEnumerable<NewsNode> do_FilterNewsNodes(IEnumerable<NewsNode> newsNodes)
		{
			// Keeps published nodes that are shown for this platform and whose version range
			// accepts the game. The set also drops duplicates by NewsNode equality.
			var filteredNodes = new HashSet<NewsNode>();
			foreach(var node in newsNodes)
			{
				if(!node.IsPublished)
					continue;
				
				if(!get_ShowForPlatform(node))
					continue;
				
				if(!AppVersion.Get_IsValidVersion(node.MinimumGameVersion, node.MaximiumGameVersion))
					continue;
				
				filteredNodes.Add(node);
			}

			return filteredNodes;
		}
		
	}
}
