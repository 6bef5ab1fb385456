/*
 * Runs a three-screen delivery shop on the in-game computer: buy listings report presses to
 * on_AddToCart, which spawns a cart row and adds it to cart_Listings. That list is the shared
 * state. do_UpdateCart and get_TotalCosts read it to refresh the badge, totals, VAT and buy
 * button, and do_Buy turns it into hay and straw deliveries. do_Buy checks speed-delivery
 * availability, then money, then storage room, before it charges, schedules the visit and empties
 * the cart. Each show turns speed delivery off, turns both filters on and returns to the buy
 * screen.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MiriNor;

namespace SELTAVEL
{
    public class Computer_Deliveries : Computer_Screen
    {
        /// <summary>
        /// This cost is charged once per order when speed delivery is on. on_AddToCart also uses
        /// this value, 30, as the most rows the cart can hold.
        /// </summary>
        private const int speedDeliveryCost = 30;

        /// <summary>
        /// Cart rows in the order they were added. Each is an instantiated prefab, and this screen
        /// destroys it when it is removed or bought.
        /// </summary>
        private List<Computer_Deliveries_CartListing> cart_Listings = new List<Computer_Deliveries_CartListing>();

        [Header("Deliveries buy screen")]
        [SerializeField] GameObject buy_screen;
        [SerializeField] Computer_Deliveries_BuyListing[] buy_listings;
        [SerializeField] SimpleLayout buy_listingLayout;
        [SerializeField] TextMeshProUGUI buy_cartSizeText;
        [SerializeField] GameObject buy_cartSizeCircle;
        [SerializeField] MH_Button buy_continueButton;
        [SerializeField] ToggleButton buy_HayToggle;
        [SerializeField] ToggleButton buy_StrawToggle;

        [Header("Deliveries cart screen")]
        [SerializeField] GameObject cart_screen;
        [SerializeField] ToggleButton cart_speedDeliveryToggle;
        [SerializeField] Computer_Deliveries_CartListing cart_ListingPrefab;
        [SerializeField] GameObject cart_SpeedDeliveryListing;
        [SerializeField] TextMeshProUGUI cart_SpeedDeliveryCostText;
        [SerializeField] SimpleLayout cart_ListingLayout;
        [SerializeField] TextMeshProUGUI cart_DiscountText;
        [SerializeField] GameObject cart_DiscountObject;
        [SerializeField] TextMeshProUGUI cart_totalCostText;
        [SerializeField] MH_Button cart_buyButton;
        [SerializeField] MH_Button cart_backButton;
        [SerializeField] Transform cart_buttonsParent;
        [SerializeField] TextMeshProUGUI cart_vatAmountText;

        [Header("Deliveries done screen")]
        [SerializeField] GameObject done_Screen;
        [SerializeField] MH_Button done_BackButton;

        protected override void Awake()
        {
            base.Awake();

            // Each listing computes its price here, using the event multiplier and discount buff
            // in effect at this point.
            foreach (var item in buy_listings)
                item.Do_SetListing(on_AddToCart);

            buy_continueButton.onInteracted.AddListener(() => do_SetScreenActive(cart_screen));
            cart_buyButton.onInteracted.AddListener(do_Buy);
            cart_backButton.onInteracted.AddListener(() => do_SetScreenActive(buy_screen));
            done_BackButton.onInteracted.AddListener(() => do_SetScreenActive(buy_screen));
            cart_speedDeliveryToggle.Do_Subscribe(on_SpeedDeliveryToggled);
            // Both filters share one handler because do_SetFilters reads both toggles itself.
            buy_HayToggle.Do_Subscribe(on_FilterToggled);
            buy_StrawToggle.Do_Subscribe(on_FilterToggled);
        }

        protected override void on_BeforeShow()
        {
            base.on_BeforeShow();

            buy_listingLayout.BuildLayout();
            // The toggle is cleared and the handler is then called directly. This hides the speed
            // listing and recomputes the totals without the delivery cost.
            cart_speedDeliveryToggle.Do_SetSelected(false);
            on_SpeedDeliveryToggled(false);
            do_UpdateCart();

            do_SetScreenActive(buy_screen);

            cart_SpeedDeliveryCostText.text = FinanceManager.Do_FormatMoney(speedDeliveryCost, true);

            // Set toggles to default state
            buy_HayToggle.Do_SetSelected(true);
            buy_StrawToggle.Do_SetSelected(true);
            do_SetFilters();
        }

        /// <summary>
        /// Sums cart prices by type and adds the speed cost if its toggle is on. The return leaves
        /// out totalDiscount because row prices are already discounted. Example: hay rows of 20 and
        /// 30 with speed on give hayCosts 50, deliveryCosts 30 and a return of 80. Rows of any
        /// other type add only to totalDiscount.
        /// </summary>
        private int get_TotalCosts(out int hayCosts, out int strawCosts, out int deliveryCosts, out int totalDiscount)
        {
            hayCosts = 0;
            strawCosts = 0;
            deliveryCosts = 0;
            totalDiscount = 0;

            foreach (Computer_Deliveries_CartListing l in cart_Listings)
            {
                if (l.type == StorageType.Hay)
                    hayCosts += l.price;
                else if (l.type == StorageType.Straw)
                    strawCosts += l.price;

                totalDiscount += l.discount;
            }

            if (cart_speedDeliveryToggle.Get_IsSelected())
                deliveryCosts = speedDeliveryCost;

            return hayCosts + strawCosts + deliveryCosts;
        }

        /// <summary>
        /// Storages that already hold something take only their own type, so their free room is
        /// subtracted first. Empty storages form a pool that hay draws from before straw, in
        /// enumeration order.
        /// </summary>
        private bool get_CanStore(int extraHay, int extraStraw)
        {
            IEnumerable<Instance_Storage> storages = BuildingManager.Instance.Get_Buildings<Instance_Storage>();
            List<Instance_Storage> emptyStorages = new();

            // Takes whole empty storages until count reaches zero or below, and a count already at
            // or below zero succeeds at once. Room left in the last storage taken is not carried
            // over. Example: 300 hay with empty storages of 250 and 250 uses both (300, 50, -200),
            // so any straw still needed then fails.
            bool do_CheckEmptyStorages(int count)
            {
                while (count > 0)
                {
                    if (emptyStorages.Count == 0)
                        return false;

                    Instance_Storage firstStorage = emptyStorages.First();
                    emptyStorages.RemoveAt(0);
                    count -= firstStorage.CapacityLeft;
                }

                return true;
            }

            foreach (var item in storages)
            {
                if (item.StoredAmount == 0)
                    emptyStorages.Add(item);
                else if (item.StoredType == StorageType.Hay)
                    extraHay -= item.CapacityLeft;
                else if (item.StoredType == StorageType.Straw)
                    extraStraw -= item.CapacityLeft;
            }

            if (!do_CheckEmptyStorages(extraHay))
                return false;

            if (!do_CheckEmptyStorages(extraStraw))
                return false;

            return true;
        }

        private void do_SetFilters()
        {
            foreach (var item in buy_listings)
            {
                if (item.Type == StorageType.Straw)
                    item.gameObject.SetActive(buy_StrawToggle.Get_IsSelected());
                else if (item.Type == StorageType.Hay)
                    item.gameObject.SetActive(buy_HayToggle.Get_IsSelected());
            }

            buy_listingLayout.BuildLayout();
        }

        private void do_Buy()
        {
            // The cost parts are read now and captured by do_PlaceOrder, so an order placed later
            // from the no-space popup charges these amounts.
            int totalCosts = get_TotalCosts(out int hayCosts, out int strawCosts, out int deliveryCosts, out _);
            bool speedDelivery = cart_speedDeliveryToggle.Get_IsSelected();

            if (speedDelivery)
            {
                // A speed order is refused first when no visit is possible today.
                if (!ScheduleManager_Delivery.Instance.Get_CanVisitToday())
                {
                    Window_Popup.Show(new LocString("Localization_Computer", "[COMP_DELIVERY_NOSPEED]"));
                    return;
                }
            }

            if (!FinanceManager.Instance.Get_HasEnoughMoney(totalCosts))
            {
                Window_Popup.Show(new LocString("Localization_Computer", "[COMP_DELIVERY_NOMONEY]"));
                return;
            }

            int totalHay = 0;
            int totalStraw = 0;

            foreach (Computer_Deliveries_CartListing l in cart_Listings)
            {
                if (l.type == StorageType.Hay)
                    totalHay += l.amount;
                else if (l.type == StorageType.Straw)
                    totalStraw += l.amount;
            }

            // Charges the order, schedules it and clears the cart. Speed orders arrive on the
            // current day, and other orders are scheduled for the next day. The subtraction is
            // called for each cost even when that cost is zero.
            void do_PlaceOrder()
            {
                FinanceManager.Instance.Do_SubtractMoney(hayCosts, FinancialHistoryType.Exp_Rec_Hay);
                FinanceManager.Instance.Do_SubtractMoney(strawCosts, FinancialHistoryType.Exp_Rec_Straw);
                FinanceManager.Instance.Do_SubtractMoney(deliveryCosts, FinancialHistoryType.Exp_Delivery);

                // Holds at most one hay and one straw delivery with the summed amounts. A type
                // with zero kg is left out.
                HashSet<Delivery> deliveries = new();

                if (totalHay > 0)
                    deliveries.Add(new(StorageType.Hay, totalHay));

                if (totalStraw > 0)
                    deliveries.Add(new(StorageType.Straw, totalStraw));

                if (speedDelivery)
                    ScheduleManager_Delivery.Instance.Do_VisitToday(new ScheduleData_Delivery(true, TimeManager.Instance.CurrentDay, deliveries));
                else
                    ScheduleManager_Delivery.Instance.Do_ScheduleVisit(new ScheduleData_Delivery(false, TimeManager.Instance.CurrentDay + 1, deliveries));

                do_SetScreenActive(done_Screen);

                // Destroy cart listings
                foreach (Computer_Deliveries_CartListing l in cart_Listings)
                {
                    // The row is deactivated first because Unity's Destroy takes effect only at
                    // the end of the frame, so it disappears at once.
                    l.gameObject.SetActive(false);
                    Destroy(l.gameObject);
                }

                // The list is cleared before do_UpdateCart, so the badge, totals, buy button and
                // per-listing counts show an empty cart.
                cart_Listings.Clear();
                do_UpdateCart();
            }

            // Lack of room does not block the order by itself. The popup receives do_PlaceOrder,
            // and the order is placed only if the popup invokes it.
            if (!get_CanStore(totalHay, totalStraw))
            {
                Window_Popup.Show(
                    new LocString("Localization_Computer", "[COMP_DELIVERY_NOSPACE]"),
                    do_PlaceOrder,
                    null,
                    false);
                return;
            }

            do_PlaceOrder();
        }

        /// <summary>
        /// Shows the given screen and hides the other two, so a screen that is not one of the three
        /// hides all of them. On every switch, the speed toggle's input is set from the unlock
        /// state.
        /// </summary>
        private void do_SetScreenActive(GameObject screen)
        {
            buy_screen.SetActive(buy_screen == screen);
            cart_screen.SetActive(cart_screen == screen);
            done_Screen.SetActive(done_Screen == screen);
            cart_speedDeliveryToggle.Do_SetInputEnabled(UnlockManager.Instance.Get_HasUnlock(UnlockType.Service_DeliverySpeed));
        }

        private void do_UpdateCart()
        {
            int totalCost = get_TotalCosts(out _, out _, out _, out int totalDiscount);

            buy_cartSizeText.text = cart_Listings.Count.ToString();
            buy_cartSizeCircle.SetActive(cart_Listings.Count > 0);

            cart_DiscountObject.SetActive(totalDiscount > 0);
            cart_DiscountText.text = FinanceManager.Do_FormatMoney(totalDiscount, true);
            cart_totalCostText.text = FinanceManager.Do_FormatMoney(totalCost, true);
            
            // VAT is derived from the total, which includes any speed delivery cost.
            int vatAmount = VAT.Get_VAT(totalCost, VatType.TwentyOne, true, out _);
            cart_vatAmountText.text = FinanceManager.Do_FormatMoney(vatAmount, true);

            // Buying needs at least one cart row and the delivery service unlock.
            cart_buyButton.Do_SetInputEnabled(cart_Listings.Count > 0 && UnlockManager.Instance.Get_HasUnlock(UnlockType.Service_Delivery));

            // Each buy listing counts the cart rows that match both its type and its amount. Two
            // listings with the same type and amount would show the same count.
            foreach (Computer_Deliveries_BuyListing l in buy_listings)
            {
                int count = 0;

                foreach (Computer_Deliveries_CartListing c in cart_Listings)
                {
                    if (c.type == l.Type && c.amount == l.Amount)
                        count++;
                }

                l.Do_CountInCart(count);
            }
        }

        private void on_SpeedDeliveryToggled(bool isOn)
        {
            cart_SpeedDeliveryListing.SetActive(isOn);
            do_UpdateCart();
        }

        private void on_AddToCart(StorageType type, int amount, int price, int discount)
        {
            // With speedDeliveryCost at 30, presses are ignored once the cart holds 30 rows, and
            // no message is shown.
            if (cart_Listings.Count >= speedDeliveryCost)
                return; // You have reached the item cap!

            Computer_Deliveries_CartListing c = Instantiate(cart_ListingPrefab, cart_ListingLayout.RectTransform);
            cart_Listings.Add(c);
            c.Do_SetListing(type, amount, price, discount, on_RemoveFromCart);
            cart_buttonsParent.SetAsLastSibling();
            cart_ListingLayout.BuildLayout();

            do_UpdateCart();
        }

        private void on_RemoveFromCart(Computer_Deliveries_CartListing listing)
        {
            // The listing must be in cart_Listings. Otherwise IndexOf returns -1 and RemoveAt
            // throws.
            int index = cart_Listings.IndexOf(listing);
            cart_Listings.RemoveAt(index);
            listing.gameObject.SetActive(false);
            Destroy(listing.gameObject);

            do_UpdateCart();
        }

        private void on_FilterToggled(bool isSelected)
        {
            do_SetFilters();
        }

        /// <summary>
        /// Each buy listing calls this when it is priced. It returns 0.8 when the straw and hay
        /// discount buff is active, and 1 otherwise.
        /// </summary>
        public static float Get_DiscountMultiplier()
        {
            if (UnlockManager.Instance.Get_HasBuff(BuffType.Discount_StrawHay))
                return 0.8f;

            return 1;
        }
    }
}
