/*
 * A developer window for playing game events on demand: on_PlayEvent closes the window, then
 * passes the chosen event to EventManager.Test_PlayEvent.
 */
using System.Collections.Generic;
using MiriNor;
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_EventDashboard : Window
    {
        [SerializeField] private Window_EventDashboard_Listing listingPrefab;
        [SerializeField] private SimpleLayout layout;

        private List<Window_EventDashboard_Listing> listings = new List<Window_EventDashboard_Listing>();

        public void Do_SetWindow()
        {

        }

        private void on_PlayEvent(SaveEvent gameEvent)
        {
            do_Close();
            EventManager.Instance.Test_PlayEvent(gameEvent);
        }
    }
}
