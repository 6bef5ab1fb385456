/*
 * Single customer row. Do_SetListing fills the name, joined date, horse count and portrait, and
 * shows either the pension or the rider objects depending on the customer's type. It stores the
 * customer and callback so the remove button reports that customer.
 */
using System;
using MiriNor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class Computer_Customers_CustomerListing : MonoBehaviour
    {
        [SerializeField] private MH_Button removeCustomerButton = null;
        [SerializeField] private TextMeshProUGUI nameText = null;
        [SerializeField] private TextMeshProUGUI joinedText = null;
        [SerializeField] private TextMeshProUGUI horseCountText = null;
        [SerializeField] private GameObject[] pensionObjects = null;
        [SerializeField] private GameObject[] riderObjects = null;
        [SerializeField] private RawImage portraitImage = null;

        private CustomerData customer;
        private Action<CustomerData> onRemoveCustomer;

        private void Awake()
        {
            // Bound once. The handler reads the fields set by the latest Do_SetListing, so a
            // reused listing reports its current customer.
            removeCustomerButton.onInteracted.AddListener(on_RemoveCustomerButton);
        }

        public void Do_SetListing(CustomerData customer, Action<CustomerData> onRemoveCustomer)
        {
            this.customer = customer;
            this.onRemoveCustomer = onRemoveCustomer;

            nameText.text = customer.CharacterName;
            joinedText.text = customer.JoinedDate.Get_String();
            horseCountText.text = customer.HorseCount.ToString();
            portraitImage.texture = Singleton<CharacterManager>.Instance.Get_CharacterPortrait(customer.Get_PrefabKey());
            foreach (var pensionObject in pensionObjects)
                pensionObject.gameObject.SetActive(customer.CustomerType == CustomerType.Pension);

            foreach (var riderObject in riderObjects)
                riderObject.gameObject.SetActive(customer.CustomerType == CustomerType.Rider);

            // The remove button's enabled state follows the Customers_Pension unlock for every
            // customer type.
            removeCustomerButton.Do_SetInputEnabled(Singleton<UnlockManager>.Instance.Get_HasUnlock(UnlockType.Customers_Pension));
        }

        private void on_RemoveCustomerButton()
        {
            // Before any Do_SetListing call the callback is null, and nothing happens.
            onRemoveCustomer?.Invoke(customer);
        }
    }
}
