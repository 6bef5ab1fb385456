/*
 * Hands out ActionTokens and tracks those not yet returned, telling one optional callback whether
 * any remain after each change. Every token is created with do_ReturnToken as its callback, which
 * drops it from the set and reports again.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace MiriNor
{
    public class ActionTokenKeeper
    {
        private Action<bool> onTokensChanged;
        private HashSet<ActionToken> actionTokens;

        public ActionTokenKeeper()
        {
            this.onTokensChanged = null;
            this.actionTokens = new HashSet<ActionToken>();
        }

        public ActionTokenKeeper(Action<bool> onTokensChanged)
        {
            this.onTokensChanged = onTokensChanged;
            this.actionTokens = new HashSet<ActionToken>();
        }

        public bool Get_HasTokens()
        {
            return this.actionTokens.Count != 0;
        }

        /// <summary>
        /// Replaces any earlier callback rather than adding to it, so only one listener is kept.
        /// </summary>
        public void Do_Subscribe(Action<bool> onTokensChanged)
        {
            this.onTokensChanged = onTokensChanged;
        }

        /// <summary>
        /// The old token is returned before the new one is issued, so if the old token reports back
        /// and was the only one, the listener sees false and then true.
        /// </summary>
        public void Do_RefreshToken(ref ActionToken token)
        {
            // Return the previous token
            if (token != null)
            {
                token.Do_Return();
            }

            // Assign a new token
            token = this.get_Token();
        }

        public void Do_AddToken(ref ActionTokenGroup tokenGroup)
        {
            if (tokenGroup == null)
            {
                return;
            }

            tokenGroup.Do_AddToken(this.get_Token());
        }

        /// <summary>
        /// Pop (or return) token(s)
        /// </summary>
        public void Do_PopTokens()
        {
            // Iterates over a copy because returning a token can reach do_ReturnToken, which
            // removes it from the set being walked.
            foreach (ActionToken token in new List<ActionToken>(this.actionTokens))
            {
                token.Do_Return();
            }
        }

        private ActionToken get_Token()
        {
            ActionToken token = new ActionToken(this.do_ReturnToken);

            this.actionTokens.Add(token);

            this.onTokensChanged?.Invoke(this.actionTokens.Count != 0);

            return token;
        }

        private void do_ReturnToken(ActionToken token)
        {
            this.actionTokens.Remove(token);
            this.onTokensChanged?.Invoke(this.actionTokens.Count != 0);
        }
    }
}
