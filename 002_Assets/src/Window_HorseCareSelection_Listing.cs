/*
 * One row in the care-selection list, showing a horse's name, avatar, care state and time. It
 * wraps a toggle whose state the parent window reads through IsSelected. Each toggle only calls
 * the parent's callback, which recounts all rows.
 */
using MiriNor;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class Window_HorseCareSelection_Listing : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI horseNameText;
        [SerializeField] private RawImage horseAvatarImage;
        [SerializeField] private GameObject needsAttentionObject;
        [SerializeField] private GameObject doesntNeedAttentionObject;
        [SerializeField] private TextMeshProUGUI timeText;
        [SerializeField] private LocalizationText careTypeText;
        [SerializeField] private ToggleButton toggleButton;

        private Action onToggled;

        public bool IsSelected => toggleButton.Get_IsSelected();
        /// <summary>
        /// Set in Do_SetListing; the parent collects these IDs from selected rows on accept.
        /// </summary>
        public ID HorseID { get; private set; }

        private void Awake()
        {
            toggleButton.Do_Subscribe(on_Toggled);
        }

        public void Do_SetListing(HorseData_Stabled horse, HorseCareType careType, bool isSelected, Action onToggled)
        {
            this.onToggled = onToggled;

            HorseID = horse.Get_ID();
            horseNameText.text = horse.Name;
            horseAvatarImage.texture = HorseManager.Instance.Get_Avatar(horse.Variant);

            horse.Get_TimerState(careType, out HorseCarePhase phase, out GameTime caredAt);
            bool attention = phase == HorseCarePhase.NeedsAttention || phase == HorseCarePhase.Overdue || phase == HorseCarePhase.Neglected;
            needsAttentionObject.SetActive(attention);
            doesntNeedAttentionObject.SetActive(!attention);

            // The time is shown only for the Satisfied phase; any other phase shows a dash.
            timeText.text = phase == HorseCarePhase.Satisfied ? caredAt.Get_StringTimeSpanStyle() : "-";

            careTypeText.Do_SetText(new LocString("Localization_Windows", $"[WIN_CARESEL_TITLE_{careType}]"));

            toggleButton.Do_SetSelected(isSelected);
        }

        /// <summary>
        /// The new state is ignored because the parent reads IsSelected from every row when
        /// recounting.
        /// </summary>
        private void on_Toggled(bool isSelected)
        {
            onToggled?.Invoke();
        }
    }
}
