/*
 * Deactivates its object whenever it is enabled while the screenshot UI camera's object is active.
 */
using UnityEngine;

namespace SELTAVEL
{
    public class Computer_DisableWhileScreenshotting : MonoBehaviour
    {
        private void OnEnable()
        {
            if (ScreenshotCamera_UI.Instance.gameObject.activeSelf)
                gameObject.SetActive(false);
        }
    }
}
