/*
 * Drives a human character's animator through bool flags. The movement and turn hooks toggle
 * isWalking, Do_Wave turns to the main camera and waves, and Do_StartRiding sets the riding flag.
 * The isWalking field records whether a move is in progress, so a turn that ends mid-move leaves
 * the walk animation on.
 */
using System;
using NaughtyAttributes;
using UnityEngine;

namespace SELTAVEL
{
    public class CharacterModel_Human : CharacterModel
    {
        [Header("Human Character")]
        [SerializeField] private Animator animator = null;

        private bool isWalking = false;

        /// <summary>
        /// The Button attribute exposes this method as an inspector button.
        /// </summary>
        [Button("Reset character")]
        public override void Do_ResetCharacter ()
        {
            base.Do_ResetCharacter();

            animator.SetBool("isRunning", false);
            animator.SetBool("isWalking", false);
            animator.SetBool("isWaving", false);
            animator.SetBool("isTexting", false);
            animator.SetBool("isRiding", false);
        }

        /// <summary>
        /// Waves for 2 seconds, lowers the arm, then waits 1 more second before calling onComplete.
        /// Both waits run as Behaviour routines.
        /// </summary>
        public void Do_Wave (Action onComplete)
        {
            Do_Turn(Camera.main.transform.position, () =>
            {
                animator.SetBool("isWaving", true);

                Do_PlayRoutine(RoutineType.Behaviour, MiriNor.Singleton<TimeManager>.Instance.Routine_InvokeAction(2f, () =>
                    {
                        animator.SetBool("isWaving", false);
                        Do_PlayRoutine(RoutineType.Behaviour, MiriNor.Singleton<TimeManager>.Instance.Routine_InvokeAction(1f, onComplete));
                    }));
            });
        }

        [Button("Start riding")]
        public void Do_StartRiding ()
        {
            this.animator.SetBool("isRiding", true);
        }

        protected override void on_MoveStart ()
        {
            isWalking = true;
            this.animator.SetBool("isWalking", true);
        }
        protected override void on_MoveEnd (bool isFinalStop)
        {
            // Only the final stop ends the walk animation, so pauses between tiles keep it
            // running.
            if (!isFinalStop) return;
            isWalking = false;
            this.animator.SetBool("isWalking", false);
        }

        protected override void on_TurnStart (float deltaAngle)
        {
            this.animator.SetBool("isWalking", true);
        }
        protected override void on_TurnEnd ()
        {
            // A turn that happens during a move keeps the walk animation on.
            if (isWalking) return;
            this.animator.SetBool("isWalking", false);
        }
    }
}
