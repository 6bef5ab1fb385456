/*
 * Prices one fixed hay or straw offer and reports presses to whoever set it up. Do_SetListing
 * computes the full and discounted prices and stores the callback. A press passes the type, the
 * amount, the discounted price and the difference as the discount. Do_CountInCart shows how many
 * matching rows are in the cart.
 */
using System;
using TMPro;
using UnityEngine;
using MiriNor;

namespace SELTAVEL
{
    public class Computer_Deliveries_BuyListing : MonoBehaviour
    {
        /// <summary>
        /// These are per-kg base prices. Any type other than Hay uses the straw price.
        /// </summary>
        private const float basePriceHay = 0.142f;
        private const float basePriceStraw = 0.13f;

        [SerializeField] MH_Button button;
        [SerializeField] TextMeshProUGUI priceText;
        [SerializeField] TextMeshProUGUI titleText;
        [SerializeField] TextMeshProUGUI amountText;

        [SerializeField] GameObject isInCartObject;
        [SerializeField] TextMeshProUGUI cartCountText;

        [SerializeField] StorageType type;
        [SerializeField] int amount;
        [SerializeField] float bulkPriceMultiplier;

        public StorageType Type => type;
        public int Amount => amount;

        private float basePrice
        {
            get
            {
                return type switch
                {
                    StorageType.Hay => basePriceHay,
                    _ => basePriceStraw,
                };
            }
        }

        private string typeText
        {
            get
            {
                return type switch
                {
                    StorageType.Hay => "Hooi",
                    _ => "Stro",
                };
            }
        }

        private int fullPrice;
        private int discountedPrice;
        private Action<StorageType, int, int, int> onPressed;

        private void Awake()
        {
            button.onInteracted.AddListener(on_ButtonPressed);
        }

        public void Do_SetListing(Action<StorageType, int, int, int> onPressed)
        {
            float eventMultiplier = EventManager.Instance.Get_ActiveEventMultiplier(type);

            float discountMultiplier = Computer_Deliveries.Get_DiscountMultiplier();

            // Example: hay, 500 kg, bulk multiplier 0.9 and event multiplier 1 give 0.142 × 500 ×
            // 0.9 = 63.9, which rounds to 64. With the 0.8 buff, the discounted price is 51.2,
            // which rounds to 51, so a press reports 51 and a discount of 13.
            fullPrice = Mathf.RoundToInt(basePrice * amount * bulkPriceMultiplier * eventMultiplier);
            discountedPrice = Mathf.RoundToInt(fullPrice * discountMultiplier);

            priceText.text = $"{discountedPrice}";
            titleText.text = typeText ?? string.Empty;
            amountText.text = $"{amount} kg";

            this.onPressed = onPressed;
        }

        public void Do_CountInCart(int count)
        {
            cartCountText.text = count.ToString();
            isInCartObject.SetActive(count > 0);
        }

        private void on_ButtonPressed()
        {
            // A press does nothing until Do_SetListing has stored a callback.
            onPressed?.Invoke(type, amount, discountedPrice, fullPrice - discountedPrice);
        }
    }
}
