/*
 * Calls the stored actions in order on the next LateUpdate, then destroys its own GameObject. A
 * second call before then replaces the first set of actions.
 */
using System;
using UnityEngine;

namespace MiriNor
{
    public class CoroutineLateUpdate : MonoBehaviour
    {
        private Action[] actions;

        public void InvokeFromLateUpdate(params Action[] action)
        {
            actions = action;
        }

        private void LateUpdate()
        {
            if (actions != null)
            {
                for (int i = 0; i < actions.Length; i++)
                {
                    actions[i].Invoke();
                }
                actions = null;
                // Destroys the whole host GameObject, so this component is meant to sit on its own
                // GameObject.
                Destroy(gameObject);
            }
        }
    }
}
