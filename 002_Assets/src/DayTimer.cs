using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    /// <summary>
    /// A countdown timer for activating timed effect over long periods of time.
    /// </summary>
    public class DayTimer : SavableInt
    {
        /// <summary>
        /// Starts at -1, which means stopped.
        /// </summary>
        public DayTimer(string key) : base(key, -1)
        {
        }

        public bool Get_IsTimerRunning()
        {
            return value >= 0;
        }

        public bool Get_IsTimerTriggered()
        {
            return value == 0;
        }

        public void Do_DayStep()
        {
            // A stopped (-1) timer never counts, and a triggered one stays at 0.
            if (value <= 0)
            {
                return;
            }
            value--;
        }
    }
}
