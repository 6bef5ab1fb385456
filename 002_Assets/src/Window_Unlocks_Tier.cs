/*
 * One column of the unlocks window. Do_SetTier labels the minimum level and creates a button for
 * each required unlock, then for each optional one. Do_CheckState toggles the level header and
 * refreshes every button. The owning window uses MinimumLevel, the laid-out height and
 * Get_HasUnlockedAllRequired to page, align and decide level-ups.
 */
using System;
using System.Collections.Generic;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_Unlocks_Tier : MonoBehaviour
    {
        [SerializeField] private SimpleLayout mainLayout = null;
        [SerializeField] private RectTransform emptySpaceRect = null;
        [SerializeField] private RectTransform mandatorySeperator = null;
        [SerializeField] private RectTransform requiredSeperator = null;
        [SerializeField] private GameObject unavailableHeader = null;
        [SerializeField] private GameObject availableHeader = null;
        [SerializeField] private LocalizationText[] requiredLevelText = null;
        [SerializeField] private Window_Unlocks_Button buttonPrefab = null;

        private UnlockTier unlockTier;
        private List<Window_Unlocks_Button> unlockButtons = new List<Window_Unlocks_Button>();

        public int MinimumLevel { get { return unlockTier.minimumLevel; } }

        /// <summary>
        /// Reads the buttons' IsUnlocked flags, so the result is only as current as the last
        /// Do_CheckState. A tier without required unlocks counts as complete.
        /// </summary>
        public bool Get_HasUnlockedAllRequired()
        {
            foreach (Window_Unlocks_Button button in unlockButtons)
            {
                if (button.IsRequired && !button.IsUnlocked)
                    return false;
            }

            return true;
        }

        public float Get_LayoutHeight()
        {
            return mainLayout.RectTransform.sizeDelta.y;
        }

        public void Do_SetTier(UnlockTier unlockTier, Action<Unlock> onUnlockSelected)
        {
            this.unlockTier = unlockTier;

            LocString minLevelText = new LocString("Localization", "[LEVEL_X]", unlockTier.minimumLevel.ToString());

            foreach (LocalizationText text in requiredLevelText)
                text.Do_SetText(minLevelText);

            foreach (Unlock unlock in unlockTier.requiredUnlocks)
                do_CreateButton(unlock, onUnlockSelected);

            // Children end up ordered as required buttons, then the required separator moved to
            // the end, then optional buttons, and finally the empty spacer.
            mandatorySeperator.gameObject.SetActive(unlockTier.requiredUnlocks.Count > 0);

            requiredSeperator.SetAsLastSibling();
            requiredSeperator.gameObject.SetActive(unlockTier.optionalUnlocks.Count > 0);
            foreach (Unlock unlock in unlockTier.optionalUnlocks)
                do_CreateButton(unlock, onUnlockSelected);

            // The spacer is zeroed before building so the measured height covers the content
            // alone, which Do_MatchHeight relies on.
            emptySpaceRect.sizeDelta = new Vector2(emptySpaceRect.sizeDelta.x, 0);
            emptySpaceRect.SetAsLastSibling();
            mainLayout.BuildLayout();
        }

        public void Do_CheckState()
        {
            int level = LevelManager.Instance.Get_Level();
            bool meetsLevel = unlockTier.minimumLevel <= level;

            unavailableHeader.SetActive(!meetsLevel);
            availableHeader.SetActive(meetsLevel);

            foreach (Window_Unlocks_Button button in unlockButtons)
                button.Do_CheckState();
        }

        public void Do_MatchHeight(float height)
        {
            // Grows the spacer by the gap to the target height: with the tallest column at 600 and
            // this one at 450, the spacer becomes 150.
            emptySpaceRect.sizeDelta = new Vector2(emptySpaceRect.sizeDelta.x, height - mainLayout.RectTransform.sizeDelta.y);
            mainLayout.BuildLayout();
        }

        private void do_CreateButton(Unlock unlock, Action<Unlock> onPressed)
        {
            Window_Unlocks_Button buttonInst = Instantiate(buttonPrefab, mainLayout.RectTransform);
            buttonInst.Do_SetUnlock(unlock, onPressed);
            unlockButtons.Add(buttonInst);
        }
    }
}
