/*
 * Controls the news button. After asking NewsManager, it hides or shows the button, and when there
 * is new news it runs a bounce animation on a marker. Pressing the button stops the marker, opens
 * the news window and disables the button until that window's object is destroyed.
 */
using System.Collections;
using MiriNor;
using UnityEngine;
using UnityEngine.Serialization;

namespace SELTAVEL
{
    public class NewsPopup : MonoBehaviour
    {
        [SerializeField] bool autoCheckNews;
        [SerializeField] bool disableOnNoNews = true;
        [SerializeField] MH_Button newsButton;
        [SerializeField] RectTransform newNewsAnimation;
        GameObject windowObject;

        const float minScale = 0.8f;
        const float maxScale = 1f;
        const float minPosition = 0;
        const float maxPosition = 12;
        Coroutine animation;

        void Awake()
        {
            newsButton.onInteracted.AddListener(on_NewsButton);
            // Until the check finishes, the button is shown only when disableOnNoNews is false.
            newsButton.gameObject.SetActive(!disableOnNoNews);
            newNewsAnimation.gameObject.SetActive(false);
        }

        void Start()
        {
            if (autoCheckNews) Do_CheckNews();
        }

        public async void Do_CheckNews()
        {
            bool hasNews = await NewsManager.Get_HasNews();

            if (!hasNews)
            {
                // With disableOnNoNews false, the button stays visible even when there is no news.
                if (disableOnNoNews) newsButton.gameObject.SetActive(false);
                newNewsAnimation.gameObject.SetActive(false);
                if (animation != null) StopCoroutine(animation);
                return;
            }

            newsButton.gameObject.SetActive(true);

            // Only reached when there is news; the marker animation starts only if some of that
            // news is new.
            var hasNewNews = await NewsManager.Get_HasNewNews();

            if (!hasNewNews)
            {
                return;
            }

            newNewsAnimation.gameObject.SetActive(true);
            animation = StartCoroutine(routine_Animation());
        }

        void on_NewsButton()
        {
            if (animation != null) StopCoroutine(animation);
            newNewsAnimation.gameObject.SetActive(false);
            Window_News window = Singleton<WindowManager>.Instance.Do_AddWindow<Window_News>();
            windowObject = window.gameObject;

            // StartCoroutine needs an active object, so when this one is inactive the button stays
            // enabled.
            if (gameObject.activeInHierarchy) StartCoroutine(routine_CheckWindow());
        }
        IEnumerator routine_Animation()
        {
            var scale = Vector3.one;
            var position = Vector2.zero;

            while (true)
            {
                // Mathf.Lerp clamps its factor to 0..1, so a BounceCount of 0.5 gives a scale of
                // 0.9 and a y offset of 6.
                scale.x = Mathf.Lerp(minScale, maxScale, RhythmManager.BounceCount);
                scale.y = scale.x;

                newNewsAnimation.localScale = scale;

                position.y = Mathf.Lerp(minPosition, maxPosition, RhythmManager.BounceCount);
                newNewsAnimation.anchoredPosition = position;
                yield return null;
            }
        }

        IEnumerator routine_CheckWindow()
        {
            newsButton.Do_SetInputEnabled(false);
            while (true)
            {
                // Destroyed Unity objects compare equal to null, which ends the wait.
                if (windowObject == null) break;
                yield return null;
            }
            newsButton.Do_SetInputEnabled(true);
        }
    }
}
