/*
 * Shows a modal for editing one photo's name and description over a preview of its texture, and
 * reports the outcome through callbacks. ShowPopup fills both fields, rebinds the delete and save
 * buttons, builds the preview sprite and then activates the popup. Either button invokes its
 * callback and hides the popup again. Save reports EditDirty when either field's text differs from
 * the values that were passed in.
 */
using System;
using MiriNor;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    [DisallowMultipleComponent]
    public class CameraRollEditPopupView : MonoBehaviour
    {
        [Header("References")]
        [SerializeField, Required] private GameObject popup;
        [SerializeField, Required] private Image previewImage;
        [SerializeField, Required] private TMP_InputField nameInputField;
        [SerializeField, Required] private TMP_InputField descriptionInputField;
        [SerializeField, Required] private MH_ButtonColored deleteButton;
        [SerializeField, Required] private MH_ButtonColored saveButton;

        private Action<ScreenshotEditData> onSaveAction;
        private Action onDeleteAction;

        public void ShowPopup(Texture2D texture, string photoName, string photoDescription, Action<ScreenshotEditData> onSave, Action onDelete)
        {
            onSaveAction = onSave;
            onDeleteAction = onDelete;
            nameInputField.text = photoName;
            descriptionInputField.text = photoDescription;

            // Listeners are cleared before adding, so a popup shown several times fires only the
            // latest handlers instead of one per earlier call.
            deleteButton.onInteracted.RemoveAllListeners();
            deleteButton.onInteracted.AddListener(() =>
            {
                onDeleteAction?.Invoke();
                popup.gameObject.SetActive(false);
            });

            saveButton.onInteracted.RemoveAllListeners();
            saveButton.onInteracted.AddListener(() =>
            {
                // EditDirty compares against the strings given to ShowPopup: opened with "A" and
                // saved as "A" gives false, saved as "B" gives true.
                ScreenshotEditData result = new()
                {
                    Texture = texture,
                    Name = nameInputField.text,
                    Description = descriptionInputField.text,
                    EditDirty = nameInputField.text != photoName || descriptionInputField.text != photoDescription
                };
                onSaveAction?.Invoke(result);
                popup.gameObject.SetActive(false);
            });
            // The sprite spans the whole texture, with its pivot at the bottom-left corner.
            previewImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            popup.gameObject.SetActive(true);
        }

        private void Awake()
        {
            // The popup starts hidden until ShowPopup is called.
            popup.gameObject.SetActive(false);
        }
    }
}
