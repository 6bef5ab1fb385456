/*
 * Drives a horse's Animator through integer, bool and float parameters so the controller can pick
 * fly, walk, idle, eat or head-shake clips, and toggles a ground shadow to match. Each public
 * action is also exposed as an inspector button. Every action except neigh first raises the
 * StateOn flag, then writes the target State. The neigh action only hands the horse's transform to
 * a sound singleton.
 */
using UnityEngine;
using MiriNor;
using NaughtyAttributes;

namespace SELTAVEL
{
	public class HorseAnimator : GameTimeAnimator
	{
        [SerializeField] private GameObject shadow;

        protected override void Awake()
        {
            base.Awake();

            // Seeds LastState with Move so the controller has a previous state before any action
            // sets one.
            animator.SetInteger("LastState", (int)HorseAnimatorState.Move);
        }

        [NaughtyAttributes.Button("Start flying")]
        public void Do_StartFlying()
        {
            animator.SetBool("StateOn", true);
            animator.SetInteger("LastState", (int)HorseAnimatorState.Move);
            animator.SetInteger("State", (int)HorseAnimatorState.Fly);
            // The shadow is hidden only while flying; every other animation action turns it back
            // on.
            shadow.SetActive(false);
        }

        [NaughtyAttributes.Button("Start walking")]
        public void Do_StartWalking()
        {
            animator.SetBool("StateOn", true);
            animator.SetInteger("LastState", (int)HorseAnimatorState.Move);
            animator.SetInteger("State", (int)HorseAnimatorState.MoveIn);
            // Walking and idle share the MoveIn state and differ only by Vertical: 1 walks, 0
            // stands.
            animator.SetFloat("Vertical", 1f);
            shadow.SetActive(true);
        }

        [NaughtyAttributes.Button("Set Idle")]
        public void Do_SetIdle()
        {
            animator.SetBool("StateOn", true);
            animator.SetInteger("State", (int)HorseAnimatorState.MoveIn);
            animator.SetFloat("Vertical", 0f);
            shadow.SetActive(true);
        }

        [NaughtyAttributes.Button("Eat")]
        public void Do_Eat()
        {
            animator.SetBool("StateOn", true);
            animator.SetInteger("State", (int)HorseAnimatorState.Eat);
            shadow.SetActive(true);
        }

        [NaughtyAttributes.Button("Head shake")]
        public void Do_HeadShake()
        {
            animator.SetBool("StateOn", true);
            animator.SetInteger("State", (int)HorseAnimatorState.HeadShake);
            shadow.SetActive(true);
        }

        [NaughtyAttributes.Button("Neigh")]
        public void Do_Neigh()
        {
            HorseSoundManager.Instance.Do_PlayNeigh(transform);
        }
    }
}
