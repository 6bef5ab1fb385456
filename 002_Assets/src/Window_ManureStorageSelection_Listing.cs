/*
 * One row in the storage selection window. It shows a storage's fill level, stored amount and
 * schedule status, and holds a toggle that the parent reads through IsSelected. Do_SetListing
 * stores the storage ID, which the parent collects on accept. It also stores the parent's
 * callback, which any toggle change invokes whether the row was switched on or off.
 */
using MiriNor;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class Window_ManureStorageSelection_Listing : MonoBehaviour
    {
        [SerializeField] private Image fillImage;
        [SerializeField] private TextMeshProUGUI[] filledText;
        [SerializeField] private GameObject scheduledTodayObject;
        [SerializeField] private GameObject scheduledTomorrowObject;
        [SerializeField] private GameObject notScheduledObject;
        [SerializeField] private ToggleButton toggleButton;

        private Action onToggled;

        /// <summary>
        /// Reads the toggle's live state rather than a cached value, so the parent always sees the
        /// current choice.
        /// </summary>
        public bool IsSelected => toggleButton.Get_IsSelected();
        public ID StorageID { get; private set; }

        private void Awake()
        {
            toggleButton.Do_Subscribe(on_Toggled);
        }

        public void Do_SetListing(Instance_ManureStorage storage, bool isSelected, Action onToggled)
        {
            this.onToggled = onToggled;
            StorageID = storage.Get_ID();

            Percentage percentage = storage.StoredPercentage;

            fillImage.fillAmount = percentage.PercentageValue;
            string filledString = $"{storage.StoredAmount} / {storage.MaxCapacity}";
            // The same "stored / capacity" string goes into every text in the array.
            foreach (var text in filledText)
            {
                text.text = filledString;
            }

            // Encodes three states. 0 means scheduled today and takes priority. 1 means scheduled
            // but not today, which is shown with the tomorrow object. 2 means not scheduled.
            // Exactly one of the three objects below is active.
            int scheduledState = Singleton<ScheduleManager_Manure>.Instance.Get_IsStorageScheduledToday(storage) ? 0 : Singleton<ScheduleManager_Manure>.Instance.Get_IsStorageScheduled(storage) ? 1 : 2;
            scheduledTodayObject.SetActive(scheduledState == 0);
            scheduledTomorrowObject.SetActive(scheduledState == 1);
            notScheduledObject.SetActive(scheduledState == 2);

            toggleButton.Do_SetSelected(isSelected);
        }

        private void on_Toggled(bool isSelected)
        {
            onToggled?.Invoke();
        }
    }
}
