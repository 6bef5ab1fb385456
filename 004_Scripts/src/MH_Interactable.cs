using UnityEngine;
using UnityEngine.Events;

namespace MiriNor
{
    /// <summary>
    /// Input is blocked while the keeper holds any token or the secret flag is off.
    /// </summary>
    public class MH_Interactable : MonoBehaviour, IRecyclable
    {
        // --- INSPECTOR

        [SerializeField] public UnityEvent onInteracted = new UnityEvent();

        // --- FIELDS

        public ActionTokenKeeper disableInputTokens { get; private set; }
        private bool isSecretInputEnabled = true;

        // --- COMPONENT FIELDS

        private ActionToken disableInputToken;

        // --- DO FUNCTIONS

        #region input do functions

        /// <summary>
        /// Check if input is enabled
        /// </summary>
        public virtual bool Get_IsInputEnabled(bool excludeSecretInput = false)
        {
            if (excludeSecretInput)
            {
                // A null keeper means no disable token was ever taken, so input counts as enabled.
                return disableInputTokens == null || !disableInputTokens.Get_HasTokens();
            }

            return (disableInputTokens == null || !disableInputTokens.Get_HasTokens()) && isSecretInputEnabled;
        }
        /// <summary>
        /// Disable or re-enable input
        /// </summary>
        public virtual void Do_SetInputEnabled(bool enableInput)
        {
            if (enableInput)
            {
                // Returns only this object's own token. Tokens handed out by Do_DisableInput keep
                // input disabled until their holders return them.
                ActionToken.Do_Return(ref disableInputToken);
            }
            else
            {
                // This is the only situation where we'll need to re-validate input
                do_CheckOnDisableTokens();
                disableInputTokens.Do_RefreshToken(ref disableInputToken);
            }
        }

        /// <summary>
        /// Disable input and get new token
        /// </summary>
        public ActionToken Do_DisableInput()
        {
            // The caller receives and owns this token, which is separate from the internal
            // disableInputToken.
            ActionToken newToken = null;
            do_CheckOnDisableTokens();

            disableInputTokens.Do_RefreshToken(ref newToken);

            return newToken;
        }
        /// <summary>
        /// Disable input with given token
        /// </summary>
        public void Do_DisableInput(ref ActionToken token)
        {
            do_CheckOnDisableTokens();

            disableInputTokens.Do_RefreshToken(ref token);
        }
        #endregion
        /// <summary>
        /// Reset button state
        /// </summary>
        public virtual void Do_ResetButton()
        {
            ActionToken.Do_Return(ref disableInputToken);
        }

        // --- LOCAL DO FUNCTIONS

        /// <summary>
        /// Create new token keeper if one doesn't exist
        /// </summary>
        private void do_CheckOnDisableTokens()
        {
            // The keeper is created lazily on the first disable, so on_DisableUpdate gets no calls
            // before then.
            if (disableInputTokens == null)
            {
                disableInputTokens = new ActionTokenKeeper(on_DisableUpdate);
            }
        }
        /// <summary>
        /// Set whether input is enabled silently through code
        /// Use for tasks that need interaction disabled while buttons are disabled
        /// </summary>
        protected void do_SetSecretInputEnabled(bool isEnabled)
        {
            // This bypasses the token keeper, so on_DisableUpdate is not raised and the colored
            // button's tint is unaffected.
            isSecretInputEnabled = isEnabled;
        }

        // --- EVENT FUNCTIONS

        #region Event functions
        /// <summary>
        /// Process interaction
        /// </summary>
        protected virtual void on_Interacted()
        {
            if (!Get_IsInputEnabled())
            {
                return;
            }

            onInteracted?.Invoke();
        }
        /// <summary>
        /// Update internal state in response to input being disabled or re-enabled
        /// </summary>
        protected virtual void on_DisableUpdate(bool isDisabled)
        {
            // Override in children
        }
        #endregion
        // --- RECYCLE

        public virtual void Recycle()
        {
            // Return this object's token, then pop any remaining tokens, so a recycled instance
            // starts with input enabled.
            Do_ResetButton();

            if (disableInputTokens != null)
            {
                disableInputTokens.Do_PopTokens();
            }

            // Removes only listeners added in code. Persistent listeners set in the inspector
            // stay.
            onInteracted.RemoveAllListeners();
        }
    }
}
