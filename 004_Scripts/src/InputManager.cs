using System;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.EnhancedTouch;
using UnityEngine.UI;
using Touch = UnityEngine.InputSystem.EnhancedTouch.Touch;
using TouchPhase = UnityEngine.InputSystem.TouchPhase;


namespace MiriNor
{
    /// <summary>
    /// Utilities for managing input/touch interactability
    /// Many references are in scene to be able to easily expose settings to be modified/tested in editor
    /// </summary>
    public class InputManager : Singleton<InputManager>
    {

        #region Setup
        //Config------------------------------------
        [SerializeField] private Canvas inputCanvas;
        [SerializeField] private GraphicRaycaster graphicRaycaster;
        [SerializeField] private EventSystem eventSystem;
        /// <summary> Camera to be used for raycasting </summary>
        [SerializeField] private Camera camera;

        /// <summary> If true, enables input processing on Start </summary>
        [SerializeField] private bool enableInputOnStart = true;

        /// <summary> Reference resolution to be used for scaling input checks </summary>
        private readonly Vector2 internalResolution = new Vector2(1920, 1080);
        /// <summary>
        /// Precalculated screen scale factor so that input feels consistent across device resolutions
        /// (different devices have different screen resolutions, thus input will feel faster/slower)
        /// </summary>
        private float resolutionScaleFactor;
        /// <summary>
        /// Max distance input is allowed to move before it is no longer considered
        /// "hitting" specific UI, but rather considered a "drag"
        /// </summary>
        private float maxDragDistance => Screen.height * 0.1f;
        /// <summary>
        /// Scale factor to unify how fast input feels between different type of inputs (touch, mouse, keyboard)
        /// </summary>
        private const float inputScaleFactor = 0.002f;

        //Runtime optimizations
        private List<RaycastResult> graphicRaycastHitList = new List<RaycastResult>();
        /// <summary>
        /// Order matters: the first two entries define the pinch distance.
        /// </summary>
        private List<InputID> currentInput = new List<InputID>();
        #endregion

        #region Variables
        //Tokens
        public ActionTokenKeeper disableInput { get; private set; } = new ActionTokenKeeper();

        //Interaction
        private InputPhase currentInputPhase;
        private TouchableEvents currentTouchable;
        /// <summary> Target to listen for raycast outcomes </summary>
        private IDefaultInput currentDefaultInput;

        //Input data
        private float touchDownDistance;
        private Vector2 touchDownPosition;
        private Vector2 touchPosition;
        private Vector2 lastTouchPosition;
        private float touchDistance;
        private float lastTouchDistance;
        #endregion

        #region Unity Functions
        protected override void Awake()
        {
            base.Awake();
            // Touch.activeTouches only reports touches after EnhancedTouchSupport is enabled.
            EnhancedTouchSupport.Enable();
            disableInput.Do_Subscribe(do_SetInputDisabled);
        }
        private void Start()
        {
            Do_CalculateScaleFactor();

            // Otherwise the phase keeps its default DISABLED and Update does nothing until the
            // phase is changed.
            if (enableInputOnStart)
                do_SetInputPhase(InputPhase.Idle);
        }

        private void Update()
        {
            if (currentInputPhase == InputPhase.DISABLED)
                return;

            //Check for kb/controller input
            do_CheckKeyboardDrag();
            do_CheckKeyboardZoom();

            //Check for state changes
            do_CheckTouchEnding();
            do_CheckTouchStarting();

            //Update input data
            touchPosition = get_TouchPosition();
            touchDistance = get_TouchDistance();

            //Do action subscribers
            do_CheckTouchable();
            do_CheckDrag();
            do_CheckZoom();

            lastTouchPosition = touchPosition;
            lastTouchDistance = touchDistance;
        }
        #endregion

        #region Getters
        /// <summary> Returns which phase the input system currently is in</summary>
        public InputPhase Get_CurrentInputPhase() => currentInputPhase;
        #endregion

        #region External Functions
        /// <summary> Sets the default input target to be the passed in parameter </summary>
        public void Do_SetDefaultInput(IDefaultInput defaultInput)
        {
            currentDefaultInput = defaultInput;
        }

