/*
 * Customers screen showing whether new pension and rider customers are accepted, their counts, and
 * one listing per customer. Every show rereads CustomerManager, UnlockManager and HorseManager and
 * rebuilds the listings through Recycler, reusing the customerListings list. The toggles write
 * straight back to CustomerManager. Removing a customer asks for confirmation before the removal
 * and a full refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiriNor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class Computer_Customers : Computer_Screen
    {
        [Header("Customers")]
        [SerializeField] private SimpleLayout mainLayout = null;
        [SerializeField] private ToggleButton allowNewPensionCustomersToggle = null;
        [SerializeField] private GameObject alllowNewPensionCustomersBlocker = null;
        [SerializeField] private ToggleButton allowNewRiderCustomersToggle = null;
        [SerializeField] private GameObject allowNewRiderCustomersBlocker = null;
        [SerializeField] private TextMeshProUGUI pensionCustomersText = null;
        [SerializeField] private TextMeshProUGUI pensionHorsesText = null;
        [SerializeField] private TextMeshProUGUI riderCustomersText = null;
        [SerializeField] private GameObject noCustomersObject = null;
        [SerializeField] private Computer_Customers_CustomerListing customerListingPrefab = null;
        [SerializeField] private SimpleLayout customerListingLayout = null;

        private List<Computer_Customers_CustomerListing> customerListings = new List<Computer_Customers_CustomerListing>();

        protected override void Awake()
        {
            base.Awake();
            // Toggle subscriptions are made once; their state is set from the managers on each
            // refresh.
            allowNewPensionCustomersToggle.Do_Subscribe(on_AllowNewPensionCustomersToggled);
            allowNewRiderCustomersToggle.Do_Subscribe(on_AllowNewRiderCustomersToggled);
        }

        private void do_SetCustomers()
        {
            allowNewPensionCustomersToggle.Do_SetSelected(Singleton<CustomerManager>.Instance.Get_IsAcceptingCustomers(CustomerType.Pension));
            // Each blocker is active while the unlock for its customer type is missing.
            alllowNewPensionCustomersBlocker.SetActive(!Singleton<UnlockManager>.Instance.Get_HasUnlock(UnlockType.Customers_Pension));

            allowNewRiderCustomersToggle.Do_SetSelected(Singleton<CustomerManager>.Instance.Get_IsAcceptingCustomers(CustomerType.Rider));
            allowNewRiderCustomersBlocker.SetActive(!Singleton<UnlockManager>.Instance.Get_HasUnlock(UnlockType.Customers_Riders));

            pensionCustomersText.text = Singleton<CustomerManager>.Instance.Get_CustomerCount(CustomerType.Pension).ToString();
            pensionHorsesText.text = Singleton<HorseManager>.Instance.Get_HorseCount(HorseType.Pension).ToString();
            riderCustomersText.text = Singleton<CustomerManager>.Instance.Get_CustomerCount(CustomerType.Rider).ToString();

            IEnumerable<CustomerData> customers = Singleton<CustomerManager>.Instance.Get_Customers();
            // A null or empty customer collection shows the placeholder and matches the listings
            // to a count of zero before laying out.
            if (customers == null || customers.Count() == 0)
            {
                noCustomersObject.SetActive(true);
                Recycler.MatchCount(0, ref customerListings, customerListingPrefab, customerListingLayout.RectTransform);
                customerListingLayout.BuildLayout();
                mainLayout.BuildLayout();
                return;
            }
            // The listing count is matched to the customers first, so listing i shows customer i.
            // Each listing gets on_RemoveCustomer as its remove callback.
            Recycler.MatchCount(customers.Count(), ref customerListings, customerListingPrefab, customerListingLayout.RectTransform);
            for (int i = 0; i < customers.Count(); i++)
            {
                customerListings[i].Do_SetListing(customers.ElementAt(i), on_RemoveCustomer);
            }

            noCustomersObject.SetActive(false);

            // The inner listing layout is built before the main layout.
            customerListingLayout.BuildLayout();
            mainLayout.BuildLayout();
        }

        /// <summary>
        /// Toggle states go straight to CustomerManager with no confirmation.
        /// </summary>
        private void on_AllowNewPensionCustomersToggled(bool isOn)
        {
            Singleton<CustomerManager>.Instance.Do_SetIsAcceptingCustomers(CustomerType.Pension, isOn);
        }

        private void on_AllowNewRiderCustomersToggled(bool isOn)
        {
            Singleton<CustomerManager>.Instance.Do_SetIsAcceptingCustomers(CustomerType.Rider, isOn);
        }

        /// <summary>
        /// The popup names the customer. Only on confirmation is the customer removed and the
        /// screen refreshed; no cancel action is passed.
        /// </summary>
        private void on_RemoveCustomer(CustomerData customer)
        {
            Window_Popup.Show(new LocString("Localization_Computer", "[COMP_CUSTOMER_REMOVE]", customer.CharacterName), () =>
            {
                Singleton<CustomerManager>.Instance.Do_RemoveCustomer(customer);
                do_SetCustomers();
            }, null);
        }

        /// <summary>
        /// Refreshes on each show so counts and listings match the current manager state.
        /// </summary>
        protected override void on_BeforeShow()
        {
            base.on_BeforeShow();

            do_SetCustomers();
        }
    }
}
