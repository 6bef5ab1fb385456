/*
 * Turns the character model toward a world point and finishes when the turn completes. The
 * Transform constructor copies the position at construction, so later movement of that transform
 * is not followed.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL {
    public class Behaviour_Turn: Behaviour {
        private Vector3 target;

        public Behaviour_Turn(Vector3 target) {
            this.target = target;
        }

        public Behaviour_Turn(Transform target) {
            this.target = target.position;
        }

        protected override void do_StartBehaviour() {
            character.CharacterModel.Do_Turn(target, do_FinishBehaviour);
        }
    }
}
