/*
 * Abstract base declaring a dialogue and a finish callback for subclasses, which implement
 * starting the behaviour.
 */
using System;
namespace SELTAVEL {
    public abstract class CharacterState {
        public CharacterState() {}
        public CharacterState(Dialogue dialogue, Action onStateFinished) {}
        public abstract void Do_StartBehaviour();

        protected Dialogue dialogue;
        protected Action onStateFinished;
    }
}
