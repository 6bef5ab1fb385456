using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using NaughtyAttributes;
using UnityEngine.InputSystem;

namespace MiriNor
{
    /// <summary>
    /// Player-controlled slider that acts like a scroll bar and has callbacks
    /// </summary>
    public class MH_Slider : MonoBehaviour, IPointerDownHandler, IRecyclable
    {
        // --- INSPECTOR FIELDS
        #region inspector fields


        // Smooth slide parameter
        [Space]
        [SerializeField] public bool smoothSliding = true;
        /// <summary>
        /// Only used when smoothSliding is off. The rail is cut into this many equal steps, so 4
        /// gives five stops: 0, 0.25, 0.5, 0.75 and 1.
        /// </summary>
        [SerializeField, HideIf("smoothSliding")] public int valueSegments = 4;

        // Component fields
        [SerializeField] private RectTransform railRectT;
        [SerializeField] private Image fillImage;
        [SerializeField] private MH_SliderButton sliderButton;
        [SerializeField] private SoundEffect valueChangedSfx;

        // Callback events
        [Space]
        [SerializeField] public UnityEvent<float> onStartedSliding;
        [SerializeField] public UnityEvent<float> onStoppedSliding;
        [SerializeField] public UnityEvent<float> onSlideValue;


        #endregion
        // --- FIELDS
        #region fields


        [ShowNonSerializedField] private bool isInputEnabled = true;
        [Space]
        [ShowNonSerializedField] private bool isDown;
        [ShowNonSerializedField] private float normalizedValue;


        #endregion
        // --- UNITY FUNCTIONS
        

        private void Awake()
        {
            // Places the button and fill at the starting normalizedValue before any input arrives.
            do_SnapToNormalizedValue();
        }

        // --- DO FUNCTIONS
        

        /// <summary>
        /// Set value within range
        /// </summary>
        /// <param name="normalizedValue">0.0 to 1.0 = min and max value</param>
        public void Do_SetNormalizedValue(float normalizedValue)
        {
            // Stored as given and drawn directly, so callers keep it within 0 to 1. No slide
            // callbacks fire on this path.
            this.normalizedValue = normalizedValue;

            do_SnapToNormalizedValue();
        }

        /// <summary>
        /// Set if input is allowed or not
        /// </summary>
        public void Do_SetInputEnabled(bool isEnabled)
        {
            // Returning early here means a held slider is only released when the state actually
            // changes.
            if (isInputEnabled == isEnabled)
            {
                return;
            }

            isInputEnabled = isEnabled;

            // Any change while held ends the drag, so onStoppedSliding fires with the current
            // value.
            if (isDown)
            {
                do_SetIsUp(); // This is the check that you'll have to be mindful of in order to avoid functions happening improperly
            }
        }

        // --- EVENT FUNCTIONS
        

        /// <summary>
        /// Handle pressing down on the slider button
        /// </summary>
        public void On_SliderDown(PointerEventData eventData)
        {
            if (!isInputEnabled) return;
            isDown = true;

            do_CalculateNormalizedValue();

            onStartedSliding?.Invoke(normalizedValue);

            if (valueChangedSfx == null || valueChangedSfx.audioClip == null)
            {
                return;
            }

            // Pitch follows the value across pitchRange: with a range of (0.8, 1.2), a value of
            // 0.5 plays at pitch 1.0.
            AudioManager.Do_PlayClip(valueChangedSfx.audioClip, AudioChannelType.Effects, valueChangedSfx.volume, Mathf.Lerp(valueChangedSfx.pitchRange.x, valueChangedSfx.pitchRange.y, normalizedValue));
        }
        
        /// <summary>
        /// Pointer-down on the slider itself. The value is computed first, then the button is
        /// re-placed with its third argument false.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (!isInputEnabled) return;
            isDown = true;
            do_CalculateNormalizedValue();
            do_SnapToNormalizedValue(); // immediately update rail/slider position to new normalized value
            onStartedSliding?.Invoke(normalizedValue);
        }

        // --- RECYCLE
        
        /// <summary>
        /// Recycle callbacks
        /// </summary>
        public void Recycle()
        {
            onStartedSliding.RemoveAllListeners();
            onSlideValue.RemoveAllListeners();
            onStoppedSliding.RemoveAllListeners();
        }

        // --- LOCAL FUNCTIONS
        
        /// <summary>
        /// Calculate normalized valu based on mouse position relative to rail size
        /// </summary>
        private void do_CalculateNormalizedValue()
        {
            // Get x-position difference
            RectTransformUtility.ScreenPointToLocalPointInRectangle(railRectT, Input.mousePosition, null, out Vector2 railMousePosition);
            float maxWidth = railRectT.rect.width;
            // Local x is measured from the pivot, so it is shifted to start at the rail's left
            // edge: width 200, pivot 0.5, local -50 gives 50.
            float posX = railMousePosition.x + maxWidth * railRectT.pivot.x;
            posX = Mathf.Clamp(posX, 0, maxWidth); // limit to width

            // Snap to N values across the rail, based-off valueSegments, if NOT using smooth sliding
            if (!smoothSliding)
            {
                // Width 200 with 4 segments gives a step of 50, so a posX of 70 rounds to 50 and
                // the value becomes 0.25.
                float step = maxWidth / valueSegments;
                posX = Mathf.Round(posX / step) * step;
            }

            // Kept within 0 to 1 by the clamp above, as long as the rail width is positive.
            normalizedValue = posX / maxWidth;

            // Set button position
            sliderButton.Do_SetPosition(maxWidth, posX, !smoothSliding);

            // Set fill on rail
            fillImage.fillAmount = normalizedValue;

            // Invoke callbacks
            onSlideValue?.Invoke(normalizedValue);
        }
        /// <summary>
        /// Snap rail and slider button to normalized value
        /// </summary>
        private void do_SnapToNormalizedValue()
        {
            float maxWidth = railRectT.rect.width;
            float posX = normalizedValue * maxWidth;
            sliderButton.Do_SetPosition(maxWidth, posX, false);
            fillImage.fillAmount = normalizedValue;
        }

        /// <summary>
        /// Call Mouse-Up event manually
        /// </summary>
        private void do_SetIsUp()
        {
            // Cleared first so Update stops recalculating the value.
            isDown = false;

            do_SnapToNormalizedValue();
            sliderButton.Do_ShowUnpressed();

            onStoppedSliding?.Invoke(normalizedValue);
        }
        
        /// <summary>
        /// Release is polled here for both the mouse and the primary touch, because only
        /// pointer-down is received as an event.
        /// </summary>
        private void Update()
        {
            if (!isDown)
            {
                return;
            }

            // Check if input up (since Input.GetMouseButtonUp(0) itssue with some touchscreen handling)
            // Do mouse and touch check
            if ((Mouse.current != null && Mouse.current.leftButton.wasReleasedThisFrame)
                || (Touchscreen.current != null && Touchscreen.current.primaryTouch.press.wasReleasedThisFrame))
            {
                do_SetIsUp();
                return;
            }

            do_CalculateNormalizedValue();
        }
    }
}
