/*
 * Collects ActionTokens so one call can return them all: Do_Return returns each held token, then
 * empties the set so the group can be refilled.
 */
using System.Collections.Generic;

namespace MiriNor
{
    public class ActionTokenGroup
    {
        private HashSet<ActionToken> tokens;

        public ActionTokenGroup()
        {
            this.tokens = new HashSet<ActionToken>();
        }

        public ActionTokenGroup(params ActionToken[] tokens)
        {
            this.tokens = new HashSet<ActionToken>(tokens);
        }

        public void Do_AddToken(ActionToken token)
        {
            this.tokens.Add(token);
        }

        public void Do_Return()
        {
            foreach (ActionToken token in this.tokens)
            {
                token.Do_Return();
            }

            this.tokens.Clear();
        }

        /// <summary>
        /// Returns the group and nulls the caller's variable; a null reference is a no-op.
        /// </summary>
        public static void Do_Return(ref ActionTokenGroup tokenGroup)
        {
            if (tokenGroup == null)
            {
                return;
            }

            tokenGroup.Do_Return();
            tokenGroup = null;
        }
    }
}
