/*
 * Drives the overlay shown between days. Do_ShowEndOfDayScreen disables input and fades to black.
 * It then runs the game manager's end-of-day logic, advances the date and saves while an animated
 * saving label runs, and turns the sun and moon dials to show the night passing.
 * Do_ShowStartOfDayScreen shows the new date and waits each frame for the continue button. It then
 * plays a rooster sound, fades out and runs start-of-day logic while time stays paused. Each path
 * first sets the dials and flags through its own setup method, and do_SetNewDay matches the date
 * against configured special days.
 */
using System.Collections;
using MiriNor;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class EndOfDayScreen : Singleton<EndOfDayScreen>
    {
        /// <summary>
        /// Z angles in degrees for the dial transforms: the sun rests at 12 at day start and ends
        /// the day sweeping from 168 to 168 + 2 × 12 = 192, and -12 is where a dial waits before it
        /// sweeps.
        /// </summary>
        const float startOfDayAngle = 12f;
        const float endOfDayAngle = 168f;
        const float extraAngle = 12f;
        /// <summary>
        /// Scales dial durations: the first sun sweep takes 0.3 × 0.8 = 0.24 s and the final sun
        /// rise takes 0.8 s, while the moon sweep uses a fixed 1.6 s.
        /// </summary>
        const float animationSpeed = 0.8f;

        [SerializeField] CanvasGroup background;
        [SerializeField] CanvasGroup screen;
        [SerializeField] TextMeshProUGUI dateText;
        [SerializeField] TextMeshProUGUI saveText;
        [SerializeField] MH_Button continueButton;
        [SerializeField] RectTransform sunRotateRectT;
        [SerializeField] RectTransform sunIconRectT;
        [SerializeField] RectTransform moonRotateRectT;
        [SerializeField] RectTransform moonIconRectT;
        /// <summary>
        /// Matched on day and month in do_SetNewDay, and the first matching entry wins.
        /// </summary>
        [Space, SerializeField] SpecialDay[] specialDays;
        [SerializeField] AudioClip[] roosterClips;
        /// <summary>
        /// When a special day matches, every image gets the same icon, and all are hidden
        /// otherwise.
        /// </summary>
        [SerializeField] Image[] specialDayImages;

        [System.Serializable]
        class SpecialDay
        {
            public int day;
            public int month;
            public AudioClip clip;
            public Sprite icon;
        }

        /// <summary>
        /// Set only by the continue button and cleared by both setup methods;
        /// Do_ShowStartOfDayScreen polls it each frame.
        /// </summary>
        bool isContinueTriggered;
        Coroutine savingRoutine;

        protected override void Awake()
        {
            base.Awake();

            do_SetStartOfDayScreen();
            dateText.text = string.Empty;
            continueButton.onInteracted.AddListener(on_ContinueButton);
        }

        /// <summary>
        /// Being async void, callers cannot await it; the end of the sequence is marked only by
        /// onSessionCleared running last.
        /// </summary>
        public async void Do_ShowEndOfDayScreen()
        {
            ActionToken disableInputToken = null;
            // Input stays disabled from here until the token is returned after the final dial
            // animation.
            Singleton<InputManager>.Instance.disableInput.Do_RefreshToken(ref disableInputToken);

            gameObject.SetActive(true);
            Singleton<MusicManager>.Instance.Do_FadeOut(1.5f);

            // Obtained before the day advances but invoked only after every animation has
            // finished.
            System.Action onSessionCleared = GameSession.Do_ReloadSession();

            // Hides the panel and writes the current date before the day advances, so the old date
            // is what fades in.
            do_SetEndOfDayScreen();
            await do_FadeBackground(true);

            // --------------------------------

            // Call logic
            await Singleton<GameManagerBase>.Instance.On_EndOfDayAsync();
            // Set time to next day
            Singleton<TimeManager>.Instance.Do_SetToNextDay();

            // Save the game
            savingRoutine = StartCoroutine(routine_Saving());
            // The saving label runs on its own 2–3 s timer, independent of this call.
            Singleton<GameManagerBase>.Instance.Do_SaveGameState();
            Analytics.Do_PushLogs();

            // Show screen
            await do_FadeScreen(true);
            // After this pause, the sun sweeps from 168 to 192 in 0.24 s. The date then switches
            // silently to the new day. The moon sweeps from -12 to 192 in 1.6 s, and the sun rises
            // from -12 to 12 in 0.8 s.
            await Awaitable.WaitForSecondsAsync(0.15f);

            // Rotate angle animation
            await do_TimeAnimation(sunRotateRectT, endOfDayAngle,
                endOfDayAngle + 2f * extraAngle, 0.3f * animationSpeed, EaseType.InSine);
            // Change to new day
            do_SetNewDay(false);

            // Rotate animation
            await do_TimeAnimation(moonRotateRectT, -extraAngle,
                endOfDayAngle + 2f * extraAngle, 1.6f);

            // Clean up
            StopCoroutine(savingRoutine);
            // Clears the label in case the coroutine was stopped before reaching its own final
            // clear.
            saveText.text = string.Empty;

            // Rotate sun to start of day
            await do_TimeAnimation(sunRotateRectT, -extraAngle, startOfDayAngle,
                animationSpeed, EaseType.OutSine);

            // Finish
            ActionToken.Do_Return(ref disableInputToken);
            // Runs after the input token is returned.
            onSessionCleared();
        }

        /// <summary>
        /// Returns an Awaitable so callers can wait until start-of-day logic has finished and the
        /// time pause is released.
        /// </summary>
        public async Awaitable Do_ShowStartOfDayScreen()
        {
            ActionToken disableInputToken = null;
            Singleton<InputManager>.Instance.disableInput.Do_RefreshToken(ref disableInputToken);

            ActionToken pauseToken = null;
            // Time stays paused through the whole sequence, including On_StartOfDayAsync, and is
            // only released at the very end.
            Singleton<TimeManager>.Instance.pauseTokenKeeper.Do_RefreshToken(ref pauseToken);

            gameObject.SetActive(true);
            // The background is made opaque at once, and only the screen panel fades in.
            background.alpha = 1f;
            do_SetStartOfDayScreen();

            // Set new day
            do_SetNewDay(true);

            // If not reloading after loading - make sure we fade
            if (!GameSession.isSceneReload)
                await do_FadeScreen(true);
            else
                screen.alpha = 1f;

            // Wait for input
            while (!isContinueTriggered)
                await Awaitable.NextFrameAsync();

            // Hidden after the press so it cannot be used again during the fade-out.
            continueButton.gameObject.SetActive(false);
            do_PlayRoosterSfx();
            Singleton<MusicManager>.Instance.Do_FadeInCheck(1.5f);

            // Fade missing parts
            await do_FadeScreen(false);
            // The panel fades out first in 0.2 s, then the background in 1 s.
            await do_FadeBackground(false);
            gameObject.SetActive(false);

            // Call logic
            ActionToken.Do_Return(ref disableInputToken);
            // Input is restored before start-of-day logic runs, while time is still paused by
            // pauseToken.
            await Singleton<GameManagerBase>.Instance.On_StartOfDayAsync();

            // --------------------------------------------------
            ActionToken.Do_Return(ref pauseToken);
        }

        /// <summary>
        /// Tweens background alpha over 1 s: 0 to 1 with OutSine when fading to black, and 1 to 0
        /// with InSine otherwise.
        /// </summary>
        async Awaitable do_FadeBackground(bool fadeToBlack)
        {
            await Awaitables.Do_FloatLerp(Do_UpdateBackground,
                fadeToBlack ? 0f : 1f, fadeToBlack ? 1f : 0f, 1f,
                fadeToBlack ? EaseType.OutSine : EaseType.InSine);

            // --------------------

            void Do_UpdateBackground(float f)
                => background.alpha = f;
        }

        /// <summary>
        /// Activates the panel first because do_SetEndOfDayScreen deactivates it; fading out leaves
        /// it active at alpha 0.
        /// </summary>
        async Awaitable do_FadeScreen(bool toVisible)
        {
            screen.gameObject.SetActive(true);

            await Awaitables.Do_FloatLerp(Do_UpdateBackground,
                toVisible ? 0f : 1f, toVisible ? 1f : 0f, 0.2f,
                toVisible ? EaseType.OutSine : EaseType.InSine);

            // --------------------

            void Do_UpdateBackground(float f)
                => screen.alpha = f;
        }

        /// <summary>
        /// Writes only the z euler angle and zeroes x and y each step; the local function captures
        /// one Vector3 and reuses it.
        /// </summary>
        async Awaitable do_TimeAnimation(Transform transform, float startAngle,
            float endAngle, float animationTime, EaseType easeType = EaseType.InOutSine)
        {
            Vector3 angle = new Vector3();
            await Awaitables.Do_FloatLerp(lerp,
                startAngle, endAngle, animationTime, easeType);

            void lerp(float f)
            {
                angle.z = f;
                transform.localEulerAngles = angle;
            }
        }

        /// <summary>
        /// End-of-day pose: panel hidden, continue button hidden, and both dials parked at -12.
        /// </summary>
        void do_SetEndOfDayScreen()
        {
            screen.gameObject.SetActive(false);
            isContinueTriggered = false;
            continueButton.gameObject.SetActive(false);
            saveText.text = string.Empty;
            sunRotateRectT.localEulerAngles = new Vector3(0f, 0f, -extraAngle);
            moonRotateRectT.localEulerAngles = new Vector3(0f, 0f, -extraAngle);
            dateText.text = Singleton<TimeManager>.Instance.CurrentDate.Get_String();
        }

        /// <summary>
        /// Start-of-day pose: panel and continue button active, sun at 12 and moon parked at -12.
        /// </summary>
        void do_SetStartOfDayScreen()
        {
            screen.gameObject.SetActive(true);
            isContinueTriggered = false;
            continueButton.gameObject.SetActive(true);
            saveText.text = string.Empty;
            sunRotateRectT.localEulerAngles = new Vector3(0f, 0f, startOfDayAngle);
            moonRotateRectT.localEulerAngles = new Vector3(0f, 0f, -extraAngle);
        }

        /// <summary>
        /// Refreshes the date and special-day icons from TimeManager. Day 0 returns before
        /// matching, so it never shows an icon or clip, and playAudio is false during the
        /// end-of-day animation.
        /// </summary>
        void do_SetNewDay(bool playAudio)
        {
            dateText.text = Singleton<TimeManager>.Instance.CurrentDate.Get_String();
            saveText.text = string.Empty;

            // Reset day images
            for (int i = 0; i < specialDayImages.Length; i++)
                specialDayImages[i].gameObject.SetActive(false);

            // First day: ignore
            if (Singleton<TimeManager>.Instance.CurrentDay == 0)
                return;

            // Check for special days
            int day = Singleton<TimeManager>.Instance.CurrentDate.day;
            int month = Singleton<TimeManager>.Instance.CurrentDate.month;
            for (int i = 0; i < specialDays.Length; i++)
            {
                // Only day and month are compared, so an entry for day 25, month 12 matches that
                // date in any year.
                if (specialDays[i].day != day || specialDays[i].month != month)
                    continue;

                // Play audio
                if (playAudio)
                    AudioManager.Do_Play(specialDays[i].clip, AudioManager.Channel.Music, 1f, 1f);

                // Show special day icon
                for (int x = 0; x < specialDayImages.Length; x++)
                {
                    specialDayImages[x].gameObject.SetActive(true);
                    specialDayImages[x].sprite = specialDays[i].icon;
                }
                // Returning here means a later entry with the same date is ignored.
                return;
            }
        }

        /// <summary>
        /// Plays one rooster clip, picked by PredRandom over the clip array, on the SFX channel.
        /// </summary>
        void do_PlayRoosterSfx()
            => AudioManager.Do_Play(roosterClips[PredRandom.Range(0, roosterClips.Length)],
                AudioManager.Channel.SFX, 0.5f, 1f);

        // --------------------

        void on_ContinueButton()
            => isContinueTriggered = true;

        /// <summary>
        /// Advances the saving label every 0.3 s for a random 2–3 s. Because stepIndex is
        /// incremented before use, the labels go steps[1] to steps[5], then wrap to steps[0].
        /// </summary>
        IEnumerator routine_Saving()
        {
            // Repeated entries keep the label on a step for two intervals.
            string[] steps = new string[] { "Opslaan", "Opslaan", "Opslaan.", "Opslaan..", "Opslaan...", "Opslaan..." };
            int stepIndex = 0;
            float stepTimer = 0f;

            float timer = Random.Range(2f, 3f);
            while (timer > 0f)
            {
                if (stepTimer <= 0f)
                {
                    stepTimer = 0.3f;
                    if (++stepIndex >= steps.Length)
                        stepIndex = 0;
                    saveText.text = steps[stepIndex];
                }

                // --------------------

                stepTimer -= Time.deltaTime;
                timer -= Time.deltaTime;

                // Counts down by Time.deltaTime once per frame.
                yield return null;
            }

            // Done, leave
            saveText.text = string.Empty;
        }
    }
}
