/*
 * Shows one cart row and keeps its type, amount, price and discount for the owning screen's
 * totals. Do_SetListing fills the row and stores the remove callback. The remove button hands this
 * row back to that callback, which removes and destroys it.
 */
using System;
using UnityEngine;
using TMPro;
using MiriNor;

namespace SELTAVEL
{
    public class Computer_Deliveries_CartListing : MonoBehaviour
    {
        [SerializeField] MH_Button removeButton;

        [SerializeField] GameObject hayObject;
        [SerializeField] GameObject strawObject;
        [SerializeField] TextMeshProUGUI amountText;
        [SerializeField] TextMeshProUGUI priceText;

        private Action<Computer_Deliveries_CartListing> onRemove;

        /// <summary>
        /// These values are set only through Do_SetListing. price is the already discounted amount,
        /// and discount is the difference from the full price.
        /// </summary>
        public StorageType type { get; private set; }
        public int amount { get; private set; }
        public int price { get; private set; }
        public int discount { get; private set; }

        private void Awake()
        {
            removeButton.onInteracted.AddListener(on_RemoveButton);
        }

        public void Do_SetListing(StorageType type, int amount, int price, int discount, Action<Computer_Deliveries_CartListing> onRemove)
        {
            this.type = type;
            this.amount = amount;
            this.price = price;
            this.discount = discount;
            this.onRemove = onRemove;

            hayObject.SetActive(type == StorageType.Hay);
            strawObject.SetActive(type == StorageType.Straw);
            amountText.text = $"x {amount} kg";
            priceText.text = FinanceManager.Do_FormatMoney(price, true);
            
        }

        private void on_RemoveButton()
        {
            // Before Do_SetListing runs, no callback is registered, so a press does nothing.
            onRemove?.Invoke(this);
        }
    }
}
