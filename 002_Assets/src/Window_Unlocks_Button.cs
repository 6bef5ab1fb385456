/*
 * One unlock entry inside a tier. Do_SetUnlock fills in names, required markers and cost from the
 * unlock, and Do_CheckState later derives the displayed state. Presses are forwarded with the
 * unlock to the callback passed in by the tier, which decides whether to buy.
 */
using System;
using MiriNor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class Window_Unlocks_Button : MonoBehaviour
    {
        [SerializeField] private MH_Interactable button = null;
        [SerializeField] private GameObject unavailableObject = null;
        [SerializeField] private GameObject availableObject = null;
        [SerializeField] private GameObject unlockedObject = null;
        [SerializeField] private LocalizationText[] nameText = null;
        [SerializeField] private GameObject[] isRequiredObjects = null;
        [SerializeField] private TextMeshProUGUI costText = null;
        [SerializeField] private Image[] groupIconImages = null;
        [SerializeField] private GroupIcon[] groupIcons = null;

        [System.Serializable]
        private class GroupIcon
        {
            public string key;
            public Sprite icon;
        }

        private Unlock unlock;
        private Action<Unlock> onPressed;
        /// <summary>
        /// Only Do_CheckState sets this, so it reflects ownership as of the last refresh.
        /// IsRequired needs Do_SetUnlock to have run first.
        /// </summary>
        public bool IsUnlocked { get; private set; }
        public bool IsRequired { get { return unlock.isRequired; } }

        private void Awake()
        {
            button.onInteracted.AddListener(on_ButtonPressed);
        }

        public void Do_SetUnlock(Unlock unlock, Action<Unlock> onPressed)
        {
            this.unlock = unlock;
            this.onPressed = onPressed;

            foreach (LocalizationText text in nameText)
                text.Do_SetText(unlock.unlockName);

            foreach (GameObject obj in isRequiredObjects)
                obj.SetActive(unlock.isRequired);

            costText.text = unlock.tokenCost.ToString();

            do_SetGroupIcon(unlock.unlockGroup.key);
        }

        public void Do_CheckState()
        {
            // The level test and ownership leave exactly one state object active: unavailable,
            // available or unlocked. Input depends only on the level, so an owned unlock stays
            // clickable and the press handler has to ignore it.
            bool requirementsMet = unlock.minimumLevel <= LevelManager.Instance.Get_Level();

            IsUnlocked = UnlockManager.Instance.Get_HasUnlock(unlock.unlockType);

            unavailableObject.SetActive(!requirementsMet && !IsUnlocked);
            availableObject.SetActive(requirementsMet && !IsUnlocked);
            unlockedObject.SetActive(IsUnlocked);
            button.Do_SetInputEnabled(requirementsMet);
        }

        private void do_SetGroupIcon(string key)
        {
        }

        private void on_ButtonPressed()
        {
            onPressed?.Invoke(unlock);
        }
    }
}