        /// <summary>
        /// Exposed external call to recalculate resolutionScaleFactor.
        /// Should be called on AspectRatioChange to prevent input from 
        /// behaving wrong
        /// </summary>
        public void Do_CalculateScaleFactor()
        {
            // The larger of the two ratios. For example, 2560x1080 gives 1.333 and 1280x720 gives
            // 0.667. Pixel deltas are divided by this factor.
            resolutionScaleFactor = Mathf.Max(Screen.width / internalResolution.x, Screen.height / internalResolution.y);
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Returns a 'middle point' between all screen positions of inputID's
        /// Returns Vector2.zero if no inputID is currently active
        /// </summary>
        private Vector2 get_TouchPosition()
        {
            Vector2 screenPositionSum = Vector2.zero;
            int inputCount = 0;

            foreach (InputID inputID in currentInput)
            {
                screenPositionSum += inputID.Get_ScreenPosition();
                inputCount++;
            }

            // With no input, this returns zero instead of dividing by 0.
            if (inputCount != 0)
                return screenPositionSum / inputCount;
            return screenPositionSum;
        }

        /// <summary> Returns distance between first two inputID's </summary>
        private float get_TouchDistance()
        {
            if (currentInput.Count < 2)
                return 0;

            return Vector2.Distance(currentInput[0].Get_ScreenPosition(), currentInput[1].Get_ScreenPosition());
        }

        private bool get_IsMouseInScreen()
        {
            if (Mouse.current == null)
                return false;

            Vector2 mousePos = Mouse.current.position.value;

            return (mousePos.x >= 0 &&
                    mousePos.y >= 0 &&
                    mousePos.x <= Screen.width &&
                    mousePos.y <= Screen.height);
        }

        /// <summary>
        /// Event subscriber to enable/disable touch controls.
        /// Clears current touch data when disabled
        /// </summary>
        /// <param name="isDisabled"> If true, disables touch controls </param>
        private void do_SetInputDisabled(bool isDisabled)
        {
            // Enabling acts only when currently DISABLED. The touchable is dropped without
            // OnEndTouch because disabling already ended it.
            if (!isDisabled)
            {
				//Enabled
                if (currentInputPhase != InputPhase.DISABLED)
                    return;

                do_SetInputPhase(InputPhase.Idle);
                currentTouchable = null;
                currentInput.Clear();
            }
            else
            {
				//Disabled
                do_SetInputPhase(InputPhase.DISABLED);

                if (currentTouchable != null)
                {
                    currentTouchable.OnEndTouch();
                    currentTouchable = null;
                }

                currentInput.Clear();
            }
        }

        private void do_SetInputPhase(InputPhase phase)
        {
            InputPhase lastPhase = currentInputPhase;
            currentInputPhase = phase;

            currentDefaultInput?.On_InputPhaseChanged(lastPhase, currentInputPhase);
        }

        private RaycastOutcome do_GraphicRaycast(out TouchableEvents hitObject, out Vector3 hitWorldLocation)
        {
            graphicRaycastHitList.Clear();

            // Uses touchPosition, so it must be updated before a raycast. do_CheckTouchStarting
            // sets it before raycasting.
            PointerEventData pointerEventData = new PointerEventData(eventSystem);
            pointerEventData.position = touchPosition;
            graphicRaycaster.Raycast(pointerEventData, graphicRaycastHitList);

            //Miss
            if (graphicRaycastHitList.Count == 0)
            {
                hitObject = null;
                hitWorldLocation = Vector3.zero;

                return RaycastOutcome.Miss;
            }

            //Hit
            hitObject = graphicRaycastHitList[0].gameObject.GetComponent<TouchableEvents>();
            hitWorldLocation = graphicRaycastHitList[0].worldPosition;

            //Blocked - hit an object with no touchable
            if (hitObject == null)
                return RaycastOutcome.Blocked;

            //Hit with a touchable
            return RaycastOutcome.Hit;
        }

        private RaycastOutcome do_WorldRaycast(out TouchableEvents hitObject, out Vector3 hitWorldLocation)
        {
            // Needs the camera reference. Casts with no distance limit and returns only the
            // closest collider.
            if (Physics.Raycast(camera.ScreenPointToRay(touchPosition), out RaycastHit hit))
            {
                hitObject = hit.collider.GetComponent<TouchableEvents>();
                hitWorldLocation = hit.point;

                //Found an object, but no touchable behind it
                if (hitObject == null)
                    return RaycastOutcome.Blocked;

                //Hit with a touchable
                return RaycastOutcome.Hit;
            }

            hitObject = null;
            hitWorldLocation = Vector3.zero;

            return RaycastOutcome.Miss;
        }
        #endregion

        #region Input Phase Check Functions
        /// <summary>
        /// Checks for inputID's that have just began their touch. Returns false if no new touches were found
        /// </summary>
        private bool do_CheckTouchStarting()
        {
            bool gainedTouch = false;

            // Local function that sets the enclosing gainedTouch. Already-tracked IDs are skipped
            // before checking whether they are down.
            void do_Check(InputID inputID)
            {
                //check if already in currentInput, dont check further
                foreach (InputID input in currentInput)
                    if (input == inputID)
                        return;

                if (!inputID.Get_IsDown())
                    return;

                gainedTouch = true;
                currentInput.Add(inputID);
            }

            //Check for finger touches
            foreach (Touch touch in Touch.activeTouches)
            {
                // Ended and canceled touches are skipped.
                if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Stationary || touch.phase == TouchPhase.Moved)
                {
                    do_Check(new InputID(touch.touchId));
                }
            }

            //Check for Mouse input if mouse is not using synthetic touch
            if (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame)
            {
                // Only the press frame adds the mouse, so a held button that was dropped is not
                // re-added.
                do_Check(InputID.MouseButton);
            }

            //Exit. Didn't find new touches
            if (!gainedTouch)
                return false;

            //Update position values
            lastTouchPosition = get_TouchPosition();
            touchDownDistance = get_TouchDistance();
            touchDownPosition = lastTouchPosition;
            lastTouchDistance = touchDownDistance;
            touchPosition = lastTouchPosition;

            //Set interaction phase
            if (currentInput.Count > 1)
            {
                do_SetInputPhase(InputPhase.MultiTouch);

                if (currentTouchable != null)
                {
                    currentTouchable.OnEndTouch();
                    currentTouchable = null;
                }

                return true;
            }

            //Check for specific 2D object touch
            if (do_GraphicRaycast(out TouchableEvents hitObject, out Vector3 hitWorldLocation) != RaycastOutcome.Miss)
            {
                //Check for touchable
                if (hitObject != null)
                {
                    //Hit Touchable
                    currentTouchable = hitObject;
                    currentTouchable.OnStartTouch(hitWorldLocation);

                    //OnStartTouch might disable input by itself
                    //No more processing needed
                    if (currentInputPhase == InputPhase.DISABLED)
                        return gainedTouch;

                    do_SetInputPhase(InputPhase.SingleTouch);
                }
                else
                {
                    //Hit UI but no touchable (UI/BG)
                    do_SetInputPhase(InputPhase.SingleDrag);
                }
                return true;
            }

            //Check for 3D Object touch
            if (do_WorldRaycast(out hitObject, out hitWorldLocation) != RaycastOutcome.Miss)
            {
                //Check for touchable
                if (hitObject != null)
                {
                    //Hit Touchable
                    currentTouchable = hitObject;
                    currentTouchable.OnStartTouch(hitWorldLocation);

                    //OnStartTouch might disable input by itself
                    //No more processing needed
                    if (currentInputPhase == InputPhase.DISABLED)
                        return gainedTouch;

                    do_SetInputPhase(InputPhase.SingleTouch);
                }
                else
                {
                    //Hit an object but no touchable
                    do_SetInputPhase(InputPhase.SingleDrag);
                }
                return true;
            }

            //Fall through to drag
            do_SetInputPhase(InputPhase.SingleDrag);
            return true;
        }

