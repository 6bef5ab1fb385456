/*
 * Fills the history window from an array of notifications. Recycler.MatchCount grows or shrinks
 * the pooled listings to the array length, each listing is filled, the layout is rebuilt, and the
 * scroll view is set to 1, which in ScrollRect is the top.
 */
using MiriNor;
using System.Collections.Generic;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_NotificationHistory : Window
    {
        [Header("NotificationHistoryWindow")]
        [SerializeField]
        NotificationHistoryListing listingPrefab;
        [SerializeField]
        SimpleLayout listingLayout;
        [SerializeField]
        UnityEngine.UI.ScrollRect scrollRect;

        List<NotificationHistoryListing> listings = new List<NotificationHistoryListing>();

        public void Do_SetWindow(Notification[] history)
        {
            Recycler.MatchCount(history.Length, ref listings, listingPrefab, listingLayout.RectTransform);
            // The loop runs over listings.Count and relies on MatchCount having made it equal to
            // history.Length.
            for (int i = 0; i < listings.Count; i++)
            {            
                listings[i].Do_SetListing(history[i]);
            }
            listingLayout.BuildLayout();
            scrollRect.verticalNormalizedPosition = 1f;
        }
    }
}
