/*
 * Shows a storage building's stored type and fill level and lets the player switch it between hay
 * and straw. Do_SetWindow refreshes the hay and straw resource tokens and, for an empty storage,
 * offers the choice of type in a popup straight away. The toggle buttons go through on_ToggleType,
 * which asks for confirmation only when something is stored. Both paths change the type on the
 * storage and redraw through do_SetWindow, and Do_Destroy hands the two tokens back.
 */
using SELTAVEL;
using MiriNor;
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_Storage : Window_Building
    {
        [Header("Storage")]
        [SerializeField] private GameObject hayTitle = null;
        [SerializeField] private GameObject strawTitle = null;
        [SerializeField] private TextMeshProUGUI amountText = null;
        [SerializeField] private MH_Button switchToHayButton = null;
        [SerializeField] private MH_Button switchToStrawButton = null;
        
        private Instance_Storage storage;
        private ActionToken showHayToken;
        private ActionToken showStrawToken;

        protected override void Awake()
        {
            base.Awake();
            switchToHayButton.onInteracted.AddListener(on_ToggleType);
            switchToStrawButton.onInteracted.AddListener(on_ToggleType);
        }

        public void Do_SetWindow(Instance_Storage storage)
        {
            // This sets the storage field and visuals before the base setup. The popup callbacks
            // below redraw through this private method rather than the public one, so they do not
            // reopen the popup.
            do_SetWindow(storage);
            base.Do_SetWindow(storage);

            // The tokens are passed by reference so the helper can store a fresh one; Do_Destroy
            // returns them.
            ResourceUI.Instance.showHayTokens.Do_RefreshToken(ref showHayToken);
            ResourceUI.Instance.showStrawTokens.Do_RefreshToken(ref showStrawToken);

            if (storage.StoredAmount == 0)
            {
                Window_Popup.Show
                (
                    new LocString("Localization_Windows", "[WIN_STORAGE_SWITCH_ASK]"),
                    new LocString("Localization", "[HAY]"),
                    () =>
                    {
                        storage.Do_ChangeStorageType(StorageType.Hay);
                        do_SetWindow(storage);
                        Do_DoubleClickProtection();
                    },
                    new LocString("Localization", "[STRAW]"),
                    () =>
                    {
                        storage.Do_ChangeStorageType(StorageType.Straw);
                        do_SetWindow(storage);
                        Do_DoubleClickProtection();
                    },
                    false
                );
            }
        }

        public override void Do_Destroy()
        {
            ActionToken.Do_Return(ref showHayToken);
            ActionToken.Do_Return(ref showStrawToken);
            base.Do_Destroy();
        }

        private void do_SetWindow(Instance_Storage storage)
        {
            this.storage = storage;
            // Each switch button is shown only while the other type is stored, so only the switch
            // to the opposite type is offered. A type that is neither hay nor straw hides both
            // titles and both buttons.
            bool isHay = storage.StoredType == StorageType.Hay;
            bool isStraw = storage.StoredType == StorageType.Straw;
            hayTitle.SetActive(isHay);
            strawTitle.SetActive(isStraw);
            switchToHayButton.gameObject.SetActive(isStraw);
            switchToStrawButton.gameObject.SetActive(isHay);
            do_SetAmountText();
        }

        private void do_SetAmountText()
        {
            amountText.text = $"{storage.StoredAmount} / {storage.Get_MaxCapacity()}";
        }

        private void on_ToggleType()
        {
            void do_Go()
            {
                storage.Do_ChangeStorageType(storage.StoredType == StorageType.Hay ? StorageType.Straw : StorageType.Hay);
                // This redraws through the public Do_SetWindow, so if the storage is still empty
                // the hay/straw choice popup appears again.
                Do_SetWindow(storage);
            }

            if (storage.StoredAmount == 0)
                do_Go();
            else
                Window_Popup.Show(new LocString("Localization_Windows", "[WIN_STORAGE_SWITCH_WARNING]"), do_Go);
        }
    }

}