        /// <summary>
        /// Checks for inputID's that have just released their touch. Returns false if no releases were found
        /// </summary>
        private bool do_CheckTouchEnding()
        {
            bool lostTouch = false;

            //Check for inputID's who are not pressed
            for (int i = 0; i < currentInput.Count; i++)
            {
                if (!currentInput[i].Get_IsDown())
                {
                    lostTouch = true;
                    currentInput.RemoveAt(i);
                    i--;
                }
            }

            //Exit. Didn't find touches released
            if (!lostTouch)
                return false;

            //Update position values
            lastTouchPosition = get_TouchPosition();
            lastTouchDistance = get_TouchDistance();

            //Swapping from 2 fingers to 1 finger, might cause input to not register if SingleDrag is not set
            if (currentInput.Count == 1)
            {
                do_SetInputPhase(InputPhase.SingleDrag);
                return true;
            }

            if (currentInput.Count > 1)
            {
                if (currentInputPhase != InputPhase.MultiTouch)
                    do_SetInputPhase(InputPhase.MultiTouch);
                return true;
            }

            // Reached only when no input remains. OnEndTouch always comes first, and OnPressed
            // follows only if the touch never turned into a drag.
            if (currentTouchable != null)
            {
                currentTouchable.OnEndTouch();

                if (currentInputPhase == InputPhase.SingleTouch)
                {
                    currentTouchable.OnPressed();
                }

                currentTouchable = null;
            }

            // An OnEndTouch or OnPressed callback may have disabled input, and that must not be
            // overwritten with Idle.
            if (currentInputPhase != InputPhase.DISABLED)
                do_SetInputPhase(InputPhase.Idle);

            return true;
        }
        #endregion

