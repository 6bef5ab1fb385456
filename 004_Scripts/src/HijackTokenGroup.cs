/*
 * Holds one hijack object and the tokens issued for it; Do_Return returns each token, then empties
 * the set so the group can be reused.
 */
using System.Collections.Generic;

namespace MiriNor
{
    public class HijackTokenGroup<T>
    {
        private HashSet<HijackToken<T>> tokens;
        public T HijackObject { get; private set; }

        public HijackTokenGroup(T hijackObject)
        {
            this.HijackObject = hijackObject;

            tokens = new HashSet<HijackToken<T>>();
        }

        public void Do_AddToken(HijackToken<T> token)
        {
            this.tokens.Add(token);
        }

        public void Do_Return()
        {
            foreach (HijackToken<T> token in this.tokens)
            {
                token.Do_Return();
            }

            this.tokens.Clear();
        }
    }
}
