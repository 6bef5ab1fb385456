/*
 * Turns its GameObject on and off, with a token keeper that forces it off while any token is held.
 * Awake subscribes to the keeper and applies its current state. Do_DisableForSeconds holds a token
 * for a set time, and Do_SetEnabled is ignored while any token is out.
 */
using UnityEngine;
using MiriNor;

namespace SELTAVEL
{
    public class ColliderObject : MonoBehaviour
    {
        public ActionTokenKeeper disableTokenKeeper { get; private set; } = new ActionTokenKeeper();
        
        private void Awake()
        {
            disableTokenKeeper.Do_Subscribe(do_SetDisabled);
            do_SetDisabled(disableTokenKeeper.Get_HasTokens());
        }

        public void Do_DisableForSeconds(float timeInSeconds)
        {
            ActionToken token = null;
            // Takes a token from the keeper into the local, which the delayed action returns after
            // timeInSeconds.
            disableTokenKeeper.Do_RefreshToken(ref token);

            Coroutines.PlayCoroutine(Coroutines.InvokeAction(timeInSeconds,
                () => ActionToken.Do_Return(ref token)));
        }

        public void Do_SetEnabled(bool enabled)
        {
            if (disableTokenKeeper.Get_HasTokens())
                return;

            do_SetDisabled(!enabled);
        }

        private void do_SetDisabled(bool disabled)
        {
            // The keeper callback can run after this component is destroyed, and Unity's null
            // comparison catches that case.
            if (this == null)
                return;

            if (gameObject == null)
                return;

            gameObject.SetActive(!disabled);
        }
    }
}
