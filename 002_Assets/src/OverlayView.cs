/*
 * Caches the CanvasGroup that RequireComponent guarantees on this object, looking it up once in
 * Awake.
 */
using UnityEngine;

namespace SELTAVEL
{
    [RequireComponent(typeof(CanvasGroup))]
    public class OverlayView : MonoBehaviour
    {
        private CanvasGroup canvasGroup = null;

        private void Awake()
        {
            this.canvasGroup = GetComponent<CanvasGroup>();
        }
    }
}
