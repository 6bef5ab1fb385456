/*
 * Runs a character's behaviours one at a time from a first-in, first-out queue, tracking Idle,
 * Playing or Paused. do_PlayNextBehaviour dequeues the next behaviour and starts it with
 * on_BehaviourFinished as its callback. Each finish therefore returns the controller to Idle and
 * immediately pulls the next item. An empty queue leaves the controller Idle. Subclasses fill the
 * queue from Do_StartBehaviour.
 */
using System.Collections.Generic;

namespace SELTAVEL
{
	public abstract class BehaviourController
	{
		public enum BehaviourState
		{
			Idle,
			Playing,
			Paused
		}

		protected CharacterInstance character;

		protected BehaviourController.BehaviourState currentState = BehaviourController.BehaviourState.Idle;

		protected Queue<Behaviour> behaviourQueue = new Queue<Behaviour>();

		protected Behaviour currentBehaviour;

		public abstract void Do_StartBehaviour();

		public BehaviourController(CharacterInstance character)
		{
			this.character = character;
		}

		public void Do_PauseBehaviour()
		{
			if (currentState == BehaviourController.BehaviourState.Idle)
			{
				return;
			}

			if (currentState == BehaviourController.BehaviourState.Paused)
			{
				return;
			}

			currentState = BehaviourController.BehaviourState.Paused;
			currentBehaviour.Do_PauseBehaviour();
		}

		public void Do_ResumeBehaviour()
		{
			if (currentState == BehaviourController.BehaviourState.Idle)
			{
				return;
			}

			if (currentState == BehaviourController.BehaviourState.Playing)
			{
				return;
			}

			// Resuming calls Do_StartBehaviour again on the current behaviour, with the same
			// character and callback.
			currentState = BehaviourController.BehaviourState.Playing;
			// Not pausing unpause since there is no sub pause functionality
			currentBehaviour.Do_StartBehaviour(character, on_BehaviourFinished);
		}

		protected void do_StartBehaviour(Behaviour behaviour)
		{
			// Drops anything still queued, then makes this behaviour current and starts it at
			// once, even if another one is Playing.
			behaviourQueue.Clear();
			behaviourQueue.Enqueue(behaviour);
			do_PlayNextBehaviour();
		}

		protected void do_EnqueueBehaviour(params Behaviour[] behaviours)
		{
			foreach (Behaviour item in behaviours)
			{
				behaviourQueue.Enqueue(item);
			}

			// Only an Idle controller starts work here. While Playing or Paused, the new items
			// wait until on_BehaviourFinished pulls them.
			if (currentState == BehaviourController.BehaviourState.Idle)
			{
				do_PlayNextBehaviour();
			}
		}

		protected void do_ClearQueue()
		{
			behaviourQueue.Clear();
			// The running behaviour is paused first, then the state is forced to Idle. This lets
			// the next enqueue start immediately.
			Do_PauseBehaviour();
			currentState = BehaviourController.BehaviourState.Idle;
		}

		protected void do_PlayNextBehaviour()
		{
			if (behaviourQueue.Count == 0) return;

			currentState = BehaviourController.BehaviourState.Playing;
			currentBehaviour = behaviourQueue.Dequeue();
			currentBehaviour.Do_StartBehaviour(character, on_BehaviourFinished);
		}

		protected void on_BehaviourFinished()
		{
			currentBehaviour = null;
			currentState = BehaviourController.BehaviourState.Idle;
			do_PlayNextBehaviour();
		}
	}
}
