/*
 * Blocking object that is active only while its token keeper holds tokens. Do_BlockAsync holds one
 * token for the given seconds and then returns it, and Do_Block runs it without awaiting. With no
 * tokens at Awake, the object deactivates itself.
 */
using MiriNor;
using System;
using UnityEngine;

namespace SELTAVEL
{
    public class RaycastBlocker : MonoBehaviour
    {
        public ActionTokenKeeper blockTokens = new ActionTokenKeeper();

        private void Awake()
        {
            blockTokens.Do_Subscribe(on_TokensUpdated);
            on_TokensUpdated(blockTokens.Get_HasTokens());
        }

        public async void Do_Block(float time)
        {
            await Do_BlockAsync(time);
        }

        public async Awaitable Do_BlockAsync(float time)
        {
            ActionToken token = null;
            blockTokens.Do_RefreshToken(ref token);

            await Awaitable.WaitForSecondsAsync(time);

            ActionToken.Do_Return(ref token);
        }

        private void on_TokensUpdated(bool hasTokens)
        {
            gameObject.SetActive(hasTokens);
        }
    }
}
