/*
 * Scripts a postman visit as one queued sequence: spawn, walk to a mailbox, wait three seconds,
 * then despawn. If pathfinding fails, on_Error discards the remaining steps and queues only a
 * despawn.
 */
using MiriNor;

namespace SELTAVEL
{
	public class BehaviourController_Postman : BehaviourController
	{
		public BehaviourController_Postman(CharacterInstance character) : base(character)
		{
		}

		public override void Do_StartBehaviour()
		{
			do_EnqueueBehaviour(
				new Behaviour_Spawn(false),
				Behaviour_Action.SetInteractable(true),
				Behaviour_Action.SetDialogue(null),
				new Behaviour_FindBuilding(typeof(Instance_Mailbox), null, onPathFindingError: on_Error),
				new Behaviour_Wait(3f),
				Behaviour_Action.SetDialogue(null),
				new Behaviour_Despawn()
			);
		}

		private void on_Error()
		{
			do_ClearQueue();
			do_EnqueueBehaviour(new Behaviour_Despawn());
		}
	}
}
