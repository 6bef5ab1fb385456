/*
 * Issues HijackTokens carrying objects and keeps the unreturned ones, counting as hijacked while
 * any remain. Each token's callback is do_ReturnToken, so returning it removes it here and
 * notifies the single optional listener, as issuing one does.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiriNor
{
    public class HijackTokenKeeper<T>
    {
        private Action<bool> onTokensChanged;
        private HashSet<HijackToken<T>> tokens;

        public HijackTokenKeeper()
        {
            this.onTokensChanged = null;
            this.tokens = new HashSet<HijackToken<T>>();
        }

        public HijackTokenKeeper(Action<bool> onTokensChanged)
        {
            this.onTokensChanged = onTokensChanged;
            this.tokens = new HashSet<HijackToken<T>>();
        }

        public bool Get_IsHijacked()
        {
            return this.tokens.Count != 0;
        }

        public T Get_Hijack()
        {
            if (this.tokens.Count == 0)
            {
                return default(T);
            }

            // HashSet order is not defined by insertion, so with several outstanding tokens the
            // object returned is not tied to which was added first.
            return this.tokens.First().hijackObject;
        }

        public void Do_Subscribe(Action<bool> onTokensChanged)
        {
            this.onTokensChanged = onTokensChanged;
        }

        /// <summary>
        /// The old token is returned first, so if it was the only one the listener hears false and
        /// then true as the replacement is issued.
        /// </summary>
        public void Do_RefreshToken(T hijackObject, ref HijackToken<T> token)
        {
            // Return the previous token
            if (token != null)
            {
                token.Do_Return();
            }

            // Assign a new token
            token = this.get_Token(hijackObject);
        }

        public void Do_AddToken(HijackTokenGroup<T> tokenGroup)
        {
            if (tokenGroup == null)
            {
                return;
            }

            tokenGroup.Do_AddToken(this.get_Token(tokenGroup.HijackObject));
        }

        /// <summary>
        /// Pop (or return) token(s)
        /// </summary>
        public void Do_PopTokens()
        {
            // The copy is needed because each Do_Return calls do_ReturnToken, which removes from
            // the set being enumerated.
            foreach (HijackToken<T> token in new List<HijackToken<T>>(this.tokens))
            {
                token.Do_Return();
            }

            // No need to clear the set since the tokens do
            // this on return.
        }

        private HijackToken<T> get_Token(T hijackObject)
        {
            HijackToken<T> token = new HijackToken<T>(this.do_ReturnToken, hijackObject);

            this.tokens.Add(token);

            // Reports true on every issue, not only when the set goes from empty to non-empty.
            this.onTokensChanged?.Invoke(true);

            return token;
        }

        private void do_ReturnToken(HijackToken<T> token)
        {
            this.tokens.Remove(token);

            this.onTokensChanged?.Invoke(this.tokens.Count != 0);
        }
    }
}
