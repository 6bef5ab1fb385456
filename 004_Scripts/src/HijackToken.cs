/*
 * A one-shot handle carrying a hijack object: the first Do_Return passes the token to its return
 * callback, later calls do nothing, and the static overload also nulls the caller's variable.
 */
using System;

namespace MiriNor
{
    public class HijackToken<T>
    {
        private bool isReturned;
        private Action<HijackToken<T>> onReturn;
        public T hijackObject { get; private set; }

        public HijackToken(Action<HijackToken<T>> onReturn, T hijackObject)
        {
            this.isReturned = false;
            this.onReturn = onReturn;
            this.hijackObject = hijackObject;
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

        public static void Do_Return(ref HijackToken<T> token)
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
