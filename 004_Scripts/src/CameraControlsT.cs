/*
 * Abstract singleton base for a top-down camera rig. It keeps a logical state of ground position,
 * zoom percentage and rotation step, and writes that state onto nested drag, rotate and zoom
 * transforms. Touch and keyboard callbacks turn screen deltas into world-space moves and record
 * recent deltas in queues. Those queues are averaged into momentum when multi-touch ends or input
 * goes idle. Look-at, rotation and momentum run as async loops, and each one replaces its cancel
 * token before starting so that an older run stops. do_SetTransformValues is where the position is
 * clamped into bounds and pushed to the transforms, and static events report position, distance
 * and rotation changes.
 */
using MiriNor;
using NaughtyAttributes;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace MiriNor
{
    /// <summary>
    /// Execution order -1 makes Unity run this component's Awake and Update before scripts at the
    /// default order 0.
    /// </summary>
    [DefaultExecutionOrder(-1)]
    public abstract class CameraControlsT<T> : Singleton<T>, IDefaultInput where T : MonoBehaviour
    {
        /// <summary>
        /// These events are static, so each closed CameraControlsT&lt;T&gt; type has one set of
        /// them, and listeners stay registered after an instance is destroyed.
        /// </summary>
        public static UnityEvent<Vector2> onPositionChange { get; private set; } = new UnityEvent<Vector2>();
        public static UnityEvent<float> onDistanceChange { get; private set; } = new UnityEvent<float>();
        public static UnityEvent<float> onRotationChange { get; private set; } = new UnityEvent<float>();

        /// <summary>
        /// While this keeper holds any token, do_PlayDragMomentum returns at once. Every token
        /// change cancels running drag momentum and clears both queues.
        /// </summary>
        public ActionTokenKeeper disableDragMomentum { get; private set; }

        [SerializeField] protected bool subscribeToInputManager = true;

        [Space]
        [SerializeField][HideIf("hideParameters")] protected bool canRotate = true;
        /// <summary>
        /// Awake divides 360 by this value, so 4 steps give 90 degrees per step.
        /// </summary>
        [SerializeField][HideIf("hideParameters")] protected int rotationSteps = 4;
        [SerializeField][HideIf("hideParameters")] protected float rotateTime = 0.5f;

        [Space]
        [SerializeField][HideIf("hideParameters")] protected Vector2 minPosition = new Vector2(-100f, -100f);
        [SerializeField][HideIf("hideParameters")] protected Vector2 maxPosition = new Vector2(100f, 100f);
        [SerializeField][HideIf("hideParameters")] protected float dragKeyboardMultiplier = 2f;
        [SerializeField][HideIf("hideParameters")] protected float dragTouchMultiplierX = .65f;
        /// <summary>
        /// Vertical touch drag uses a different factor depending on the sign of y.
        /// </summary>
        [SerializeField][HideIf("hideParameters")] protected float dragTouchMultiplierPositiveY = .5f;
        [SerializeField][HideIf("hideParameters")] protected float dragTouchMultiplierNegativeY = 1f;
        [SerializeField][HideIf("hideParameters")] protected float dragMomentumTime = 3f;
        [SerializeField][HideIf("hideParameters")] protected float dragMomentumMultiplier = .6f;
        /// <summary>
        /// This cap also limits the zoom momentum queue.
        /// </summary>
        [SerializeField][HideIf("hideParameters")] protected int dragMomentumMaxLength = 10;

        [Space]
        [SerializeField][HideIf("hideParameters")] protected float maxZoomDistance = -100;
        [SerializeField][HideIf("hideParameters")] protected float minZoomDistance = -20;
        [SerializeField][HideIf("hideParameters")] protected int zoomStepCount = 10;
        [SerializeField][HideIf("hideParameters")] protected float zoomSmoothStrength = 30f;
        [SerializeField][HideIf("hideParameters")] protected float zoomMomentumTime = 2f;
        [SerializeField][HideIf("hideParameters")] protected float zoomMomentumMultiplier = 10f;
        [SerializeField][HideIf("hideParameters")] protected AnimationCurve zoomCurve = new AnimationCurve();
        
        [Space]
        [SerializeField][HideIf("hideParameters")] protected float lookAtTimePerMeter = .03f;
        [SerializeField][HideIf("hideParameters")] protected float lookAtMaxTime = 3f;
        [SerializeField][HideIf("hideParameters")] protected float lookAtMinTime = .5f;

        /// <summary>
        /// This offset is added to every step angle, so rotation 0 sits at angleOffset degrees.
        /// </summary>
        [SerializeField][HideIf("hideParameters")] protected float angleOffset = 0;

        [Space]
        [SerializeField][HideIf("hideReferences")] protected Transform dragTransform;
        [SerializeField][HideIf("hideReferences")] protected Transform rotateTransform;
        [SerializeField][HideIf("hideReferences")] protected Transform tiltTransform;
        [SerializeField][HideIf("hideReferences")] protected Transform zoomTransform;

        [SerializeField][HideIf("hideReferences")] protected Camera camera;

        [SerializeField] protected bool hideParameters = false;
        [SerializeField] protected bool hideReferences = false;
        [SerializeField] protected bool ignoreInput = false;

        /// <summary>
        /// This is the ground position, where the y component holds the world/local z coordinate.
        /// </summary>
        protected Vector2 cameraPosition = new Vector2(0f, 0f);
        /// <summary>
        /// The smooth, step and bounds paths clamp this value to the range 0..1.
        /// </summary>
        protected float cameraZoomPercentage = 0.6f;
        protected float cameraDistance = 0;
        /// <summary>
        /// This is the target step index. Do_RotateCamera wraps it into 0..rotationSteps-1.
        /// </summary>
        protected int cameraRotation = 0;

        protected float rotationAngleStep = 0;

        /// <summary>
        /// Each queue holds the most recent input deltas, trimmed to dragMomentumMaxLength, and is
        /// emptied when momentum plays.
        /// </summary>
        protected Queue<Vector2> dragMomentumQueue = new Queue<Vector2>();
        protected Queue<float> zoomMomentumQueue = new Queue<float>();

        /// <summary>
        /// Each async run captures its own token in a local variable. Replacing the field therefore
        /// lets a new run start without the old cancellation reaching it.
        /// </summary>
        protected AwaitableCancelToken lookAtCancelToken = new AwaitableCancelToken();
        protected AwaitableCancelToken rotateCancelToken = new AwaitableCancelToken();
        protected AwaitableCancelToken dragMomentumCancelToken = new AwaitableCancelToken();
        protected AwaitableCancelToken zoomMomentumCancelToken = new AwaitableCancelToken();

        /// <summary>
        /// This flag is false while a look-at is still gliding and true once tracking starts. Only
        /// in that later phase does input stop the look-at.
        /// </summary>
        protected bool canInteruptLooking = false;

        protected override void Awake()
        {
            base.Awake();
            // rotationAngleStep must be set before do_SetRotation below, which multiplies by it.
            rotationAngleStep = 360f / rotationSteps;
            disableDragMomentum = new ActionTokenKeeper( on_DisableDragMomentumTokenChange );

            // The instant rotation puts rotateTransform at angleOffset. do_SetZoomDistance then
            // applies the default 0.6 zoom and clamps the position.
            do_SetRotation( 0, true );
            do_SetZoomDistance();
        }

        /// <summary>
        /// When enabled, this passes itself to InputManager as the default input receiver.
        /// </summary>
        void Start()
        {
            if ( subscribeToInputManager == true )
                InputManager.Instance.Do_SetDefaultInput( this );
        }

        /// <summary>
        /// All four async loops are cancelled so they no longer write to this rig's transforms
        /// after it is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            lookAtCancelToken?.Do_Cancel();
            rotateCancelToken?.Do_Cancel();
            dragMomentumCancelToken?.Do_Cancel();
            zoomMomentumCancelToken?.Do_Cancel();
        }

        /// <summary>
        /// Draws the position bounds and the zoom range as a line between the min and max distance
        /// points, in the space of zoomTransform's parent.
        /// </summary>
        protected virtual void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.orange;
            FrankGizmos.Do_DrawSquare( minPosition, maxPosition - minPosition, .1f, .1f );

            var parent = zoomTransform.parent;
            Vector3 position = new Vector3( 0, 0, minZoomDistance );
            position = parent.TransformPoint( position );
            Gizmos.DrawWireSphere( position, .5f );

            Vector3 position2 = new Vector3( 0, 0, maxZoomDistance );
            position2 = parent.TransformPoint( position2 );
            Gizmos.DrawWireSphere( position2, .5f );

            Gizmos.DrawLine( position, position2 );
        }

        protected virtual void Update()
        {
            // Only the rotate key is polled here. Drag and zoom arrive through the On_Input
            // callbacks.
            do_CheckKeyboardInput();
        }

        public float Get_CameraDistance()
        {
            return cameraDistance;
        }

        public float Get_ZoomPercentage()
        {
            return cameraZoomPercentage;
        }

        public Vector2 Get_CameraPosition()
        {
            return cameraPosition;
        }

        public int Get_CameraRotation()
        {
            return cameraRotation;
        }

        /// <summary>
        /// This returns the current, possibly mid-animation yaw, while Get_CameraRotation returns
        /// the target step.
        /// </summary>
        public float Get_CameraEulerAngle()
        {
            return rotateTransform.localEulerAngles.y;
        }

        public Vector3 Get_ActualCameraPosition()
        {
            return camera.transform.position;
        }

        public Vector3 Get_WorldToViewportPoint( Vector3 position )
        {
            return camera.WorldToViewportPoint( position );
        }

        /// <summary>
        /// With a curve that returns its input, 0.6 gives Lerp(-100, -20, 0.6) = -52 for the
        /// default distances.
        /// </summary>
        public float Get_ZoomDistance( float zoomPercentage )
        {
            return Mathf.Lerp( maxZoomDistance, minZoomDistance, zoomCurve.Evaluate( zoomPercentage ) );
        }

        public Vector3 Get_CameraForward()
        {
            return camera.transform.forward;
        }

        /// <summary>
        /// Applies all three values together. The rotation snaps instantly and cancels any running
        /// rotation animation.
        /// </summary>
        public virtual void Do_SetCamera( Vector2 position, float zoomPercentage, int rotation )
        {
            cameraPosition = position;
            cameraZoomPercentage = zoomPercentage;
            cameraDistance = Get_ZoomDistance( zoomPercentage );

            do_SetTransformValues();
            do_SetRotation( rotation, true );

            onDistanceChange?.Invoke( cameraDistance );
            onPositionChange?.Invoke( position );
        }

        public virtual void Do_SnapFocus( Transform transform, float? zoomPercentage )
        {
            // Only the target's x and z are used. A null zoomPercentage keeps the current zoom.
            var position = transform.position;
            cameraPosition = new Vector2( position.x, position.z );
            if ( zoomPercentage.HasValue )
                cameraZoomPercentage = zoomPercentage.Value;
            do_SetZoomDistance();
        }

        public virtual void Do_SnapRotation( int rotation )
        {
            // Only the drag queue is cleared, so zoom momentum input is kept.
            dragMomentumQueue.Clear();
            do_SetRotation( rotation, true );
        }

        public virtual void Do_SetCameraBounds(Vector2 minBounds, Vector2 maxBounds, Vector2 startPosition, float startZoom )
        {
            // Taking the per-axis min and max accepts corners in any order. For example, (10, -5)
            // and (-10, 5) give min (-10, -5) and max (10, 5).
            minPosition = new Vector2(Mathf.Min( minBounds.x, maxBounds.x ), Mathf.Min( minBounds.y, maxBounds.y ));
            maxPosition = new Vector2(Mathf.Max( minBounds.x, maxBounds.x ), Mathf.Max( minBounds.y, maxBounds.y ));

            cameraPosition = startPosition;
            cameraZoomPercentage = Mathf.Clamp01( startZoom );
            cameraDistance = Get_ZoomDistance( cameraZoomPercentage );

            Do_ClearMomentum();
            do_SetTransformValues();
        }

        public virtual void Do_SetCameraBounds(Vector2 minBounds, Vector2 maxBounds)
        {
            minPosition = new Vector2(Mathf.Min( minBounds.x, maxBounds.x ), Mathf.Min( minBounds.y, maxBounds.y ));
            maxPosition = new Vector2(Mathf.Max( minBounds.x, maxBounds.x ), Mathf.Max( minBounds.y, maxBounds.y ));

            // The current position is kept but re-clamped into the new bounds.
            do_SetTransformValues();
        }

        /// <summary>
        /// Cancels any previous look-at, then glides position and zoom toward the target,
        /// re-reading its position each step so a moving target is followed. After arrival it fires
        /// the callback and, if keepTracking is set, follows the target every frame until
        /// cancelled. A target destroyed mid-glide cancels the run, so the callback is not invoked.
        /// </summary>
        public virtual async void Do_LookAtTransform( Transform transform, float? zoomPercentage = null, float timeMultiplier = 1f, EaseType moveEaseType = EaseType.EaseInOut, CalculateType moveCalcType = CalculateType.Cubic, Action reachedTransformCallback = null, bool keepTracking = true )
        {
            lookAtCancelToken.Do_Cancel();
            lookAtCancelToken = new AwaitableCancelToken();
            var cancelToken = lookAtCancelToken;
            canInteruptLooking = false;

            Vector2 startPosition = cameraPosition;
            float startZoom = cameraZoomPercentage;
            float endZoom = zoomPercentage ?? startZoom;

            Vector3 transformPosition = transform.position;
            Vector2 targetPosition = new Vector2(transformPosition.x, transformPosition.z);
            // For example, 50 m at 0.03 s/m gives 1.5 s. 200 m gives 6 s, which is clamped to 3 s.
            // The result is then scaled by timeMultiplier.
            var time = Mathf.Clamp( Vector2.Distance( startPosition, targetPosition ) * lookAtTimePerMeter, lookAtMinTime, lookAtMaxTime ) * timeMultiplier;

            FrankMath.CalcMethod( moveEaseType, moveCalcType );

            // Queued deltas are dropped so they cannot replay as momentum once the look-at ends.
            Do_ClearMomentum();

            await Awaitables.Do_Lerp( ( float lerp ) =>
            {
                if ( transform == null )
                {
                    cancelToken.Do_Cancel();
                    return;
                }

                transformPosition = transform.position;
                targetPosition = new Vector2( transformPosition.x, transformPosition.z );

                cameraPosition = Vector2.Lerp( startPosition, targetPosition, lerp );
                onPositionChange?.Invoke( cameraPosition );

                cameraZoomPercentage = Mathf.Lerp( startZoom, endZoom, lerp );
                do_SetZoomDistance();
            }, time, moveEaseType, moveCalcType, cancelToken );

            if ( cancelToken.Get_IsCancelled() )
                return;

            reachedTransformCallback?.Invoke();

            // From here on, touch, keyboard or zoom input can end tracking through Do_StopLooking.
            canInteruptLooking = true;

            if ( keepTracking == false )
                return;           

            // Tracking snaps straight to the target without lerping. It ends when the target is
            // destroyed or the token is cancelled by a new look-at, Do_StopLooking or OnDestroy.
            do
            {
                if ( transform == null )
                    break;

                transformPosition = transform.position;
                cameraPosition = new Vector2( transformPosition.x, transformPosition.z );
                do_SetTransformValues();

                await Awaitable.NextFrameAsync();
            }
            while ( cancelToken.Get_IsCancelled() == false );
        }

        public virtual void Do_StopLooking()
        {
            // During the glide phase this call is ignored, so only tracking can be interrupted.
            if ( canInteruptLooking == false )
                return;

            canInteruptLooking = false;
            lookAtCancelToken.Do_Cancel();
        }

        public virtual void Do_ClearMomentum()
        {
            dragMomentumQueue.Clear();
            zoomMomentumQueue.Clear();
        }

        /// <summary>
        /// NaughtyAttributes shows this as an inspector button. It advances one step and wraps, so
        /// with 4 steps rotation 3 becomes 0.
        /// </summary>
        [Button( "Turn camera", EButtonEnableMode.Always )]
        public virtual void Do_RotateCamera()
        {
            dragMomentumQueue.Clear();
            var newRotation = ( cameraRotation + 1 ) % rotationSteps;
            do_SetRotation( newRotation, false );
        }

        public virtual void On_InputPhaseChanged( InputManager.InputPhase oldPhase, InputManager.InputPhase newPhase )
        {
            if ( ignoreInput == true )
                return;

            // Going from multi-touch straight to idle triggers both zoom momentum and drag
            // momentum in one call.
            if ( oldPhase == InputManager.InputPhase.MultiTouch )
                do_PlayZoomMomentum();
            if ( newPhase == InputManager.InputPhase.Idle )
                do_PlayDragMomentum();
        }

        public virtual void On_InputTouchDrag( Vector2 delta )
        {
            if ( ignoreInput == true )
                return;

            if ( canInteruptLooking == true )
                Do_StopLooking();

            delta.x *= dragTouchMultiplierX;
            // For example, delta (10, -4) becomes (6.5, -4), and (10, 4) becomes (6.5, 2), with
            // the default multipliers.
            delta.y *= ( delta.y > 0f ) ? dragTouchMultiplierPositiveY : dragTouchMultiplierNegativeY;
            delta = get_RotatedDragDelta( delta );

            dragMomentumQueue.Enqueue( delta );
            // The oldest deltas are dropped so momentum averages only the latest
            // dragMomentumMaxLength samples.
            while ( dragMomentumQueue.Count > dragMomentumMaxLength )
                dragMomentumQueue.Dequeue();

            // Fresh input stops any momentum still playing from an earlier gesture.
            dragMomentumCancelToken.Do_Cancel();
            do_Drag( delta );
        }

        public virtual void On_InputKeyboardDrag( Vector2 delta )
        {
            if ( ignoreInput == true )
                return;

            if ( canInteruptLooking == true )
                Do_StopLooking();

            delta = delta * dragKeyboardMultiplier;
            // Keyboard deltas are not queued, so no momentum follows a key release.
            delta = get_RotatedDragDelta( delta );

            dragMomentumCancelToken.Do_Cancel();
            do_Drag( delta );
        }

        public virtual void On_InputTouchZoom( float delta )
        {
            if ( ignoreInput == true )
                return;

            if ( canInteruptLooking == true )
                Do_StopLooking();

            zoomMomentumQueue.Enqueue( delta );
            while ( zoomMomentumQueue.Count > dragMomentumMaxLength )
                zoomMomentumQueue.Dequeue();

            zoomMomentumCancelToken.Do_Cancel();
            // The raw delta is queued for momentum, while the applied zoom uses the delta scaled
            // by zoomSmoothStrength.
            do_SmoothZoom( delta * zoomSmoothStrength );
        }

        public virtual void On_InputStepZoom( int delta )
        {
            if ( ignoreInput == true )
                return;

            if ( canInteruptLooking == true )
                Do_StopLooking();

            zoomMomentumCancelToken.Do_Cancel();
            do_StepZoom( delta );
        }

        /// <summary>
        /// Rotates the screen delta about y by the rig's current yaw, so it follows the view. At
        /// yaw 90, delta (0, 1) becomes (1, 0).
        /// </summary>
        protected virtual Vector2 get_RotatedDragDelta( Vector2 delta )
        {
            var rotation = Quaternion.Euler( new Vector3( 0, rotateTransform.localEulerAngles.y, 0 ) );
            var rotatedDelta = rotation * new Vector3( delta.x, 0, delta.y );
            return new Vector2( rotatedDelta.x, rotatedDelta.z );
        }

        protected virtual void do_Drag( Vector2 dragDelta )
        {
            // The delta is scaled by zoomTransform's world height, so the same gesture moves
            // farther when zoomed out. It is subtracted, so the camera moves opposite to the
            // delta.
            cameraPosition -= ( dragDelta * zoomTransform.position.y );
            do_SetTransformValues();
            onPositionChange?.Invoke( cameraPosition );
        }

        protected virtual void do_SmoothZoom( float delta )
        {
            // The delta is taken relative to the zoom range length. With -20 and -100 the length
            // is 80, so a delta of 8 adds 0.1 zoom.
            var zoomCenter = Mathf.Abs( minZoomDistance - maxZoomDistance );
            var percentage = delta / zoomCenter;

            cameraZoomPercentage = Mathf.Clamp01( cameraZoomPercentage + percentage );

            do_SetZoomDistance();
        }

        protected virtual void do_StepZoom( int delta )
        {
            // With zoomStepCount 10, a delta of 1 adds 0.1, clamped to 0..1.
            var percentage = (float)delta / zoomStepCount;
            cameraZoomPercentage = Mathf.Clamp01( cameraZoomPercentage + percentage );
            do_SetZoomDistance();
        }

        protected virtual void do_SetZoomDistance()
        {
            cameraDistance = Get_ZoomDistance( cameraZoomPercentage );
            do_SetTransformValues();
            onDistanceChange?.Invoke( cameraDistance );
        }

        /// <summary>
        /// The target step is stored immediately, even when animating, and the previous rotation
        /// animation is cancelled on both paths. Animation starts from the current yaw rather than
        /// from the previous target.
        /// </summary>
        protected virtual async void do_SetRotation( int rotation, bool instant )
        {
            rotateCancelToken.Do_Cancel();
            rotateCancelToken = new AwaitableCancelToken();
            var cancelToken = rotateCancelToken;

            cameraRotation = rotation;
            var fromAngle = rotateTransform.localEulerAngles.y;
            // For example, offset 0 with 90-degree steps turns rotation 3 into 270 degrees.
            var toAngle = angleOffset + rotation * rotationAngleStep;

            if ( instant == true )
            {
                rotateTransform.localEulerAngles = new Vector3( 0, toAngle, 0 );
                onRotationChange?.Invoke( toAngle );
                return;
            }

            await Awaitables.Do_AngleLerp( ( float angle ) =>
            {
                rotateTransform.localEulerAngles = new Vector3( 0, angle, 0 );
                onRotationChange?.Invoke( angle );
            }, fromAngle, toAngle, rotateTime, EaseType.EaseInOut, CalculateType.Cubic, cancelToken );
        }

        protected virtual void do_SetTransformValues()
        {
            // The position is clamped per axis, dragTransform keeps its own local y, and
            // zoomTransform sits on its local z axis.
            cameraPosition = new Vector2( Mathf.Clamp( cameraPosition.x, minPosition.x, maxPosition.x ), Mathf.Clamp( cameraPosition.y, minPosition.y, maxPosition.y ) );
            dragTransform.localPosition = new Vector3( cameraPosition.x, dragTransform.localPosition.y, cameraPosition.y );
            zoomTransform.localPosition = new Vector3( 0, 0, cameraDistance );
        }

        /// <summary>
        /// Averages the queued deltas, scales them by dragMomentumMultiplier, and feeds the result
        /// to do_Drag, easing to zero over dragMomentumTime. For example, (2, 0) and (4, 0) average
        /// to (3, 0), then ×0.6 gives (1.8, 0).
        /// </summary>
        protected virtual async void do_PlayDragMomentum()
        {
            if ( disableDragMomentum.Get_HasTokens() == true )
                return;

            dragMomentumCancelToken.Do_Cancel();
            // The token is replaced before the empty check, so calling with an empty queue still
            // stops running momentum.
            dragMomentumCancelToken = new AwaitableCancelToken();
            if ( dragMomentumQueue.Count == 0 )
                return;

            var cancel = dragMomentumCancelToken;

            var momentum = Vector2.zero;
            var nextMomentum = Vector2.zero;

            int count = dragMomentumQueue.Count;
            while ( dragMomentumQueue.Count != 0 )
                momentum += dragMomentumQueue.Dequeue();

            momentum = momentum / count;
            momentum *= dragMomentumMultiplier;

            await Awaitables.Do_Lerp( ( lerp ) =>
            {
                do_Drag( Vector2.Lerp( momentum, nextMomentum, lerp ) );
            }, dragMomentumTime, EaseType.EaseOut, CalculateType.Expo, cancel );
        }

        /// <summary>
        /// Works like drag momentum but through do_SmoothZoom, and it is not gated by
        /// disableDragMomentum.
        /// </summary>
        protected virtual async void do_PlayZoomMomentum()
        {
            zoomMomentumCancelToken.Do_Cancel();
            zoomMomentumCancelToken = new AwaitableCancelToken();
            if ( zoomMomentumQueue.Count == 0 )
                return;

            var cancel = zoomMomentumCancelToken;

            float momentum = 0;
            float nextMomentum = 0;

            int count = zoomMomentumQueue.Count;
            while ( zoomMomentumQueue.Count != 0 )
                momentum += zoomMomentumQueue.Dequeue();

            momentum = momentum / count;
            momentum *= zoomMomentumMultiplier;

            await Awaitables.Do_Lerp( ( lerp ) =>
            {
                do_SmoothZoom( Mathf.Lerp( momentum, nextMomentum, lerp ) );
            }, zoomMomentumTime, EaseType.EaseOut, CalculateType.Expo, cancel );
        }

        protected virtual void do_CheckKeyboardInput()
        {
            if ( ignoreInput == true )
                return;

            if ( canRotate == false )
                return;

            // The InputManager phase is consulted only when this rig subscribed to it.
            if ( subscribeToInputManager == true && InputManager.Instance.Get_CurrentInputPhase() == InputManager.InputPhase.DISABLED )
                return;

            // The null-conditional skips the check when no keyboard is present.
            if ( UnityEngine.InputSystem.Keyboard.current?.rKey.wasPressedThisFrame == true )
                Do_RotateCamera();
        }

        protected virtual void on_DisableDragMomentumTokenChange( bool isDisabled )
        {
            // The flag's value is not read. Any token change cancels drag momentum and clears both
            // queues.
            dragMomentumCancelToken.Do_Cancel();
            Do_ClearMomentum();
        }
    }
}
