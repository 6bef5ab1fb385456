/*
 * Wraps one parameterless action as a behaviour that runs the action on start and then finishes in
 * the same call. The static factories build actions that reach the character's model through the
 * behaviour's own character field. Each lambda captures a local that is null when the lambda is
 * created and is assigned the new instance right after construction, so the action can refer to
 * the behaviour that contains it.
 */
using System;

namespace SELTAVEL {
    public class Behaviour_Action: Behaviour {
        private Action action;

        public Behaviour_Action(Action action) {
            this.action = action;
        }

        public static Behaviour_Action SetVisible(bool visible) {
            Behaviour_Action behaviour = null;
            // The closure captures the variable, not its null value, so when the action runs it
            // reads the instance assigned on the next line.
            Action action = () => { behaviour.character.CharacterModel.Do_SetVisible(visible); };

            behaviour = new Behaviour_Action(action);
            return behaviour;
        }

        public static Behaviour_Action SetDialogue(Dialogue dialogue) {
            var action = new Action(() => { });

            return new Behaviour_Action(action);
        }

        public static Behaviour_Action SetInteractable(bool isInteractable) {
            Behaviour_Action behaviour = null;
            Action action = () => { behaviour.character.CharacterModel.Do_SetInteractable(isInteractable); };

            behaviour = new Behaviour_Action(action);
            return behaviour;
        }

        public static Behaviour_Action SetExclemation(ExclemationState state) {
            Behaviour_Action behaviour = null;
            Action action = () => { behaviour.character.CharacterModel.Do_SetExclemationState(state); };

            behaviour = new Behaviour_Action(action);
            return behaviour;
        }

        /// <summary>
        /// A null action is skipped by the null-conditional call, and the behaviour still finishes
        /// synchronously without waiting a frame.
        /// </summary>
        protected override void do_StartBehaviour() {
            action?.Invoke();
            do_FinishBehaviour();
        }
    }
}
