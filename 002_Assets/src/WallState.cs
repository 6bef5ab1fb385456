/*
 * Static store of the wall display mode, announced through a UnityEvent on every change and
 * optionally saved to player prefs. Reading prefs maps a saved FullUp to Hybrid, and toggling only
 * cycles the first two values.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SELTAVEL
{
    public static class WallState
    {
        public enum Value { FullDown, Hybrid, FullUp}
        public static Value state { get; private set; } = Value.Hybrid;

        public static UnityEvent<Value> onStateChange { get; private set; } = new UnityEvent<Value>();

        private const string playerPrefKey = "wallstate";
        private const int valueCount = 2;

        #region Public interface

        public static void Do_ReadPlayerPrefs()
        {
            Value wallState = (Value)PlayerPrefs.GetInt(playerPrefKey, (int)Value.Hybrid);
            if(wallState == Value.FullUp)
            {
                // We dont support full up atm
                wallState = Value.Hybrid;
            }

            // Applying saved prefs does not write them back.
            Do_SetWallState(wallState, false);
        }

        public static void Do_SetWallState(bool readFromPrefs, Value defaultState)
        {
            if (readFromPrefs)
            {
                Do_ReadPlayerPrefs();
                return;
            }

            Do_SetWallState(defaultState, false);
        }

        public static void Do_SetWallState(Value wallState, bool saveState)
        {
            state = wallState;
            // Listeners are told even when the value is unchanged.
            onStateChange?.Invoke(wallState);

            if (!saveState)
            {
                return;
            }

            // Save
            int toInt = (int)state;
            PlayerPrefs.SetInt(playerPrefKey, toInt);
        }

        public static void Do_ToggleWallState()
        {
            // valueCount is 2, so Hybrid (1) becomes 2 and wraps to FullDown (0), and FullDown
            // goes to Hybrid; FullUp is never reached.
            int toInt = (int)state + 1;
            if(toInt >= valueCount)
            {
                toInt = 0;
            }

            Do_SetWallState((Value)toInt, true);
        }
        #endregion
    }
}
