using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MiriNor
{
    /// <summary>
    /// Pans and zooms a RawImage inside a frame with drag, pinch and the scroll wheel. A scale of 1
    /// means the image fitted to the frame.
    /// </summary>
    public class ImageViewer : MonoBehaviour
    {
        // --- CONSTANTS

        protected const float minScale = .5f;
        protected const float maxScale = 5f;
        protected const int zoomSteps = 10;
        protected const float edgePadding = 64f;
        /// <summary>
        /// Screen-pixel threshold. A drag starts, or a pinch distance changes, only after moving
        /// this far from touch-down.
        /// </summary>
        protected const float inputDeadZone = 25f;

        // --- AUTO-SERIALIZED FIELDS

        [SerializeField] protected RectTransform frameRectT;
        [SerializeField] protected RectTransform imageRectT;
        [SerializeField] protected RawImage rawImage;

        // --- FIELDS

        public bool isInputEnabled { get;  protected set; }

        protected List<InputID> currentInput = new List<InputID>();

        protected Vector2 touchDownInputPosition;
        protected Vector2 touchDownImagePosition;
        protected float touchDownDistance;
        protected float touchDownScale;

        protected bool isDragging;
        protected float resetTimer;

        protected float scale;
        protected Vector2 frameSize;
        protected Vector2 imageSize;

        // Coroutine
        protected Coroutine animation;

        // --- SET-UP FUNCTIONS

        public virtual void Do_SetTexture(Texture2D texture)
        {
            rawImage.texture = texture;

            // Turn raw image off if texture not provided/included
            if (texture == null)
            {
                rawImage.gameObject.SetActive(false);
                Do_SetInputEnabled(false);
                return;
            }

            rawImage.gameObject.SetActive(true);

            // Calculate size/fit-to-screen offset

            frameSize = frameRectT.rect.size;
            imageSize = new Vector2(texture.width, texture.height);
            // Fits the image inside the frame with 64 px padding on each side. For example, a
            // 1000x800 frame and a 2000x1000 texture give widthScale 0.436 and heightScale 0.672,
            // so the image is fitted at 872x436.
            float widthScale = (frameSize.x - 2 * 64) / imageSize.x; // -padding on each side
            float heightScale = (frameSize.y - 2 * 64) / imageSize.y;
            float initialScale = Mathf.Min(widthScale, heightScale);
            // From here on imageSize holds the fitted size, and every later size is imageSize *
            // scale.
            imageSize *= initialScale; // Correct image size for scale

            // Do all transform manipulation in one go, to store values that can be accessed externally

            rawImage.texture = texture;
            scale = 1;
            imageRectT.localScale = new Vector3(scale, scale, 1);
            // With both anchors at zero, anchoredPosition is measured from the frame's bottom-left
            // corner, so frameSize * 0.5 is the frame's centre.
            imageRectT.anchorMin = Vector2.zero;
            imageRectT.anchorMax = Vector2.zero;
            imageRectT.sizeDelta = imageSize;
            imageRectT.pivot = new Vector2(.5f, .5f);
            imageRectT.anchoredPosition = frameSize * .5f; // Center is the image frame's origin/pivot
        }

        /// <summary>
        /// Enabling only sets the flag. Disabling drops all tracked input and animates the image
        /// back into bounds.
        /// </summary>
        public virtual void Do_SetInputEnabled(bool enabled)
        {
            if (isInputEnabled == enabled)
            {
                return;
            }

            isInputEnabled = enabled;

            if (enabled)
            {
                return;
            }

            // Clean up on disable

            currentInput.Clear();
            do_PlayResetAnimation();
        }

        // --- HELPER FUNCTIONS
        #region helper functions


        /// <summary>
        ///  Get the average position of all input
        /// </summary>
        protected Vector2 get_InputPosition()
        {
            Vector2 position = Vector2.zero;

            foreach (InputID input in currentInput)
            {
                position += input.Get_ScreenPosition();
            }

            return position / currentInput.Count;
        }
        /// <summary>
        /// Get the distance between the two input points, if there are two or more
        /// </summary>
        protected float get_InputDistance()
        {
            if (currentInput.Count < 2)
            {
                return 0;
            }

            // Only the first two tracked inputs count. Any further fingers are ignored for pinch
            // distance.
            return Vector2.Distance(currentInput[0].Get_ScreenPosition(), currentInput[1].Get_ScreenPosition());
        }
        /// <summary>
        /// Convert a screen position to a normalized position relative to the image's frame
        /// </summary>
        protected bool get_NormalizedPositionInImage(Vector2 screenPosition, out Vector2 normalizedImagePosition)
        {
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(imageRectT, screenPosition, null, out normalizedImagePosition))
            {
                return false;
            }

            // Local rect space is not affected by localScale, so the unscaled imageSize is correct
            // here. (0,0) is bottom-left and (1,1) is top-right.
            normalizedImagePosition += imageRectT.pivot * imageSize; // image rect pivot to bottom-left of rect
            normalizedImagePosition /= imageSize; // convert to normalized position
            return true;
        }
        /// <summary>
        /// Get a corrected position that fits the image within the frame
        /// </summary>
        protected Vector2 get_ResetPosition()
        {
            // The pivot moves during zoom, so both branches offset by the pivot instead of
            // assuming a centred pivot.
            Vector2 pos = imageRectT.anchoredPosition;
            Vector2 actualImageSize = imageSize * scale;
            Vector2 imagePivot = imageRectT.pivot;

            // Image width is less than frame width:
            // Snap to center of frame
            if (actualImageSize.x <= frameSize.x - 2 * edgePadding) // -minimum padding on each side
            {
                // Centres the image whatever the pivot is. For example, with frame width 1000,
                // image 400 and pivot 0.25, pos = 500 - 100 = 400, so the image spans 300..700.
                pos.x = frameSize.x * .5f - actualImageSize.x * (.5f - imagePivot.x);
            }
            // Image width exceeds frame width:
            // Snap to closest boundary, accounting for maximum padding on each
            else
            {
                // The lower bound keeps the right edge at least at frame width minus padding, and
                // the upper bound keeps the left edge at most padding in. This leaves a gap of no
                // more than edgePadding on either side.
                pos.x = Mathf.Clamp(pos.x, frameSize.x - actualImageSize.x * (1f - imagePivot.x) - edgePadding, actualImageSize.x * imagePivot.x + edgePadding);
            }

            // Image height is less than frame height:
            // Snap to center of frame
            if (actualImageSize.y <= frameSize.y - 2 * edgePadding) // -minimum padding on each side
            {
                pos.y = frameSize.y * .5f - actualImageSize.y * (.5f - imagePivot.y);
            }
            // Image height exceeds frame height:
            // Snap to closest boundary, accounting for maximum padding on each
            else
            {
                pos.y = Mathf.Clamp(pos.y, frameSize.y - actualImageSize.y * (1f - imagePivot.y) - edgePadding, actualImageSize.y * imagePivot.y + edgePadding);
            }

            return pos;
        }

        #endregion
        // --- LOCAL SETTER FUNCTIONS
        #region local setter functions


        /// <summary>
        /// Stop animations, if any are running
        /// </summary>
        protected void do_StopAnimation()
        {
            if (animation != null)
            {
                StopCoroutine(animation);
            }
        }
        /// <summary>
        /// Set a reset animation
        /// </summary>
        protected virtual void do_PlayResetAnimation()
        {
            // While resetTimer is above 0, Update skips all input. Scale is raised to at least 1
            // before get_ResetPosition, so the target position fits the final size.
            do_StopAnimation();

            resetTimer = .2f;
            float oldScale = scale;
            scale = Mathf.Max(scale, 1f);
            animation = StartCoroutine(Coroutines.AnchoredPositionLerp(imageRectT, get_ResetPosition(), resetTimer, EaseType.EaseInOut, CalculateType.Cubic));

            // Scale is animated only when it was below 1.
            if (oldScale >= 1f)
            {
                return;
            }

            // If scale is less than 1, set to 1
            StartCoroutine(Coroutines.LocalScaleLerp(imageRectT, Vector3.one, resetTimer, EaseType.EaseInOut, CalculateType.Cubic));
        }
        /// <summary>
        /// Set image scale
        /// </summary>
        protected virtual void do_SetScale(float scale, Vector2 fromPosition)
        {
            // Set scale and anchors together to prevent desync
            scale = Mathf.Clamp(scale, minScale, maxScale);
            this.scale = scale;

            // Convert from screen position to image position
            // Then set as pivot of image's rect
            RectTransformUtility.ScreenPointToLocalPointInRectangle(imageRectT, fromPosition, null, out Vector2 localPivot);
            localPivot = (localPivot + imageRectT.pivot * imageSize) / imageSize; // Convert to normalized position relative to image frame
            imageRectT.pivot = localPivot;
            imageRectT.localScale = new Vector3(scale, scale, 1);

            // Retain position on screen after pivot change
            RectTransformUtility.ScreenPointToLocalPointInRectangle(frameRectT, fromPosition, null, out Vector2 localPosition);
            // Frame-local points are relative to the frame pivot. Shifting them to bottom-left
            // matches the image's zero anchors, so the pivot lands on the same screen point and
            // the image does not jump.
            localPosition += frameSize * frameRectT.pivot; // Convert to bottom-left corner
            do_SetPosition(localPosition);

            // New touch-down values
            touchDownInputPosition = fromPosition;
            touchDownImagePosition = imageRectT.anchoredPosition;
        }
        /// <summary>
        /// Set image position
        /// </summary>
        protected virtual void do_SetPosition(Vector2 position)
        {
            imageRectT.anchoredPosition = position;
        }

        #endregion
        // --- INPUT CHECK FUNCTIONS
        #region input check functions


        /// <summary>
        /// Record all current input as touch-down state
        /// </summary>
        protected void do_RecordTouchDown()
        {
            touchDownInputPosition = get_InputPosition();
            touchDownImagePosition = imageRectT.anchoredPosition;
            touchDownDistance = get_InputDistance();
            touchDownScale = scale;
        }
        /// <summary>
        /// Remove up input
        /// </summary>
        protected bool do_CheckInputLost()
        {
            Vector2 oldTouchPosition = get_InputPosition();
            
            bool actionTaken = false;
            // i-- after RemoveAt keeps the element that shifted into slot i from being skipped.
            for (int i = 0; i < currentInput.Count; i++)
            {
                if (currentInput[i].Get_IsDown())
                {
                    continue;
                }
                
                // Lost input found
                currentInput.RemoveAt(i);
                actionTaken = true;
                i--;
            }

            if (!actionTaken)
            {
                return false;
            }

            // Lifting the last input ends the drag and snaps the image back into bounds.
            if (currentInput.Count == 0)
            {
                // End drag
                isDragging = false;
                do_PlayResetAnimation();
            }

            // Re-baselines on the remaining inputs so lifting one finger does not make the image
            // jump.
            touchDownInputPosition = get_InputPosition();
            touchDownImagePosition = imageRectT.anchoredPosition;
            touchDownDistance = get_InputDistance();
            touchDownScale = scale;
            return true;
        }
        /// <summary>
        /// Add down input
        /// </summary>
        protected bool do_CheckInputGained()
        {
            bool inputTaken = false;

            // Check touch input
            foreach (var touch in UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches)
            {
                // The || short-circuits, so at most one new touch is added per frame.
                inputTaken = inputTaken || do_CheckInputGained(new InputID(touch.touchId));
            }

            // Check mouse input
            if (!inputTaken)
            {
                // Mouse input is considered only when no touch was gained this frame.
                inputTaken = do_CheckInputGained(InputID.MouseButton);
            }

            // If new input found, stop animation and record input as touch down
            if (inputTaken)
            {
                do_StopAnimation();
                do_RecordTouchDown();
            }

            return inputTaken;
        }
        /// <summary>
        /// Check if input is in frame, then add it to list
        /// </summary>
        protected bool do_CheckInputGained(InputID inputID)
        {
            // Check if mouse up
            if (!inputID.Get_IsDown())
            {
                return false;
            }

            // Check if already added up
            foreach (InputID currentID in currentInput)
            {
                if (currentID == inputID)
                { 
                    return false;
                }
            }

            // Check if position is in frame
            if (!RectTransformUtility.RectangleContainsScreenPoint(frameRectT, inputID.Get_ScreenPosition()))
            {
                return false;
            }

            // New up input found
            currentInput.Add(inputID);
            return true;
        }
        /// <summary>
        /// Check drag input and move image accordingly
        /// </summary>
        protected void do_CheckDrag()
        {
            if (currentInput.Count == 0)
            {
                return;
            }

            // Get position difference
            Vector2 inputPosition = get_InputPosition();
            if (!isDragging)
            {
                // Until the input moves inputDeadZone pixels from touch-down, nothing moves. After
                // that, isDragging stays true until every input is lifted.
                if (Vector2.Distance(inputPosition, touchDownInputPosition) < inputDeadZone)
                {
                    return;
                }

                // New drag registered

                isDragging = true;
            }

            // The offset is measured from touch-down rather than from the last frame.
            Vector2 newTouchImagePosition = touchDownImagePosition + (inputPosition - touchDownInputPosition);
            do_SetPosition(newTouchImagePosition);
        }
        /// <summary>
        /// Mouse scroll wheel zoom
        /// </summary>
        protected void do_CheckScrollWheel()
        {
            if (Input.mouseScrollDelta.y == 0f)
            {
                return;
            }

            float sign = Mathf.Sign(Input.mouseScrollDelta.y);

            // Fixed step per scroll event whatever the wheel magnitude: (5 - 0.5) / 10 = 0.45.
            float zoomDelta = (maxScale - minScale) / zoomSteps;

            float newScale = scale + zoomDelta * sign;
            do_SetScale(newScale, Input.mousePosition);

            // With nothing held, the reset plays immediately. Scrolling below scale 1 therefore
            // snaps back to 1 and blocks input for the reset time.
            if (currentInput.Count == 0)
            {
                do_PlayResetAnimation();
            }
        }
        /// <summary>
        /// Pinch-zoom
        /// </summary>
        protected void do_CheckZoom()
        {
            if (currentInput.Count < 2)
            {
                return;
            }

            float inputDistance = get_InputDistance();
            // Ratio is relative to the scale at touch-down. For example, distance 200 → 300 at
            // touchDownScale 1 gives 1.5. do_SetScale does not touch touchDownDistance or
            // touchDownScale, so the gesture stays anchored to its start.
            if (Mathf.Abs(touchDownDistance - inputDistance) < inputDeadZone)
            {
                return;
            }

            float ratio = inputDistance / touchDownDistance;
            float newScale = ratio * touchDownScale;
            do_SetScale(newScale, get_InputPosition());
        }

        #endregion
        // --- UNITY FUNCTIONS

        protected virtual void Update()
        {
            // If mid-reset, don't process input
            if (resetTimer > 0f)
            {
                resetTimer -= Time.deltaTime;
                return;
            }

            if (!isInputEnabled)
            {
                return;
            }

            // Check input
            // Mouse scroll zoom first
            do_CheckScrollWheel();
            do_CheckInputLost();
            do_CheckInputGained();
            do_CheckDrag();
            do_CheckZoom();
        }
    }
}
