/*
 * One row of the notification history. Do_SetListing shows either the info or the warning icon
 * according to the type, sets the date and message text, and then resizes the row height to fit
 * the message.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class NotificationHistoryListing : MonoBehaviour
    {
        [SerializeField]
        RectTransform thisRectT;
        [SerializeField]
        GameObject infoObject;
        [SerializeField]
        GameObject warningObject;
        [SerializeField]
        LocalizationText dateText;
        [SerializeField]
        LocalizationText notificationText;
        [SerializeField]
        TMPro.TextMeshProUGUI notificationTMP;
        [SerializeField]
        RectTransform textRectT;

        public void Do_SetListing(Notification notification)
        {
            infoObject.SetActive(notification.Type == NotificationType.Info);
            warningObject.SetActive(notification.Type == NotificationType.Warning);
            dateText.Do_SetText(notification.Date.Get_Text());
            notificationText.Do_SetText(notification.Text);

            // The row height is the text's top inset (−offsetMax.y), plus the TMP preferred
            // height, plus 10 of padding. For example, offsetMax.y = −20 and preferredHeight = 40
            // give 70. Width is kept.
            thisRectT.sizeDelta = new Vector2(thisRectT.sizeDelta.x, -textRectT.offsetMax.y + notificationTMP.preferredHeight + 10f);
        }
    }
}
