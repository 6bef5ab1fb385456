/*
 * Holds the player's saved level and plays a level-up panel that slides and fades in, fills a bar,
 * shows the new level and then hides again. Awake forces the panel hidden at once; Do_LevelUp
 * raises the level and runs the show, fill, wait and hide steps in order through do_SetVisible and
 * the MiriNor tweens. isVisible records the panel's target state so repeated show or hide requests
 * are ignored.
 */
using MiriNor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class LevelManager : Singleton<LevelManager>
    {
        public const string dataKey = "level";
        public const string experienceKey = "exp";

        /// <summary>
        /// Starts at 1 when the save has no value.
        /// </summary>
        private SavableInt level = new("currentlevel", 1);

        [SerializeField] private GameObject panelBase;
        [SerializeField] private CanvasGroup panelGroup;
        [SerializeField] private RectTransform panelAnimateRectT;
        [SerializeField] private RectTransform barAnimateRectT;
        [SerializeField] private Image barFillImage;
        [SerializeField] private TextMeshProUGUI levelText;

        [SerializeField] private int test_GiveExperience;

        private readonly Vector2 panelShowPosition = Vector2.zero;
        /// <summary>
        /// Hidden means moved 100 units up from the shown anchored position, as well as faded out.
        /// </summary>
        private readonly Vector2 panelHidePosition = new(0, 100);
        private const float panelShowAlpha = 1;
        private const float panelHideAlpha = 0;

        private bool isVisible;
        private Coroutine panelRoutine;
        private Coroutine barRoutine;
    
        protected override async void Awake()
        {
            base.Awake();

            // skipCheck is needed because isVisible already starts false, so without it the call
            // would return early and leave the panel in its scene state.
            await do_SetVisible(false, true, true);
        }

        #region Saving
        public void Do_ReadData(SaveFile saveFile)
        {
            ReadWriteUtility.Do_ReadData(dataKey, this, saveFile);
        }

        public void Do_WriteData(SaveFile saveFile)
        {
            ReadWriteUtility.Do_WriteData(dataKey, this, saveFile);
        }
        #endregion

        public int Get_Level()
        {
            return level.value;
        }

        public async void Do_LevelUp()
        {
            // The old level shows while the bar fills, and the new one appears only after the fill
            // ends.
            levelText.text = level.value.ToString();
            barFillImage.fillAmount = 0; 
            level.value++;
            // The level is raised and the UI told before any animation, so the new value is in
            // place even while the panel is still moving.
            ResourceUI.Instance.On_LevelUpdated();

            MiriNor.ActionToken token = null;

            ResourceUI.Instance.showLevelTokens.Do_RefreshToken(ref token);

            // If the panel is already showing, as when a second level-up comes during the first,
            // this returns at once and no show tween plays.
            await do_SetVisible(true, false, false);
            await MiriNor.Awaitables.Do_FloatLerp(do_animate, 0, 1, 1.5f, EaseType.EaseInQuad);

            levelText.text = level.value.ToString();
            barFillImage.fillAmount = 0;

            await Awaitable.WaitForSecondsAsync(3f);

            await do_SetVisible(false, false, false);
            ActionToken.Do_Return(ref token);

            void do_animate(float f)
            {
                barFillImage.fillAmount = f;
            }
        }

        /// <summary>
        /// Sets the level directly without running the panel or telling ResourceUI.
        /// </summary>
        public void Editor_SetLevel(int level)
        {
            this.level.value = level;
        }

        /// <summary>
        /// Tweens the panel's position and alpha to the shown or hidden values over 0.5 seconds, or
        /// sets them at once when instant. The tween starts from the current values, so a reversal
        /// mid-animation carries on from where the panel is.
        /// </summary>
        private async Awaitable do_SetVisible(bool visible, bool skipCheck, bool instant)
        {
            if (!skipCheck && visible == isVisible)
            {
                return;
            }

            isVisible = visible;
            // The panel is turned on before any tween so that hiding is visible as well; it is
            // turned off only once a hide has ended.
            panelBase.SetActive(true);

            Vector2 endPosition;
            float endAlpha;
            EaseType ease;

            if (visible) //from hide to show
            {
                endPosition = panelShowPosition;
                endAlpha = panelShowAlpha;
                ease = EaseType.EaseOutBack;
            }
            else //from show to hide
            {
                endPosition = panelHidePosition;
                endAlpha = panelHideAlpha;
                ease = EaseType.EaseInBack;
            }

            if (instant)
            {
                panelAnimateRectT.anchoredPosition = endPosition;
                panelGroup.alpha = endAlpha;

                if (!isVisible)
                {
                    panelBase.SetActive(false);
                }
                return;
            }

            var startPosition = panelAnimateRectT.anchoredPosition;
            var startAlpha = panelGroup.alpha;
            await MiriNor.Awaitables.Do_Lerp(
                onLerp: (l) =>
                {
                    panelAnimateRectT.anchoredPosition = Vector2.Lerp(startPosition, endPosition, l); 
                    panelGroup.alpha = Mathf.Lerp(startAlpha, endAlpha, l);
                },
                lerpTime: 0.5f,
                ease);

            if (!isVisible)
            {
                panelBase.SetActive(false);
            }
        }
    }
}
