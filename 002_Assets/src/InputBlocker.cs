/*
 * Blocking object whose active state follows its token keeper: active while tokens are held,
 * inactive otherwise. Only an instance with isSingleton set registers as the singleton.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class InputBlocker : Singleton<InputBlocker>
    {
        [SerializeField] private bool isSingleton = false;
        public ActionTokenKeeper BlockTokens { get; private set; }

        protected override void Awake()
        {
            if (isSingleton)
                base.Awake();

            BlockTokens = new ActionTokenKeeper(b => gameObject.SetActive(b));
            if (!BlockTokens.Get_HasTokens())
                gameObject.SetActive(false);
        }
    }
}
