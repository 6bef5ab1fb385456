/*
 * Holding one of two buttons sets TimeManager's multiplier to 2 or 5, and releasing either resets
 * it to 1. Showing the buttons takes an input-disable token, and hiding returns it. When time
 * becomes paused, the multiplier is reset and the buttons hide.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class FastForwardButtons : MonoBehaviour
    {
        [SerializeField] HoldButton timesTwoButton;
        [SerializeField] HoldButton timesFiveButton;

        /// <summary>
        /// Held only between Do_ShowButtons and Do_HideButtons.
        /// </summary>
        ActionToken disableInputToken;

        private void Awake()
        {
            timesTwoButton.onStartHolding.AddListener(on_TimesTwo);
            timesTwoButton.onStopHolding.AddListener(on_StopHolding);

            timesFiveButton.onStartHolding.AddListener(on_TimesFive);
            timesFiveButton.onStopHolding.AddListener(on_StopHolding);
        }

        private void Start()
        {
            // The event is static, so the listener is removed again in OnDestroy.
            TimeManager.onTimePauseChange.AddListener(on_PauseState);
        }

        private void OnDestroy()
        {
            TimeManager.onTimePauseChange.RemoveListener(on_PauseState);
        }

        /// <summary>
        /// Toggles visibility without touching the input token, unlike Do_ShowButtons and
        /// Do_HideButtons.
        /// </summary>
        public void Do_ToggleActive()
            => gameObject.SetActive(!gameObject.activeSelf);

        public void Do_ShowButtons()
        {
            gameObject.SetActive(true);
            Singleton<InputManager>.Instance.disableInput.Do_RefreshToken(ref disableInputToken);
        }

        public void Do_HideButtons()
        {
            gameObject.SetActive(false);
            ActionToken.Do_Return(ref disableInputToken);
        }

        void on_TimesTwo()
            => Singleton<TimeManager>.Instance.Do_SetTimeMultiplier(2f);

        void on_TimesFive()
            => Singleton<TimeManager>.Instance.Do_SetTimeMultiplier(5f);

        void on_StopHolding()
            => Singleton<TimeManager>.Instance.Do_SetTimeMultiplier(1f);

        /// <summary>
        /// Only pausing reacts; resuming leaves the buttons hidden.
        /// </summary>
        void on_PauseState(bool isPaused)
        {
            if (!isPaused)
                return;

            on_StopHolding();
            Do_HideButtons();
        }
    }
}
