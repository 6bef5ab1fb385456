/*
 * Registers pause actions under an (hour, minute) key and runs every action for a key one after
 * another, keeping time paused while they run. Each token calls back into do_Return, which removes
 * the token and drops any key with no tokens left.
 */
using System;
using System.Collections.Generic;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class PauseActionTokenKeeper
    {
        Dictionary<(int, int), List<PauseActionToken>> pauseActionDict = new Dictionary<(int, int), List<PauseActionToken>>();

        public PauseActionToken Get_PauseAction(int hour, int minute, PauseAction action)
        {
            PauseActionToken token = new PauseActionToken(hour, minute, action, do_Return);
            var pairKey = (hour, minute);
            if (!pauseActionDict.ContainsKey(pairKey))
            {
                pauseActionDict.Add(pairKey, new List<PauseActionToken>());
            }
            pauseActionDict[pairKey].Add(token);
            return token;
        }

        public void Do_Invoke(GameTime time)
        {
            // Uses Minute, in tens of minutes, not MinuteStep, so tokens must be registered with
            // real minutes such as 30.
            Do_Invoke(time.Hour, time.Minute);
        }

        public void Do_Invoke(int hour, int minute)
        {
            // if doesn't contain, has no token
            if (!pauseActionDict.TryGetValue((hour, minute), out var actions))
            {
                return;
            }

            // helper to close pauseToken when all done
            ActionToken pauseToken = null;
            int currentIndex = -1;

            // helper
            void onStartAction()
            {
                // Each started action refreshes the shared pause token, keeping time stopped until
                // the chain ends.
                TimeManager.Instance.pauseTokenKeeper.Do_RefreshToken(ref pauseToken);
            };

            // helper
            void onFinishAction()
            {
                // Advances only when an action reports it has finished, so an action that never
                // does stalls the rest and keeps the pause. With two tokens, the third call finds
                // index 2 and returns the pause token.
                currentIndex++;

                // all actions invoked
                if(currentIndex >= actions.Count)
                {
                    ActionToken.Do_Return(ref pauseToken);
                    return;
                }

                // do next
                actions[currentIndex].Do_Invoke(onStartAction, onFinishAction);
            };

            // start first
            onFinishAction();
        }

        private void do_Return(PauseActionToken timeAction)
        {
            if (timeAction == null)
            {
                return;
            }

            var pairKey = (timeAction.Hour, timeAction.Minute);
            if (!pauseActionDict.ContainsKey(pairKey) || !pauseActionDict[pairKey].Contains(timeAction))
            {
                return;
            }

            pauseActionDict[pairKey].Remove(timeAction);
            if(pauseActionDict[pairKey].Count == 0)
            {
                pauseActionDict.Remove(pairKey);
            }
        }
    }
}