        #region Input Actions
        /// <summary>
        /// Checks if there is an ITouchable under the touchPosition
        /// </summary>
        private void do_CheckTouchable()
        {
            // Re-raycasts every frame while touching. A Blocked UI hit leaves hitObject null,
            // which ends the current touch.
            if (currentInputPhase != InputPhase.SingleTouch)
                return;

            if (do_GraphicRaycast(out TouchableEvents hitObject, out Vector3 hitWorldLocation) == RaycastOutcome.Miss)
            {
                //No UI found. Check if there is some sort of 3D object
                //Do world space raycast
                do_WorldRaycast(out hitObject, out hitWorldLocation);
            }

            if (currentTouchable != null)
            {
                if (currentTouchable != hitObject)
                {
                    //Stuck on previously touched object
                    currentTouchable.OnEndTouch();
                    currentTouchable = null;

                    do_SetInputPhase(InputPhase.SingleDrag);
                }
                else
                {
                    currentTouchable.OnHolding();
                }
            }
            else
            {
                if (hitObject != null)
                {
                    currentTouchable = hitObject;
                    currentTouchable.OnStartTouch(hitWorldLocation);
                }
            }
        }
        /// <summary> Checks if a drag input occured for 1-2 fingers use </summary>
        private void do_CheckDrag()
        {
            // Idle and DISABLED produce no drag.
            if (currentInputPhase != InputPhase.SingleTouch && currentInputPhase != InputPhase.SingleDrag && currentInputPhase != InputPhase.MultiTouch)
                return;

            //Unstuck if on touchable and hand moved out of bounds/not over touchable
            if (currentInputPhase == InputPhase.SingleTouch && currentTouchable != null)
            {
                // Measured from touch-down: 10% of screen height, for example 108 px at 1080.
                if (Vector2.Distance(touchDownPosition, touchPosition) > maxDragDistance)
                {
                    currentTouchable.OnEndTouch();
                    currentTouchable = null;

                    do_SetInputPhase(InputPhase.SingleDrag);
                }
            }

            // Sent in SingleTouch too, so the view can move while a touchable is held. For
            // example, 100 px at 1920x1080 gives 100 / 1 * 0.002 = 0.2.
            Vector2 _dragDelta = touchPosition - lastTouchPosition;
            //Apply resolution based delta
            _dragDelta /= resolutionScaleFactor;
            //Fixed input speed applies at this point
            _dragDelta *= inputScaleFactor;

            currentDefaultInput?.On_InputTouchDrag(_dragDelta);
        }

