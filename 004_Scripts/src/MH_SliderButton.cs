/*
 * Moves and animates the handle of a slider: a press on the handle is passed to the owning
 * MH_Slider, and the class exposes Do_SetPosition plus pressed and unpressed scale animations for
 * a caller to drive. Both animations share one coroutine handle, so starting either one cancels
 * whichever is still running.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.EnhancedTouch;

namespace MiriNor
{
    public class MH_SliderButton : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField] private MH_Slider slider;
        [SerializeField] private RectTransform thisRectT;
        [SerializeField] private RectTransform animRectT;

        Coroutine routine;



        public void Do_SetPosition(float railWidth, float localX, bool smoothStep)
        {
            // Converts a position measured from the rail's left edge into one measured from the
            // pivot; for example, a rail of 200, pivot 0.5 and localX 50 gives -50.
            localX -= railWidth * thisRectT.pivot.x;
            // With smoothStep, the handle moves only part of the way from its current x toward the
            // target each call, with the fraction set by Time.deltaTime * 100; SmoothStep clamps
            // that fraction to 1.
            if (smoothStep) localX = Mathf.SmoothStep(thisRectT.anchoredPosition.x, localX, Time.deltaTime * 100f);

            thisRectT.anchoredPosition = new Vector2(localX, 0f);
        }
        public void Do_ShowPressed()
        {
            // Stopping the running routine keeps a press animation and a release animation from
            // both writing animRectT's scale.
            if (routine != null) StopCoroutine(routine);
            routine = StartCoroutine(Coroutines.LocalScaleLerp(animRectT, new Vector3(0.9f, 0.9f, 1f), 0.3f, EaseType.EaseOut, CalculateType.Cubic));
        }
        public void Do_ShowUnpressed()
        {
            if (routine != null) StopCoroutine(routine);
            routine = StartCoroutine(Coroutines.LocalScaleLerp(animRectT, Vector3.one, 0.3f, EaseType.EaseOut, CalculateType.Cubic));
        }

        #region Events

        public void OnPointerDown(PointerEventData eventData)
        {
            slider.On_SliderDown(eventData);
        }

        #endregion
    }
}
