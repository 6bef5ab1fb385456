/*
 * Lists the horses available to buy in the board building's window and runs the purchase flow.
 * Do_SetWindow reads the current horse price multiplier, builds one listing per available horse
 * and routes each listing's press to on_HorsePressed. on_HorsePressed asks for confirmation in a
 * popup, and on_BuyHorse then closes the window and buys the horse.
 */
using System.Collections.Generic;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_Board : Window_Building
    {
        [Header("Board")]
        [SerializeField] private Window_Board_Listing listingPrefab;
        [SerializeField] private SimpleLayout layout;
        [SerializeField] private GameObject noListings;

        /// <summary>
        /// Stored so that the price shown on each listing and the price in the confirmation popup
        /// use the same multiplier.
        /// </summary>
        private float horseCostMultiplier = 1;

        private List<Window_Board_Listing> horseListings = new List<Window_Board_Listing>();

        /// <summary>
        /// This is an overload, not an override. The refresh call in Window_Building.Do_ShowWindow
        /// is typed as Instance_Building, so it reaches the base method and not this one.
        /// </summary>
        public void Do_SetWindow(Instance_Board board)
        {
            base.Do_SetWindow(board);

            horseCostMultiplier = EventManager.Instance.Get_ActiveEventMultiplier(EventType.PriceChange_Horses);

            var availableHorses = HorseManager.Instance.Get_AvailableHorseData();
            // Without the Horses_Buy unlock the list is emptied, so no listings are built and the
            // empty-state object is shown.
            if (!UnlockManager.Instance.Get_HasUnlock(UnlockType.Horses_Buy))
            {
                availableHorses = new HorseData_Available[0];
            }

            horseListings.Do_KillObjects();
            foreach (var data in availableHorses)
            {
                var listing = GameObject.Instantiate(listingPrefab, layout.RectTransform);
                horseListings.Add(listing);
                listing.Do_SetHorseListing(data, horseCostMultiplier, on_HorsePressed);
            }
            layout.BuildLayout();
            noListings.SetActive(availableHorses.Get_IsEmptyCollection());
        }

        private void on_HorsePressed(ID id)
        {
            HorseData_Available horse;
            HorseManager.Instance.Get_AvailableHorse(id, out horse);

            // For example, a price of 1000 with a multiplier of 1.25 gives 1250.
            var cost = Mathf.RoundToInt((horse.Price * horseCostMultiplier));

            WindowManager.Instance.Do_AddWindow<Window_Popup>()
                .Do_SetWindow(new LocString("Localization_Windows", "[WIN_BOARD_BUY]", horse.Name, FinanceManager.Do_FormatMoney(cost)),
                on_BuyConfirm);

            // Captures horse and cost, so confirming buys the horse that was pressed.
            void on_BuyConfirm()
            {
                on_BuyHorse(horse, cost);
            }
        }

        private void on_BuyHorse(HorseData_Available horse, int cost)
        {
            if (horse == null)
            {
                return;
            }

            do_Close();
            HorseManager.Instance.Do_BuyHorse(horse, null, null);
        }
    }
}