        private void do_CheckZoom()
        {

            // Scroll takes precedence over pinch. Scroll values between -0.5 and 0.5 round to 0
            // and are still sent.
            if (get_IsMouseInScreen() && Mouse.current.scroll.y.value != 0)
            {
                //Use mouse/trackpad input
                touchDownDistance = touchDistance;

				int roundedScroll = Mathf.RoundToInt(Mouse.current.scroll.y.value);
                currentDefaultInput?.On_InputStepZoom(roundedScroll);

            }
            else if (currentInputPhase == InputPhase.MultiTouch)
            {
                //Use touch screen input
                float _pinchDelta = touchDistance - lastTouchDistance;

                //Apply resolution based delta
                _pinchDelta /= resolutionScaleFactor;
                //Fixed input speed applies at this point
                _pinchDelta *= inputScaleFactor;

                currentDefaultInput?.On_InputTouchZoom(_pinchDelta);
            }
        }
        #endregion

        #region Keyboard/Controller Input Checks
        /// <summary>
        /// Keyboard drag satisfies DragInterface, but keyboard drag has non-delta result.
        /// Functionally DT-resolution-independent
        /// </summary>
        private void do_CheckKeyboardDrag()
        {
            if (Keyboard.current == null)
                return;

            // Up/W gives negative y and Right/D negative x. Opposite keys cancel to zero.
            Vector2 _dragDelta = default;

            if (Keyboard.current.upArrowKey.isPressed || Keyboard.current.wKey.isPressed)
            {
                _dragDelta.y--;
            }
            if (Keyboard.current.downArrowKey.isPressed || Keyboard.current.sKey.isPressed)
            {
                _dragDelta.y++;
            }
            if (Keyboard.current.rightArrowKey.isPressed || Keyboard.current.dKey.isPressed)
            {
                _dragDelta.x--;
            }
            if (Keyboard.current.leftArrowKey.isPressed || Keyboard.current.aKey.isPressed)
            {
                _dragDelta.x++;
            }

            if (_dragDelta.x == 0 && _dragDelta.y == 0)
                return;

            // Normalized so diagonals are not faster, and multiplied by deltaTime for frame-rate
            // independence. Shift doubles the speed. No resolution scaling is applied. Momentum is
            // cleared on every frame a key is held.
            _dragDelta.Normalize();
            _dragDelta *= Time.deltaTime * (Keyboard.current.leftShiftKey.isPressed ? 2 : 1);
            currentDefaultInput?.On_InputKeyboardDrag(_dragDelta);
            currentDefaultInput?.Do_ClearMomentum();
        }

        /// <summary>
        /// Keeyboard zoom satisfies DragInterface, but keyboard based zoom has non-delta result.
        /// Functionally DT-resolution-independent
        /// </summary>
        private void do_CheckKeyboardZoom()
        {
            if (Keyboard.current == null)
                return;

            int zoomDelta = 0;
            // Fires once per key press, not while held. Pressing both directions in one frame
            // cancels.
            if (Keyboard.current.pageUpKey.wasPressedThisFrame ||
                Keyboard.current.numpadPlusKey.wasPressedThisFrame ||
                Keyboard.current.equalsKey.wasPressedThisFrame)
            {
                zoomDelta++;
            }
            if (Keyboard.current.pageDownKey.wasPressedThisFrame ||
                Keyboard.current.numpadMinusKey.wasPressedThisFrame ||
                Keyboard.current.minusKey.wasPressedThisFrame)
            {
                zoomDelta--;
            }

            if (zoomDelta == 0)
                return;

            // Each key press counts as two zoom steps.
            currentDefaultInput?.On_InputStepZoom(zoomDelta * 2);
        }
        #endregion

        #region Enums
        /// <summary>
        /// DISABLED is 0, so a new manager starts disabled until Start or the token sets Idle.
        /// </summary>
        public enum InputPhase
        {
            DISABLED = 0,
            Idle = 1,
            SingleTouch = 2,
            SingleDrag = 3,
            MultiTouch = 4
        }

        private enum RaycastOutcome
        {
            Miss = 0,
            /// <summary>
            /// Something was hit, but it has no TouchableEvents.
            /// </summary>
            Blocked = 1,
            Hit = 2
        }
        #endregion

    }
}
