/*
 * Caches the sibling CameraControls component, which RequireComponent guarantees is present, in
 * Awake.
 */
using UnityEngine;

namespace MiriNor
{
    [RequireComponent (typeof(CameraControls))]
    public class CameraInput : MonoBehaviour
    {
        CameraControls cameraControls;

        void Awake()
        {
            cameraControls = GetComponent<CameraControls>();
        }
    }
}
