/*
 * Popup for editing an image attachment. Do_SetPopup shows it with a texture, a name, and save and
 * delete callbacks. The buttons wired in Start pass the edited name or a delete request back to
 * those callbacks and then hide the popup. The thumbnail is sized to cover its parent area while
 * keeping the texture's aspect ratio.
 */
using Telrevia.DataCraft.Lib.Models;
using MiriNor;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class PortfolioPopup_EditScreenshot : MonoBehaviour
    {
        // Inspector fields
        [SerializeField] private RawImage Thumbnail = null;
        [SerializeField] private TMP_InputField TitleField = null;

        // Buttons
        [SerializeField] private MH_Button closeButton = null;
        [SerializeField] private MH_Button saveButton = null;
        [SerializeField] private MH_Button removeButton = null;

        // Variables
        DataCraftFile file = null;
        private Action<string> OnSaveFile;
        private Action OnDeleteFile;

        void Start()
        {
            saveButton.onInteracted.AddListener(do_Save);
            removeButton.onInteracted.AddListener(do_Delete);
            closeButton.onInteracted.AddListener(Hide);
        }

        public void Do_SetThumbnail(Texture2D thumbnail)
        {
            // The texture is assigned before the checks, so a null thumbnail clears the image and
            // then logs the warning.
            Thumbnail.texture = thumbnail;

            RectTransform rawImageRectTransform = Thumbnail.GetComponent<RectTransform>();
            RectTransform clampedRectTransform = Thumbnail.transform.parent as RectTransform;

            // Ensure the thumbnail and RectTransforms are valid
            if (thumbnail == null || rawImageRectTransform == null || clampedRectTransform == null)
            {
                Debug.LogWarning("Thumbnail texture, RawImage RectTransform, or Mask RectTransform is missing.");
                return;
            }

            // Get dimensions of the texture and the clamped area
            float originalWidth = thumbnail.width;
            float originalHeight = thumbnail.height;
            float aspectRatio = originalWidth / originalHeight;

            Vector2 clampDimensions = clampedRectTransform.sizeDelta; // Clamp area dimensions
            // Whichever side is relatively longer overflows the parent, so the image covers the
            // area. For example, a 200x100 texture (ratio 2) in a 100x100 area becomes 200x100,
            // and a 100x200 texture (ratio 0.5) becomes 100x200.
            float clampAspectRatio = clampDimensions.x / clampDimensions.y;

            // Determine how the image should fit within the clamped area
            if (aspectRatio > clampAspectRatio)
            {
                // Width-bound scaling
                rawImageRectTransform.sizeDelta = new Vector2(clampDimensions.y * aspectRatio, clampDimensions.y);
            }
            else
            {
                // Height-bound scaling
                rawImageRectTransform.sizeDelta = new Vector2(clampDimensions.x, clampDimensions.x / aspectRatio);
            }
        }

        public void Do_SetPopup(Texture2D thumbnail, string filename, Action<string> onSave, Action onDelete)
        {
            gameObject.SetActive(true);

            Do_SetThumbnail(thumbnail);

            // An empty or null name shows a fixed placeholder, which do_Save passes on unchanged
            // if the user does not edit it.
            TitleField.text = string.IsNullOrEmpty(filename) ? "naam van de afbeelding" : filename;

            // Each call replaces the previous callbacks, so only the latest caller is notified.
            OnSaveFile = onSave;
            OnDeleteFile = onDelete;
        }

        private void do_Save()
        {
            OnSaveFile?.Invoke(TitleField.text);

            Hide();
        }

        private void do_Delete()
        {
            OnDeleteFile?.Invoke();

            Hide();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
