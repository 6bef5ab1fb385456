/*
 * Keeps the attached Animator's speed in step with TimeManager. It follows the time multiplier and
 * drops to 0 while time is paused, unless pause listening is turned off. Listeners are added in
 * Start and removed in OnDestroy.
 */
using MiriNor;
using UnityEngine;
using UnityEngine.Events;

namespace SELTAVEL
{
    [RequireComponent(typeof(Animator))]
    public class GameTimeAnimator : MonoBehaviour
    {
        public bool listenToPause { get; private set; } = true;
        protected Animator animator;

        protected virtual void Awake()
        {
            animator = GetComponent<Animator>();
        }

        protected virtual void Start()
        {
            TimeManager.onTimeMultiplierChange.AddListener(do_SetSpeed);
            TimeManager.onTimePauseChange.AddListener(on_PauseChange);

            // Applies the current speed right away instead of waiting for an event.
            do_SetSpeed();
        }

        protected virtual void OnDestroy()
        {
            TimeManager.onTimeMultiplierChange.RemoveListener(do_SetSpeed);
            TimeManager.onTimePauseChange.RemoveListener(on_PauseChange);
        }

        public void Do_SetListenToPause(bool listen)
        {
            listenToPause = listen;
            do_SetSpeed();
        }

        protected virtual void do_SetSpeed()
        {
            animator.speed = TimeManager.Instance.IsTimePaused && listenToPause == true ? 0 : TimeManager.Instance.TimeMultiplier;
        }

        void on_PauseChange(bool isPaused)
        {
            do_SetSpeed();
        }
    }
}
