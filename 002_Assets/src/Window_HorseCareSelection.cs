/*
 * Lets the player pick which stabled horses get a care visit of one type, showing the total visit
 * cost as the selection changes. The callback overload builds one listing per horse and, when no
 * selection is given, preselects horses whose care needs attention. Accept passes the chosen IDs
 * to the stored callback, and the close button passes null. The async overload wraps that callback
 * and waits frame by frame until it is called.
 */
using MiriNor;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_HorseCareSelection : Window
    {
        [Header("Horse care selection")]
        [SerializeField] private SimpleLayout listingLayout;
        [SerializeField] private Window_HorseCareSelection_Listing listingPrefab;
        [SerializeField] private TextMeshProUGUI costText;
        [SerializeField] private LocalizationText careHeaderText;
        [SerializeField] private MH_Button acceptButton;

        // ================================================================================================================

        private List<Window_HorseCareSelection_Listing> listings = new List<Window_HorseCareSelection_Listing>();
        private HorseCareType careType;

        /// <summary>
        /// Receives the chosen IDs on accept, or null when closed through the close button.
        /// </summary>
        private System.Action<IEnumerable<ID>> onSelected;

        protected override void Awake()
        {
            base.Awake();
            acceptButton.onInteracted.AddListener(on_AcceptButton);
        }

        public async Awaitable<IEnumerable<ID>> Do_SetWindow(HorseCareType careType, IEnumerable<ID> selectedHorses)
        {
            IEnumerable<ID> ids = null;
            bool hasSelected = false;

            Do_SetWindow(careType, selectedHorses, _ids =>
            {
                ids = _ids;
                hasSelected = true;
            });

            // Polls once a frame until the callback fires; a null result means the window was
            // closed instead of accepted.
            while (!hasSelected)
            {
                await Awaitable.NextFrameAsync();
            }

            return ids;
        }

        public void Do_SetWindow(HorseCareType careType, IEnumerable<ID> selectedHorses, System.Action<IEnumerable<ID>> onSelected)
        {
            this.careType = careType;
            this.onSelected = onSelected;

            var horses = HorseManager.Instance.Get_StabledHorseData();
            if (selectedHorses == null)
            {
                selectedHorses = get_DefaultSelection(horses, careType);
            }

            // Resizes the pooled listings to the horse count so listing i matches
            // horses.ElementAt(i) in the loop below.
            Recycler.MatchCount(horses.Count(), ref listings, listingPrefab, listingLayout.RectTransform);

            for (int i = 0; i < listings.Count; i++)
            {
                HorseData_Stabled horse = horses.ElementAt(i);
                listings[i].Do_SetListing(horse, careType, selectedHorses.Contains(horse.Get_ID()), on_ListingToggled);
            }

            careHeaderText.Do_SetText(new LocString("Localization_Windows", $"[WIN_CARESEL_TITLE_{careType}]"));

            listingLayout.BuildLayout();
            // Run once after setup so the cost text and accept button reflect the initial
            // selection.
            on_ListingToggled();
        }

        // ================================================================================================================

        private int get_TotalCosts(int horses)
        {
            // Hoofsmith visits are priced by their own schedule manager; every other care type
            // goes to the doctor schedule with the type passed along.
            if (careType == HorseCareType.HoofSmith)
            {
                return ScheduleManager_Hoofsmith.Get_CostForVisit(horses);
            }
            else
            {
                return ScheduleManager_Doctor.Get_CostForVisit(careType, horses);
            }
        }

        // ================================================================================================================

        private IEnumerable<ID> get_DefaultSelection(IEnumerable<HorseData_Stabled> horses, HorseCareType careType)
        {
            List<ID> ids = new List<ID>();

            foreach (HorseData_Stabled horse in horses)
            {
                horse.Get_TimerState(careType, out HorseCarePhase phase, out _);

                // NeedsAttention, Overdue and Neglected count as needing care; the listing uses
                // the same three phases for its attention marker.
                if (phase == HorseCarePhase.NeedsAttention
                || phase == HorseCarePhase.Overdue
                || phase == HorseCarePhase.Neglected)
                {
                    ids.Add(horse.Get_ID());
                }
            }

            return ids;
        }

        private void on_ListingToggled()
        {
            int horses = 0;

            foreach (var listing in listings)
            {
                if (listing.IsSelected)
                {
                    horses++;
                }
            }

            int totalCosts = get_TotalCosts(horses);
            costText.text = FinanceManager.Do_FormatMoney(totalCosts);
            // Accept is enabled only while at least one horse is selected.
            acceptButton.Do_SetInputEnabled(horses > 0);
        }

        private void on_AcceptButton()
        {
            // A HashSet holds each ID once, even if two listings report the same horse.
            HashSet<ID> selection = new HashSet<ID>();
            foreach (var listing in listings)
            {
                if (listing.IsSelected)
                {
                    selection.Add(listing.HorseID);
                }
            }

            onSelected?.Invoke(selection);
            do_Close();
        }

        // ================================================================================================================

        protected override void on_CloseButton()
        {
            // When on_Close returns false nothing else happens; otherwise null tells the caller
            // the selection was cancelled.
            if (!on_Close()) return;
            onSelected?.Invoke(null);
        }
    }
}
