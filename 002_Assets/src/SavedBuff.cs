/*
 * Records which buff type was earned, and on which day.
 */
using UnityEngine;

namespace SELTAVEL
{
    public class SavedBuff
    {
        public BuffType buffType;
        public int earnedOnDay;

        //Cachable
        public Buff cachedBuff;
    }
}
