/*
 * Holds one pause action registered for an hour and minute, plus a callback that unregisters it
 * when the token is returned.
 */
using MiriNor;
using System;
using UnityEngine;

namespace SELTAVEL
{
    public class PauseActionToken
    {
        public int Hour { get; private set; }
        public int Minute { get; private set; }
        private PauseAction action;
        private Action<PauseActionToken> onReturn;

        public PauseActionToken(int hour, int minute, PauseAction action, Action<PauseActionToken> onReturn)
        {
            Hour = hour;
            Minute = minute;
            this.action = action;
            this.onReturn = onReturn;
        }

        public static void Do_Return(ref PauseActionToken action)
        {
            if(action == null)
            {
                return;
            }

            action.do_Return();
            // Clears the caller's reference so the same variable cannot return the token twice.
            action = null;
        }

        public void Do_Invoke(Action onStartAction, Action onFinishAction)
        {
            if(action == null)
            {
                // No action means nothing to wait for, so the chain continues at once.
                onFinishAction.Invoke();
                return;
            }

            action.Invoke(onStartAction, onFinishAction);
        }

        void do_Return()
        {
            onReturn?.Invoke(this);
        }
    }
}
