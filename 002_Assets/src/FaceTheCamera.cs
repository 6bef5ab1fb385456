/*
 * Turns an object so its forward axis matches the camera's forward direction. The chosen behaviour
 * decides when this happens. OnCameraRotate listens to the camera rotation event between OnEnable
 * and OnDisable and faces the camera once on enable. Update faces the camera every frame, and NONE
 * leaves it to explicit calls.
 */
using MiriNor;
using NaughtyAttributes;
using UnityEngine;

namespace SELTAVEL
{
    public class FaceTheCamera : MonoBehaviour, IRotatable
    {
        [SerializeField] private Behaviour behaviour = Behaviour.OnCameraRotate;
        public enum Behaviour
        {
            NONE = 0,
            OnCameraRotate,
            Update
        }

        protected virtual void OnEnable()
        {
            if (behaviour == Behaviour.NONE)
                return;
            else if (behaviour == Behaviour.Update)
                return;
            else if (behaviour == Behaviour.OnCameraRotate)
            {
                // Only subscribe if there is also Singleton in the scene!
                if (CameraControls.Instance == null)
                    return;
                CameraControls.onRotationChange.AddListener(on_CameraRotation);
                Do_FaceCamera();
                return;
            }
        }
        protected virtual void OnDisable()
        {
            if (behaviour == Behaviour.NONE)
                return;
            else if (behaviour == Behaviour.Update)
                return;
            else if (behaviour == Behaviour.OnCameraRotate)
            {
                // Only remove if there is also Singleton in the scene!
                if (CameraControls.Instance == null)
                    return;
                CameraControls.onRotationChange.RemoveListener(on_CameraRotation);
                return;
            }
        }

        private void Update()
        {
            // Without a camera singleton the Update mode does nothing.
            if (behaviour != Behaviour.Update || CameraControls.Instance == null)
                return;
            Do_FaceCamera();
        }

        [ContextMenu("Face camera"), Button("Face camera")]
        public void Do_FaceCamera()
        {
            // Copies the camera's direction instead of aiming at the camera's position, so every
            // such object stays parallel to the view.
            transform.forward = CameraControls.Instance.Get_CameraForward();
        }

        /// <summary>
        /// The rotation argument is not needed because the camera direction is read directly.
        /// </summary>
        public void On_Rotate(int rotation)
        {
            Do_FaceCamera();
        }
        private void on_CameraRotation(float angle)
        {
            Do_FaceCamera();
        }
    }
}
