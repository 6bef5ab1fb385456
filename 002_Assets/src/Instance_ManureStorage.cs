/*
 * Stores manure up to a capacity and mirrors the stored amount in text, a fill bar, visible manure
 * layers, flies and a warning icon. Adding, emptying and loading all end in do_UpdateStoredAmount,
 * so every change refreshes the whole display.
 */
using MiriNor;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace SELTAVEL
{
    public class Instance_ManureStorage : Instance_Building
    {
        public int StoredAmount => storedAmount.value;
        public int MaxCapacity => maxCapacity;
        public int CapacityLeft => MaxCapacity - StoredAmount;
        /// <summary>
        /// Stored share of capacity: 25 of 100 gives 0.25.
        /// </summary>
        public Percentage StoredPercentage => new Percentage((float)StoredAmount / MaxCapacity);
        
        protected SavableInt storedAmount = new SavableInt("storedamount");
        
        [Header("Manure Storage")]
        [SerializeField] private int maxCapacity = 100;
        [SerializeField] private GameObject[] manureLayers;
        [SerializeField] private GameObject flyParticles;
        [SerializeField] private Image storedAmountFillImage;
        [SerializeField] private TextMeshProUGUI storedAmountText;

        public override bool Get_HasContextWindow()
        {
            return true;
        }

        public override void Do_ShowContextWindow()
        {
            Singleton<WindowManager>.Instance.Do_AddWindow<Window_ManureStorage>(false).Do_SetWindow(this);
        }
        
        /// <summary>
        /// Refuses only when already full. Otherwise the result is clamped to 0..maxCapacity, so 95
        /// + 10 stores 100 and still returns true, with the extra 5 dropped.
        /// </summary>
        public bool Do_AddToStorage(int amount)
        {
            if (CapacityLeft == 0)
            {
                return false;
            }

            storedAmount.value = Mathf.Clamp(storedAmount.value + amount, 0, maxCapacity);
            do_UpdateStoredAmount();
            return true;
        }

        public bool Do_EmptyStorage()
        {
            storedAmount.value = 0;
            do_UpdateStoredAmount();
            return true;
        }

        protected override void on_ReadFinished()
        {
            base.on_ReadFinished();
            do_UpdateStoredAmount();
        }

        private void do_UpdateStoredAmount()
        {
            storedAmountText.text = $"{StoredAmount} / {maxCapacity}";
            storedAmountFillImage.fillAmount = (float)StoredAmount / maxCapacity;

            int layers;
            if (StoredAmount == 0)
            {
                layers = 0;
            }
            else if (StoredAmount >= MaxCapacity)
            {
                layers = manureLayers.Length;
            }
            else
            {
                // Partial amounts use the step between layers: with capacity 100 and 5 layers,
                // step is 25. A stored amount of 30 goes 30 to 5 to -20, which gives 2 layers;
                // only a full storage shows all 5.
                float step = maxCapacity / (manureLayers.Length - 1f);

                float f = StoredAmount;
                layers = 0;
                while (f > 0)
                {
                    layers++;
                    f -= step;
                }
            }

            for (int i = 0; i < manureLayers.Length; i++)
            {
                manureLayers[i].SetActive(i < layers);
            }
            // Flies show once more than one layer is visible.
            flyParticles.SetActive(layers > 1);

            // The warning rises as space runs out: Red when full, Orange under 5 left, Yellow
            // under 15 left, otherwise none.
            if (CapacityLeft == 0)
            {
                exclemationIcon.Do_SetExclemationState(ExclemationState.Red);
            }
            else if (CapacityLeft < 5)
            {
                exclemationIcon.Do_SetExclemationState(ExclemationState.Orange);
            }
            else if (CapacityLeft < 15)
            {
                exclemationIcon.Do_SetExclemationState(ExclemationState.Yellow);
            }
            else
            {
                exclemationIcon.Do_SetExclemationState(ExclemationState.NONE);
            }
        }
    }
}
