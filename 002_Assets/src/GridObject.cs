/*
 * Base component for objects placed on the grid. It wires its input to movement and press
 * handlers, and offers collider disabling, input hijacking and spawn and despawn animations. Start
 * connects hold to movement, press to onObjectPressed and double press to a camera focus. The
 * static Do_DisableColliders goes through every tracked instance and adds each collider's disable
 * token to one shared group. The animations squash and move the transform returned by
 * Movement.Get_MiddlePoint.
 */
using MiriNor;
using NaughtyAttributes;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace SELTAVEL
{
    public class GridObject : TrackInstances<GridObject>
    {
        #region VARIABLES

        public UnityEvent onObjectPressed { get; private set; } = new UnityEvent();

        [Header("GridObject")]
        [SerializeField]
        private GridBuilding gridBuilding;
        [SerializeField]
        protected GridObjectInput input;
        [SerializeField]
        private GridObjectMovement movement;
        [SerializeField]
        private ColliderObject[] colliderObjects;
        [SerializeField]
        private TouchableEvents[] touchableEvents;
        #endregion

        #region GETTERS
        public GridBuilding GridBuilding => gridBuilding;
        public GridObjectMovement Movement => movement;
        #endregion


        #region EVENT_FUNCTIONS

        protected virtual void Start()
        {
            // Holding the object feeds straight into movement.
            input.onHold.AddListener(movement.Do_MoveGridObject);
            input.onPressed.AddListener(on_ObjectPressed);
            input.onDoublePressed.AddListener(on_DoublePressed);
        }
        #endregion

        #region PUBLIC_FUNCTIONS

        /// <summary>
        /// Adds a token for each collider into the shared tokenGroup passed by reference; with no
        /// colliders array it does nothing.
        /// </summary>
        public void Do_DisableCollider(ref ActionTokenGroup tokenGroup)
        {
            if (colliderObjects == null)
                return;
            foreach (var colObj in colliderObjects)
            {
                colObj.disableTokenKeeper.Do_AddToken(ref tokenGroup);
            }
        }

        public void Do_HijackInput(HijackTokenGroup<ITouchable> tokenGroup)
        {
            if(tokenGroup == null)
            {
                Debug.LogError("Uh oh");
            }
            if (touchableEvents == null)
                return;
            for (int i = 0; i < touchableEvents.Length; i++)
            {
                if(touchableEvents[i] == null)
                {
                    Debug.LogError(gameObject.name);
                }
                // Each touchable gets a token in the same hijack group.
                touchableEvents[i].hijackInput.Do_AddToken(tokenGroup);
            }
        }

        [Button("Spawn animation", EButtonEnableMode.Always)]
        public void Do_SpawnAnimation()
        {
            Action onComplete = () =>
            {
                StartCoroutine(Coroutines.InvokeAction(0.2f, () =>
                {
                    Do_SpawnAnimation(null);
                }));
            };
            Do_DespawnAnimation(onComplete);
        }

        /// <summary>
        /// Over 0.5 seconds, flattens Y scale from 1 to 0 and sinks local y to -1, then calls
        /// onComplete.
        /// </summary>
        public void Do_DespawnAnimation(Action onComplete)
        {
            Transform focusedTransform = Movement.Get_MiddlePoint();
            Vector3 localPosition = focusedTransform.localPosition;

            StartCoroutine(Coroutines.RoutineBlocksLerp(0.5f, EaseType.ParamCurve_4, CalculateType.Local, onComplete, 
                new Vector3RoutineBlock((Vector3 v3) =>
                {
                    focusedTransform.localScale = v3;
                }, Vector3.one, new Vector3(1f, 0f, 1f)),

                new Vector3RoutineBlock((Vector3 v3)=>
                {
                    focusedTransform.localPosition = v3;
                }, localPosition, new Vector3(localPosition.x, -1, localPosition.z))
                ));
        }

        /// <summary>
        /// Queues four steps totalling 0.8 seconds. First, 0.4 s rising from flat at y -1 to a
        /// stretched (0.8,1.2,0.8) at y 2. Then 0.1 s dropping to y 0, 0.1 s squashing to
        /// (1.05,0.8,1.05), and 0.2 s settling to scale one.
        /// </summary>
        public void Do_SpawnAnimation(Action onComplete)
        {
            Transform focusedTransform = Movement.Get_MiddlePoint();
            Vector3 localPosition = focusedTransform.localPosition;

            Coroutines.RoutineQueue(0f, onComplete,
                Coroutines.RoutineBlocksLerp(0.4f, EaseType.ParamCurve_5, CalculateType.World, null,
                    new Vector3RoutineBlock((Vector3 v3) =>
                    {
                        focusedTransform.localScale = v3;
                    }, new Vector3(1f, 0f, 1f), new Vector3(0.8f, 1.2f, 0.8f)),
                    new Vector3RoutineBlock((Vector3 v3) =>
                    {
                        focusedTransform.localPosition = v3;
                    }, new Vector3(localPosition.x, -1f, localPosition.z), new Vector3(localPosition.x, 2f, localPosition.z))),
                Coroutines.LocalPositionLerp(focusedTransform, new Vector3(localPosition.x, 2f, localPosition.z), new Vector3(localPosition.x, 0, localPosition.z), 0.1f, EaseType.ParamCurve_4, CalculateType.Local, null),
                Coroutines.LocalScaleLerp(focusedTransform, new Vector3(0.8f, 1.2f, 0.8f),new Vector3(1.05f, 0.8f, 1.05f), 0.1f, EaseType.ParamCurve_5, CalculateType.Local, null),
                Coroutines.LocalScaleLerp(focusedTransform, new Vector3(1.05f, 0.8f, 1.05f), Vector3.one, 0.2f, EaseType.ParamCurve_3, CalculateType.Local, null)
                );
        }
        #endregion

        #region ACTION_FUNCTIONS

        protected virtual void on_ObjectPressed()
        {
            onObjectPressed?.Invoke();
        }

        protected virtual void on_DoublePressed()
        {
            // Double press focuses the camera on the middle point at zoom 0.8.
            CameraControls.Instance.Do_LookAtTransform(Movement.Get_MiddlePoint(), zoomPercentage: 0.8f, timeMultiplier: 1f, reachedTransformCallback: null);
        }
        #endregion

        #region STATIC_FUNCTIONS

        /// <summary>
        /// Disables the colliders on all GridObjects
        /// </summary>
        /// <param name="tokenGroup"></param>
        public static void Do_DisableColliders(ref ActionTokenGroup tokenGroup)
        {
            // Creates the group when null, so a caller can pass null and get the filled group back
            // through the ref.
            if(tokenGroup == null)
            {
                tokenGroup = new ActionTokenGroup();
            }

            foreach(var gridObject in _instanceList)
            {
                gridObject.Do_DisableCollider(ref tokenGroup);
            }
        }
        #endregion
    }
}
