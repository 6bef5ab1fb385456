/*
 * Walks the character to one of the spawner's entrance points using the inherited path finding,
 * then hands over to the character's despawn and finally destroys the character. hasReachedExit
 * switches the finish handler between the two phases. The first finish sets the flag and starts
 * the exit move. The second finish, raised as the despawn's completion callback, runs the base
 * finish and self-destructs.
 */
using UnityEngine;
using MiriNor;
using System.Linq;

namespace SELTAVEL {
    public class Behaviour_Despawn : Behaviour_FindPath {
        private bool hasReachedExit = false;

        public Behaviour_Despawn() : base(targetPositions: null) {
            // The entrance points are read once, at construction, so entrances added later are not
            // targets.
            targetPositions = Singleton<CharacterSpawner>.Instance.Get_EntrancePoints().ToArray();
        }

        protected override void do_StartBehaviour() {
            // If the exit was already reached, a restart skips path finding and goes straight to
            // the despawn step.
            if (!hasReachedExit) {
                base.do_StartBehaviour();
                return;
            }

            do_MoveToExit();
        }

        protected override void do_FinishBehaviour() {
            if(hasReachedExit) {
                base.do_FinishBehaviour();
                character.Do_SelfDestruct();
                return;
            }

            hasReachedExit = true;
            do_MoveToExit();
        }

        private void do_MoveToExit() {
            character.Do_Despawn(null, do_FinishBehaviour);
        }
    }
}
