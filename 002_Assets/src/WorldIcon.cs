/*
 * Keeps an icon bobbing to the beat and turning toward the main camera's rotation, which is cached
 * only when the camera reports a rotation change.
 */
using UnityEngine;
using MiriNor;

namespace SELTAVEL
{
    public class WorldIcon : MonoBehaviour
    {
        private readonly Vector3 minPosition = Vector3.zero;
        private readonly Vector3 maxPosition = new Vector3(0f, 0.25f, 0f);

        [SerializeField]private Transform moveTransform;
        [SerializeField]private Transform rotateTransform;

        private Vector3 cameraAngle;
        private Quaternion cameraQuaternion;

        private void OnEnable()
        {
            // Caching and snapping at once keeps a newly shown icon from swinging into place.
            on_CameraRotation(0f);
            rotateTransform.forward = cameraAngle;
            
            CameraControls.onRotationChange.AddListener(on_CameraRotation);
        }

        private void OnDisable()
        {
            CameraControls.onRotationChange.RemoveListener(on_CameraRotation);
        }

        private void on_CameraRotation(float angle)
        {
            cameraAngle = Camera.main.transform.forward;
            cameraQuaternion = Camera.main.transform.rotation;
        }

        private void Update()
        {
            moveTransform.localPosition = Vector3.Lerp(minPosition, maxPosition, RhythmManager.BounceCount);

            // Moves 5 × deltaTime of the remaining way each frame, so the turn slows as it nears
            // the cached camera rotation.
            rotateTransform.rotation = Quaternion.Lerp(rotateTransform.rotation, cameraQuaternion, 5f * Time.deltaTime);
        }
    }
}
