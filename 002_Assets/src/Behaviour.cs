/*
 * Base class for one step a character performs. Do_StartBehaviour stores the character and the
 * finish callback, then runs the subclass's start. do_FinishBehaviour reports completion through
 * that stored callback.
 */
using System;

namespace SELTAVEL
{
	public abstract class Behaviour
	{
		protected CharacterInstance character;
		protected Action onBehaviourFinished;

		protected abstract void do_StartBehaviour();

		public void Do_StartBehaviour(CharacterInstance character, Action onBehaviourFinished)
		{
			this.character = character;
			this.onBehaviourFinished = onBehaviourFinished;
			do_StartBehaviour();
		}

		public virtual void Do_PauseBehaviour() { }

		protected virtual void do_FinishBehaviour()
		{
			onBehaviourFinished?.Invoke();
		}
	}
}
