/*
 * Building window for a manure storage. After the shared building setup it shows the stored amount
 * over the maximum capacity, for example "30 / 100".
 */
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_ManureStorage : Window_Building
    {
        [Header("Manure Storage")]
        [SerializeField] private TextMeshProUGUI amountText;

        private Instance_ManureStorage storage;

        public void Do_SetWindow(Instance_ManureStorage storage)
        {
            base.Do_SetWindow(storage);
            this.storage = storage;

            amountText.text = $"{storage.StoredAmount} / {storage.MaxCapacity}";
        }
    }
}
