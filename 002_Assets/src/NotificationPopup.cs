/*
 * A single info popup. Do_SetPopup sizes it to its text, makes it fully visible, shows the camera
 * button only when a focus point exists, and starts a timer that calls back to the manager.
 * Do_SavePosition and Do_MoveToPosition bracket a layout rebuild to produce a slide. Fades and
 * moves share the `routine` field, so starting one stops the other. A fade-out ends by storing the
 * popup back in Recycler.
 */
using MiriNor;
using System;
using UnityEngine;

namespace SELTAVEL
{
    public class NotificationPopup : MonoBehaviour
    {
        [SerializeField]
        RectTransform thisRectT;
        [SerializeField]
        LocalizationText text;
        [SerializeField]
        TMPro.TextMeshProUGUI tmp;
        [SerializeField]
        MH_Button cameraButton;

        [SerializeField]
        CanvasGroup canvasGroup;

        Vector2 savedPosition;
        Coroutine routine;
        Notification notification;

        private void Awake()
        {
            cameraButton.onInteracted.AddListener(on_CameraButton);
        }

        public void Do_SetPopup(Notification notification, float maxWidth, Action onTimerFinished)
        {
            this.notification = notification;
            // The width is set to maxWidth before the text is assigned, so the measurement that
            // follows starts from the widest allowed rect.
            thisRectT.sizeDelta = new Vector2(maxWidth, 0f);
            text.Do_SetText(notification.Text);
            // The size is the text plus padding, with width capped at maxWidth and height at least
            // 50. For example, preferred 120×20 gives 140×50.
            thisRectT.sizeDelta = new Vector2(Mathf.Min(tmp.preferredWidth + 20f, maxWidth), Mathf.Max(tmp.preferredHeight + 15f, 50f));
            canvasGroup.alpha = 1f;
            cameraButton.gameObject.SetActive(notification.FocusPoint != null);

            // This timer is not kept in `routine`, so StopCoroutine(routine) does not cancel it.
            StartCoroutine(Coroutines.InvokeAction(5f, onTimerFinished));
        }

        public void Do_SavePosition()
        {
            savedPosition = thisRectT.anchoredPosition;
        }
        public void Do_MoveToPosition()
        {
            if(routine != null)
            {
                StopCoroutine(routine);
            }
            // Animates from the saved position to the position the layout has just assigned, over
            // 0.3.
            routine = StartCoroutine(Coroutines.AnchoredPositionLerp(thisRectT, savedPosition, thisRectT.anchoredPosition, 0.3f, EaseType.Cubic_Out, CalculateType.UnScaled));
        }

        public void Do_FadeOut()
        {
            do_Fade(false, do_Store);
        }
        public void Do_FadeIn()
        {
            do_Fade(true, null);
        }

        void do_Fade(bool fadeIn, Action onComplete)
        {
            if (routine != null)
            {
                StopCoroutine(routine);
            }
            // Lerps alpha from 0 to 1 or from 1 to 0 over 0.1. onComplete runs at the end, and
            // only fade-out passes one.
            routine = StartCoroutine(Coroutines.FloatLerp((f) => { canvasGroup.alpha = f; }, fadeIn ? 0f : 1f, fadeIn ? 1f : 0f, 0.1f, fadeIn ? (EaseType)3 : (EaseType)2, CalculateType.UnScaled, onComplete));
        }

        void do_Store()
        {
            Recycler.Store(this);
        }

        void on_CameraButton()
        {
            // FocusPoint can be destroyed after the popup is set, so it is checked again on each
            // press.
            if(notification.FocusPoint == null)
            {
                return;
            }
            CameraControls.Instance.Do_LookAtTransform(notification.FocusPoint, notification.FocusZoom, 1f, EaseType.Cubic_Out, CalculateType.UnScaled, null, true);
        }
    }
}
