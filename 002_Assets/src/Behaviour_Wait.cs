/*
 * Waits a given number of seconds of unpaused game time in a coroutine, then finishes. The
 * countdown only advances while TimeManager reports time not paused and a positive multiplier. It
 * subtracts raw Time.deltaTime, not scaled by the multiplier. Pausing stops the coroutine but
 * keeps the remaining time in the field, so a later start resumes from what is left.
 */
using MiriNor;
using System.Collections;
using UnityEngine;

namespace SELTAVEL {
    public class Behaviour_Wait: Behaviour {
        private float time;

        private Coroutine routine;

        public Behaviour_Wait(float time) {
            this.time = time;
        }

        public override void Do_PauseBehaviour() {
            base.Do_PauseBehaviour();

            if(this.routine == null) {
                return;
            }

            Coroutines.StopCoroutine(this.routine);
            this.routine = null;
        }

        protected override void do_StartBehaviour() {
            // Each start launches a new coroutine on the current remaining time. If that time is
            // already zero or less, the loop never runs and the behaviour finishes immediately.
            this.routine = Coroutines.PlayCoroutine(routine_Wait());
        }

        private IEnumerator routine_Wait() {
            while(this.time > 0f) {
                if(!Singleton<TimeManager>.Instance.IsTimePaused && Singleton<TimeManager>.Instance.TimeMultiplier > 0f) {
                    // The field itself is consumed, e.g. 3 seconds with two 0.5 second frames
                    // leaves 2 for a resumed wait.
                    this.time -= Time.deltaTime;
                }

                yield return null;
            }

            do_FinishBehaviour();
        }
    }
}
