/*
 * Guards developer tools with a keypad code and runs a callback once access is granted.
 */
using System;
using MiriNor;
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_Dev_Access : Window
    {
        /// <summary>
        /// Static, so after one successful entry every later opening grants access at once, without
        /// the keypad, for the rest of the session.
        /// </summary>
        private static bool hasAccess = false;
        private const string keypadPassword = "201180";

        [SerializeField] private Keypad keypad;

        private Action onGainedAccess;

        public void Do_SetWindow(Action onGainedAccess)
        {
            this.onGainedAccess = onGainedAccess;
            if (Get_HasAccess())
            {
                do_GiveAccess();
                return;
            }
            keypad.Do_SetKeypad(keypadPassword, do_GiveAccess, do_Close);
        }

        private void do_GiveAccess()
        {
            hasAccess = true;
            onGainedAccess?.Invoke();
        }

        public static bool Get_HasAccess()
        {
            return hasAccess;
        }
    }
}
