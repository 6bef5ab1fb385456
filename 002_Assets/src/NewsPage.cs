/*
 * Drives the news panel: a loading view while news is fetched, then either a list of NewsListing
 * instances or an empty view, after which every shown item is saved as read. OnDestroy cancels a
 * pending show so the views are not touched afterwards.
 */
using MiriNor;
using Telrevia.DataCraft.Api.Models;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class NewsPage : MonoBehaviour
    {
        [SerializeField] private GameObject     loadingView;
        [SerializeField] private GameObject     newsView;
        [SerializeField] private GameObject     noNewsView;
        [SerializeField] private SimpleLayout   layout;
		
        [SerializeField] private NewsListing   listingPrefab;

        private List<NewsListing>       listings = new List<NewsListing>();
        private AwaitableCancelToken    cancelToken;


        private void OnDestroy()
        {
            cancelToken?.Do_Cancel();
        }
        /// <summary>
        /// Uses the layout height clamped to 200–600 while news is visible, otherwise 200.
        /// </summary>
        public float Get_MinHeight()
        {
            if(newsView.activeSelf)
                return Mathf.Clamp(layout.RectTransform.sizeDelta.y, 200, 600);

            return 200;
        }
		
        public async Awaitable Do_ShowNews()
        {
            loadingView.SetActive(true);
            newsView.SetActive(false);
            noNewsView.SetActive(false);

            cancelToken = new AwaitableCancelToken();
            var news    = await NewsManager.Get_News();
            // Each call gets a fresh token, and OnDestroy cancels it. A cancelled call returns
            // before it touches any view.
            if(cancelToken.Get_IsCancelled())
                return;
            
            loadingView.SetActive(false);
            newsView.SetActive(news.Count() > 0);
            noNewsView.SetActive(news.Count() == 0);
            
            do_BuildListings(news);
            // Saving read ids runs after the list is built and is not awaited.
            NewsManager.Do_SaveReadNews();
        }
		
        private void do_BuildListings(IEnumerable<NewsNode> newsNodes)
        {
            // Destroy previous listings
            foreach(var listing in listings)
            {
                // Destroy takes effect only at the end of the frame, so the old listing is
                // deactivated first to hide it at once.
                listing.gameObject.SetActive(false);
                Destroy(listing.gameObject);
            }
            listings.Clear();

            // Build real listings
            foreach(var langNewsNode in newsNodes)
            {
                var newsListing = Instantiate(listingPrefab, layout.RectTransform);
                listings.Add(newsListing);
                newsListing.Do_SetListing(langNewsNode);
            }
			
            layout.BuildLayout();
        }

    }
}
