/*
 * One-shot handle: Do_Return sets isReturned before invoking onReturn, so repeated calls,
 * including calls made from inside the callback, are ignored.
 */
using System;

namespace MiriNor
{
    public class ActionToken
    {
        private bool isReturned;
        private Action<ActionToken> onReturn;

        public ActionToken(Action<ActionToken> onReturn)
        {
            this.isReturned = false;
            this.onReturn = onReturn;
        }

        public void Do_Return()
        {
            if (this.isReturned)
            {
                return;
            }

            this.isReturned = true;

            this.onReturn?.Invoke(this);
        }

        /// <summary>
        /// Also clears the caller's variable, and a null token is a no-op.
        /// </summary>
        public static void Do_Return(ref ActionToken token)
        {
            if (token == null)
            {
                return;
            }

            token.Do_Return();
            token = null;
        }
    }
}
