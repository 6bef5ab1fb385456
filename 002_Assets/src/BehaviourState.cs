/*
 * Base lifecycle for a character behaviour: callers start it with a character and may stop it,
 * while subclasses implement the three hooks and call the finish step when done. Each step runs
 * its hook before raising the matching optional callback.
 */
using System;
using UnityEngine;

namespace SELTAVEL {
    public abstract class BehaviourState {
        public BehaviourState(Action onBehaviourStarted = null, Action onBehaviourInterrupted = null, Action onBehaiourError = null, Action onBehaviourFinished = null) {
            this.onBehaviourStarted = onBehaviourStarted;
            this.onBehaviourInterrupted = onBehaviourInterrupted;
            this.onBehaiourError = onBehaiourError;
            this.onBehaviourFinished = onBehaviourFinished;
        }

        /// <summary>
        /// The character is stored before the hook runs because subclass start hooks act on it.
        /// </summary>
        public void Do_StartBehaviour(CharacterInstance characterInstance) {
            this.characterInstance = characterInstance;
            on_StartBehaviour();
            onBehaviourStarted?.Invoke();
        }

        public void Do_StopBehaviour() {
            on_StopBehaviour();
            onBehaviourInterrupted?.Invoke();
        }

        /// <summary>
        /// Subclasses call this themselves when their work completes; nothing in the base class
        /// triggers it.
        /// </summary>
        protected void do_FinishBehaviour() {
            on_FinishBehaviour();
            onBehaviourFinished?.Invoke();
        }

        protected virtual void on_BehaviourError() {
            onBehaiourError?.Invoke();
        }

        protected CharacterInstance characterInstance;
        protected Action onBehaviourStarted;
        protected Action onBehaviourInterrupted;
        protected Action onBehaiourError;
        protected Action onBehaviourFinished;

        protected abstract void on_StartBehaviour();
        protected abstract void on_StopBehaviour();
        protected abstract void on_FinishBehaviour();
    }
}
