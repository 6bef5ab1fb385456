/*
 * Lets the player choose which manure storages to empty and whether to use a speed visit, then
 * reports a ScheduleData_Manure, or null when the window is closed. Do_SetWindow builds one toggle
 * listing per storage. It preselects either the IDs from the previous schedule or every storage
 * that is at least half full. Each listing toggle and the speed toggle recompute the price and
 * enable accept only when at least one storage is selected. Accept packs the selected IDs, cost
 * and visit day into new data. The awaitable overload waits frame by frame until one of these
 * results arrives.
 */
using MiriNor;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_ManureStorageSelection : Window
    {
        [Header("Manure storage selection")]
        [SerializeField] private SimpleLayout listingLayout;
        [SerializeField] private Window_ManureStorageSelection_Listing listingPrefab;
        [SerializeField] private TextMeshProUGUI costText;
        [SerializeField] private ToggleButton speedVisitToggle;

        [SerializeField] private MH_Button acceptButton;

        private List<Window_ManureStorageSelection_Listing> listings = new List<Window_ManureStorageSelection_Listing>();

        private Action<ScheduleData_Manure> onSelected;

        protected override void Awake()
        {
            base.Awake();

            speedVisitToggle.Do_Subscribe(on_SpeedVisitToggled);
            acceptButton.onInteracted.AddListener(on_AcceptButton);
        }

        public async Awaitable<ScheduleData_Manure> Do_SetWindow(ScheduleData_Manure data)
        {
            bool hasSelected = false;
            // The lambda replaces data with the reported result, so a close yields null, and then
            // sets the flag that ends the wait loop.
            Do_SetWindow(data, (_data) =>
            {
                data = _data;
                hasSelected = true;
            });

            while (!hasSelected)
            {
                await Awaitable.NextFrameAsync();
            }
            return data;
        }

        public void Do_SetWindow(ScheduleData_Manure data, Action<ScheduleData_Manure> onSelected)
        {
            this.onSelected = onSelected;

            // The storages are enumerated several times, through Count and ElementAt, so listing i
            // lines up with storage i only while this sequence keeps the same order.
            var storages = Singleton<BuildingManager>.Instance.Get_Buildings<Instance_ManureStorage>();

            IEnumerable<ID> selectedEntries;
            // With no earlier schedule, the window falls back to the half-full default selection
            // and starts with speed visit off. Otherwise it restores the earlier IDs and speed
            // choice.
            if (data == null)
            {
                selectedEntries = get_DefaultSelection(storages);
                speedVisitToggle.Do_SetSelected(false);
            }
            else
            {
                selectedEntries = data.Get_IDs();
                speedVisitToggle.Do_SetSelected(data.IsSpeedVisit);
            }
            // The toggle's selected state is restored above either way. This call only decides
            // whether the player can change it, which depends on the speed-service unlock.
            speedVisitToggle.Do_SetInputEnabled(Singleton<UnlockManager>.Instance.Get_HasUnlock(UnlockType.Service_ManureSpeed));

            // The loop below pairs listings[i] with the i-th storage, so the listing count must
            // match the storage count.
            Recycler.MatchCount(storages.Count(), ref listings, listingPrefab, listingLayout.RectTransform);

            for (int i = 0; i < listings.Count; i++)
            {
                var storage = storages.ElementAt(i);
                listings[i].Do_SetListing(storage, selectedEntries.Contains(storage.Get_ID()), on_ListingToggled);
            }

            listingLayout.BuildLayout();

            // This direct call refreshes the cost text and the accept button for the initial
            // selection, since no toggle event has happened yet.
            on_ListingToggled();
        }

        /// <summary>
        /// A storage counts as a default only when its stored fraction is 0.5 or more. For example,
        /// 0.5 is selected and 0.49 is not.
        /// </summary>
        private IEnumerable<ID> get_DefaultSelection(IEnumerable<Instance_ManureStorage> storages)
        {
            List<ID> defaultSelections = new List<ID>();
            foreach (var storage in storages)
            {
                if(storage.StoredPercentage.PercentageValue >= 0.5f)
                {
                    defaultSelections.Add(storage.Get_ID());
                }
            }
            return defaultSelections;
        }

        /// <summary>
        /// Counts the currently toggled listings and prices that count together with the speed
        /// flag. The count goes out so callers can also gate the accept button.
        /// </summary>
        private int get_Cost(out int selectedListings)
        {
            selectedListings = 0;
            foreach (var listing in listings)
            {
                if (listing.IsSelected)
                {
                    selectedListings++;
                }
            }
            int cost = Singleton<ScheduleManager_Manure>.Instance.Get_CostToEmpty(selectedListings, speedVisitToggle.Get_IsSelected());
            return cost;
        }

        private void on_ListingToggled()
        {
             int cost = get_Cost(out int selectedListings);

            costText.text = FinanceManager.Do_FormatMoney(cost, true);

            // With zero storages selected, accept stays disabled, so accepting always builds data
            // with at least one ID.
            acceptButton.Do_SetInputEnabled(selectedListings > 0);
        }

        private void on_SpeedVisitToggled(bool isSelected)
        {
            // Turning speed visit on when no visit is possible today reverts the toggle and shows
            // the too-late popup instead of recomputing the price.
            if (isSelected && !Singleton<ScheduleManager_Manure>.Instance.Get_CanVisitToday())
            {
                speedVisitToggle.Do_SetSelected(false);

                Window_Popup.Show(new LocString("Localization_Events", "[SPEEDVISIT_TOOLATE]"), false);
            }
            else
            {
                on_ListingToggled();
            }
        }

        private void on_AcceptButton()
        {
            var selectedEntries = new HashSet<ID>();
            foreach (var listing in listings)
            {
                if (listing.IsSelected)
                {
                    selectedEntries.Add(listing.StorageID);
                }
            }

            // The cost is recomputed from the listings and toggle as they are at accept time, so
            // it matches the cost text shown.
            var cost = get_Cost(out _);
            var day = Singleton<TimeManager>.Instance.CurrentDay;

            bool isSpeedVisit = speedVisitToggle.Get_IsSelected();
            if (!isSpeedVisit)
            {
                //if not a speed visit the cleaning will happen tomorrow instead
                day++;
            }
            // For example, on day 12 a normal visit is scheduled for day 13 and a speed visit for
            // day 12.
            var data = new ScheduleData_Manure(isSpeedVisit, day, selectedEntries, cost);

            // The result is reported before the window closes.
            onSelected?.Invoke(data);

            do_Close();
        }

        protected override void on_CloseButton()
        {
            // If the base close handling refuses, nothing is reported. Otherwise null tells the
            // caller that no schedule was chosen.
            if (!on_Close()) return;

            onSelected?.Invoke(null);
        }
    }
}
