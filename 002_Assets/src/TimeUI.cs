/*
 * Shows the in-game clock and date, and blinks the clock while time is paused. Start subscribes to
 * the pause and minute events and draws the first values. OnDestroy unsubscribes and stops the
 * blink loop.
 */
using MiriNor;
using System.Collections;
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class TimeUI : Singleton<TimeUI>
    {
        [SerializeField] private TextMeshProUGUI timeHourText;
        [SerializeField] private TextMeshProUGUI timeMinuteText;
        [SerializeField] private TextMeshProUGUI timeSeperatorText;
        [SerializeField] private LocalizationText dateText;

        private Coroutine timeTextRoutine;

        private void Start()
        {
            TimeManager.onTimePauseChange.AddListener(on_PauseChange);
            TimeManager.onNewMinuteStep.AddListener(Do_UpdateTime);
            Do_UpdateDate();
            // Applying the current pause state here starts the blink loop even if no pause change
            // ever fires.
            on_PauseChange(TimeManager.Instance.IsTimePaused);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            TimeManager.onTimePauseChange.RemoveListener(on_PauseChange);
            TimeManager.onNewMinuteStep.RemoveListener(Do_UpdateTime);
            if (timeTextRoutine != null)
                Coroutines.StopCoroutine(timeTextRoutine);
        }

        public void Do_UpdateTime()
        {
            // The "00" format pads single digits, so 7 shows as 07.
            timeHourText.text = TimeManager.Instance.CurrentTime.Hour.ToString("00");
            timeMinuteText.text = TimeManager.Instance.CurrentTime.Minute.ToString("00");
        }
        public void Do_UpdateDate()
        {
            dateText.Do_SetText(TimeManager.Instance.CurrentDate.Get_Text());
            Do_UpdateTime();
        }

        private void on_PauseChange(bool isPaused)
        {
            // Blink time text if TimeManager is paused.
            if (timeTextRoutine != null)
                Coroutines.StopCoroutine(timeTextRoutine);

            // Any running loop is stopped first, so only one loop drives the texts.
            timeTextRoutine = Coroutines.PlayCoroutine(routine_TimeText(isPaused));
        }
        /// <summary>
        /// Toggles visibility every second. When paused, the hours, minutes and separator all blink
        /// together; otherwise the numbers stay shown and only the separator blinks.
        /// </summary>
        private IEnumerator routine_TimeText(bool numberBlink)
        {
            bool visible = true;
            while (true)
            {
                timeHourText.gameObject.SetActive(!numberBlink || visible);
                timeMinuteText.gameObject.SetActive(!numberBlink || visible);
                timeSeperatorText.gameObject.SetActive(visible);
                yield return new WaitForSeconds(1f);
                visible = !visible;
            }
        }
    }
}
