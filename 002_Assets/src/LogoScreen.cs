/*
 * Shows the logo screen once per application run, then fades the logo and the backdrop out and
 * deactivates itself. After minVisibilityTime a click skips ahead; otherwise the fade starts at
 * maxVisibilityTime. With the defaults of 1 and 6, clicks count from 1 s to 6 s.
 */
using System.Collections;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class LogoScreen : MonoBehaviour
    {
        [Space]
        [SerializeField] private CanvasGroup logoGroup;
        [SerializeField] private CanvasGroup backGroup;
        [SerializeField] private float minVisibilityTime = 1;
        [SerializeField] private float maxVisibilityTime = 6;
        /// <summary>
        /// Static, so it survives scene reloads, and every later Start hides the screen at once.
        /// </summary>
        static bool hasSeenLogos;
        void Start()
        {
            if (hasSeenLogos)
            {
                gameObject.SetActive(false);
                return;
            }

            hasSeenLogos = true;
            StartCoroutine(routine_LogoScreen());
        }

        private void do_FadeOut()
        {
            // This also stops routine_LogoScreen, which is how a click ends its loop; the fade
            // chain starts after that.
            StopAllCoroutines();
            // The logo fades over 0.3 s, then the back group over 0.1 s, and then the object is
            // deactivated.
            do_Fade(logoGroup, 0.3f, () => { do_Fade(backGroup, 0.1f, () => { gameObject.SetActive(false); }); });
        }

        private void do_Fade(CanvasGroup group, float time, System.Action onComplete)
        {
            StartCoroutine(Coroutines.FloatLerp(f => group.alpha = f, 1, 0, time, EaseType.Linear, onComplete: onComplete));
        }

        IEnumerator routine_LogoScreen()
        {
            // Time that the logo screen should be visible
            yield return new WaitForSeconds(minVisibilityTime);

            var timer = 0f;
            while (timer < maxVisibilityTime - minVisibilityTime)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    do_FadeOut();
                }

                timer += Time.deltaTime;
                yield return null;
            }

            do_FadeOut();

        }
    }
}
