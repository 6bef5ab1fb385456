/*
 * Drives a dog character's animator from a fixed table that gives each dog action an animator
 * integer, a weight for random picks and a duration. Do_PlayDogAction looks up an action by type,
 * optionally turning to the main camera first, and Do_PlayRandomDogAction draws one by weight.
 * Both end in do_PlayDogAction, which resets the model, sets the action parameter and schedules a
 * Behaviour routine that clears it after the duration and then calls back. The movement hooks set
 * Movement_f from the running flag, and the same flag halves the move time per tile.
 */
using MiriNor;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SELTAVEL
{
    public class CharacterModel_Dog : CharacterModel
    {
        /// <summary>
        /// parameterIndex is the value written to ActionType_int, and duration is how long the
        /// action holds before it is cleared and the callback runs.
        /// </summary>
        [System.Serializable]
        public class DogAction
        {
            public ActionType actionType;
            public int parameterIndex;
            public int randomWeight;
            public float duration;

            public DogAction (ActionType actionType, int parameterIndex, int randomWeight, float duration)
            {
                this.actionType = actionType;
                this.parameterIndex = parameterIndex;
                this.randomWeight = randomWeight;
                this.duration = duration;
            }
        }

        public enum ActionType { Dig, Pee, Poo, Shake, Sniff, Yawn, Beg }

        [Header("Dog Model")]
        [SerializeField] private Animator animator;
        [SerializeField] private HorseParticles particles;

        /// <summary>
        /// The weights total 21, so Dig wins 3 of 21 random draws. Beg has weight 0, so it can only
        /// be played by type and never at random.
        /// </summary>
        private DogAction[] dogActions = new DogAction[]
        {
            new DogAction(ActionType.Dig, 4, 3, 5f),
            new DogAction(ActionType.Pee, 8, 2, 3f),
            new DogAction(ActionType.Poo, 9, 1, 7f),
            new DogAction(ActionType.Shake, 10, 5, 3f),
            new DogAction(ActionType.Sniff, 11, 5, 5f),
            new DogAction(ActionType.Yawn, 12, 5, 5f),
            new DogAction(ActionType.Beg, 2, 0, 4f)
        };
        private bool isRunning;

        public HorseParticles Particles { get { return particles; } }

        public override void Do_ResetCharacter()
        {
            base.Do_ResetCharacter();

            animator.SetFloat("Movement_f", 0f);
            animator.SetInteger("ActionType_int", 0);
        }

        public void Do_SetIsRunning (bool isRunning)
        {
            this.isRunning = isRunning;
        }

        /// <summary>
        /// The first table entry whose type matches is played. If none matches, nothing plays and
        /// onComplete is never called.
        /// </summary>
        public void Do_PlayDogAction (ActionType type, Action onComplete = null)
        {
            for (int a = 0; a < dogActions.Length; a++)
            {
                if (dogActions[a].actionType == type)
                {
                    do_PlayDogAction(dogActions[a], onComplete);
                    return;
                }
            }
        }
        public void Do_PlayDogAction (ActionType type, bool toCamera, Action onComplete)
        {
            if (!toCamera)
            {
                Do_PlayDogAction(type, onComplete);
            }
            else
            {
                Do_Turn(Camera.main.transform.position, () =>
                {
                    Do_PlayDogAction(type, onComplete);
                });
            }
        }
        public void Do_PlayRandomDogAction (Action onComplete)
        {
            int weightSum = 0;
            for (int a = 0; a < dogActions.Length; a++)
            {
                weightSum += dogActions[a].randomWeight;
            }

            // Range with ints excludes the upper bound, so the value is 0 to 20. Example: a draw
            // of 6 skips Dig (6-3=3), Pee (3-2=1) and Poo (1-1=0), then 0<5 picks Shake.
            int randomValue = UnityEngine.Random.Range(0, weightSum);
            for (int a = 0; a < dogActions.Length; a++)
            {
                if (randomValue < dogActions[a].randomWeight)
                {
                    do_PlayDogAction(dogActions[a], onComplete);
                    return;
                }
                randomValue -= dogActions[a].randomWeight;
            }
        }

        protected override float get_MoveTimePerTile ()
        {
            // Running halves the time per tile.
            return isRunning ? 0.425f : 0.85f;
        }

        private void do_PlayDogAction (DogAction action, Action onComplete)
        {
            // Resetting first zeroes Movement_f and ActionType_int, so a previous action or walk
            // blend doesn't carry into this one.
            this.Do_ResetCharacter();
            animator.SetInteger("ActionType_int", action.parameterIndex);

            IEnumerator actionRoutine = Singleton<TimeManager>.Instance.Routine_InvokeAction(action.duration, () =>
            {
                animator.SetInteger("ActionType_int", 0);
                onComplete?.Invoke();
            });
            this.Do_PlayRoutine(RoutineType.Behaviour, actionRoutine);
        }

        protected override void on_MoveStart ()
        {
            // A value of 1 selects the run blend on Movement_f and 0.5 selects the walk blend.
            animator.SetFloat("Movement_f", isRunning ? 1.0f : 0.5f);
        }
        protected override void on_MoveEnd (bool isFinalStop)
        {
            animator.SetFloat("Movement_f", 0f);
        }
    }
}
