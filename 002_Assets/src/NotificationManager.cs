/*
 * Receives every notification, adds it to a history list, and routes it by type. Warnings are
 * queued and shown one at a time in a modal popup that disables input and pauses time until the
 * queue is empty. Info notifications become pooled popups in a layout. Each popup's timer calls
 * do_RemovePopup, which animates the remaining popups into their new places before fading the
 * removed one out. The history button opens a window with an array copy of the history.
 */
using MiriNor;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SELTAVEL
{
    public enum NotificationType
    {
        Info,
        Warning,
    }

    public class NotificationManager : Singleton<NotificationManager>
    {
        [SerializeField]
        NotificationPopup popupPrefab;
        [SerializeField]
        SimpleLayout popupLayout;
        [SerializeField]
        GameObject warningPopup;
        [SerializeField]
        LocalizationText warningText;

        [SerializeField]
        MH_Button historyButton;
        [SerializeField]
        MH_Button closeWarningButton;

        /// <summary>
        /// This flag makes a new warning wait in the queue instead of replacing the one on screen.
        /// </summary>
        bool isShowingWarning;
        Queue<LocString> warningQueue = new Queue<LocString>();

        /// <summary>
        /// Notifications of both types are kept here in arrival order.
        /// </summary>
        List<Notification> notificationHistory = new List<Notification>();
        List<NotificationPopup> notificationPopups = new List<NotificationPopup>();
        ActionToken disableInputToken;
        ActionToken stopTimeToken;

        protected override void Awake()
        {
            base.Awake();
            historyButton.onInteracted.AddListener(on_ShowHistory);
            closeWarningButton.onInteracted.AddListener(on_CloseWarning);

            warningPopup.SetActive(false);
        }

        public void Do_AddNotification(Notification notification)
        {   
            notificationHistory.Add(notification);
            if(notification.Type == NotificationType.Warning)
            {
                warningQueue.Enqueue(notification.Text);
                if (!isShowingWarning)
                {
                    do_NextWarning();
                }
            }
            else
            {
                // The layout is rebuilt before and after Do_SetPopup so that its placement
                // reflects the size that Do_SetPopup assigns.
                NotificationPopup popup = Recycler.Retrieve(popupPrefab, popupLayout.RectTransform);
                notificationPopups.Add(popup);
                popupLayout.BuildLayout();
                popup.Do_SetPopup(notification, 300f, () =>
                {
                    do_RemovePopup(popup);
                });
                popupLayout.BuildLayout();
                popup.Do_FadeIn();
            }
        }

        void do_RemovePopup(NotificationPopup popup)
        {
            // The Contains check means a second removal of the same popup leaves the list
            // unchanged.
            if (notificationPopups.Contains(popup))
            {
                notificationPopups.Remove(popup);
            }
            // Moving the popup under the manager takes it out of the layout before the rebuild.
            popup.transform.SetParent(transform);
            // Positions are saved before the rebuild so that Do_MoveToPosition can slide each
            // popup from its old spot to the new one.
            for(int i = 0; i < notificationPopups.Count; i++)
            {
                notificationPopups[i].Do_SavePosition();
            }
            popupLayout.BuildLayout();
            for (int i = 0; i < notificationPopups.Count; i++)
            {
                notificationPopups[i].Do_MoveToPosition();
            }
            popup.Do_FadeOut();
        }

        void do_NextWarning()
        {
            // An empty queue releases input and time, and hides the popup.
            if(warningQueue.Count == 0)
            {
                ActionToken.Do_Return(ref disableInputToken);
                ActionToken.Do_Return(ref stopTimeToken);
                isShowingWarning = false;
                warningPopup.SetActive(false);
            }
            else
            {
                // Refreshing keeps the tokens held across consecutive warnings.
                InputManager.Instance.disableInput.Do_RefreshToken(ref disableInputToken);
                TimeManager.Instance.pauseTokenKeeper.Do_RefreshToken(ref stopTimeToken);

                warningText.Do_SetText(warningQueue.Dequeue());
                isShowingWarning = true;
                warningPopup.SetActive(true);
                // The close button only accepts input after the 2 delay, so a warning cannot be
                // dismissed the moment it appears.
                closeWarningButton.Do_SetInputEnabled(false);
                StartCoroutine(Coroutines.InvokeAction(2f, () => { closeWarningButton.Do_SetInputEnabled(true); }));
            }
        }

        void on_ShowHistory()
        {
            WindowManager.Instance.Do_AddWindow<Window_NotificationHistory>(false).Do_SetWindow(notificationHistory.ToArray());
        }
        void on_CloseWarning()
        {
            do_NextWarning();
        }
    }
}
