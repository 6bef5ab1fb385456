/*
 * Fills in the single save-slot entry from the player's save file and passes its load and delete
 * button presses to callbacks supplied by the owning window. Do_SetListing must run before the
 * buttons do anything: until then both callbacks are null and presses are ignored.
 */
using MiriNor;
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class SaveFileListing : MonoBehaviour
    {
        [SerializeField] private MH_Button loadButton;
        [SerializeField] private MH_Button deleteButton;

        [SerializeField] private LocalizationText saveText;
        [SerializeField] private GameObject isEmptyObject;
        [SerializeField] private GameObject notEmptyObject;
        [SerializeField] private GameObject levelLabel;
        [SerializeField] private TextMeshProUGUI levelText;

        System.Action onLoad;
        System.Action onDelete;
        void Awake()
        {
            loadButton.onInteracted.AddListener(on_LoadButton);
            deleteButton.onInteracted.AddListener(on_DeleteButton);
        }

        public void Do_SetListing(System.Action onLoad, System.Action onDelete)
        {
            this.onLoad = onLoad;
            this.onDelete = onDelete;
            SaveFile file = SessionManager.Get_PlayerSaveFile();
            var data = new SaveFileInfo(0, 0, 2);
            // The save data is read again on every call, so calling this again after a delete
            // refreshes the slot.
            data.Do_ReadData(file);

            // A save counts as empty when Get_HasPlayed returns false. In that case only the
            // new-save label shows and the delete button is hidden.
            bool isEmpty = !data.Get_HasPlayed();

            deleteButton.gameObject.SetActive(!isEmpty);
            isEmptyObject.SetActive(isEmpty);
            notEmptyObject.SetActive(!isEmpty);

            if (!isEmpty)
            {
                levelLabel.SetActive(true);
                levelText.text = data.Level.ToString();
                // The slot text shows the save's in-game date, and the label next to it shows its
                // level.
                saveText.Do_SetText(data.GameDate.Get_Text());
            }
            else
            {
                levelLabel.SetActive(false);
                saveText.Do_SetText(new LocString("Localization_Menu", "[MENU_SAVE_NEW]"));
            }
        }

        private void on_LoadButton()
        {
            onLoad?.Invoke();
        }

        private void on_DeleteButton()
        {
            onDelete?.Invoke();
        }
    }
}
