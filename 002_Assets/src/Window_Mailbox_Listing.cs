/*
 * Fills one mailbox row from a letter and forwards clicks on its button to the callback passed
 * with that letter. Awake subscribes to the button once. Do_SetListing can be called again to
 * reuse the row, and each call replaces the stored callback.
 */
using MiriNor;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class Window_Mailbox_Listing : MonoBehaviour
    {
        [SerializeField] private MH_Button button;
        [SerializeField] Image iconImage;
        [SerializeField] Sprite readIcon;
        [SerializeField] Color readColor;
        [SerializeField] Sprite unreadIcon;
        [SerializeField] Color unreadColor;

        [SerializeField] RectTransform iconImageRectT;
        [SerializeField] TextMeshProUGUI nameText;
        [SerializeField] LocalizationText dateText;
        [SerializeField] GameObject importantObject;

        private Action onPressed;

        private void Awake()
        {
            button.onInteracted.AddListener(on_ButtonPressed);
        }

        public void Do_SetListing(Letter letter, Action onPressed)
        {
            this.onPressed = onPressed;
            // Only the Read status counts as read. Every other status gets the unread icon and
            // colour and shows the important marker.
            bool isRead = letter.Status == LetterStatus.Read;

            nameText.text = letter.SenderName;
            dateText.Do_SetText(letter.DeliveredDate.Get_Text());
            iconImage.sprite = isRead ? readIcon : unreadIcon;
            button.Do_SetDefaultColor(isRead ? readColor : unreadColor);
            importantObject.SetActive(!isRead);
            // The icon gets a fresh random tilt between -15 and 15 degrees each time the row is
            // set, so reused rows do not keep their old angle.
            iconImageRectT.localEulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(-15f, 15f));
        }

        private void on_ButtonPressed()
        {
            this.onPressed?.Invoke();
        }
    }
}
