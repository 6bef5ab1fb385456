using UnityEngine;
using SELTAVEL.ID;

namespace SELTAVEL
{
    public class SavedBuff : MonoBehaviour
    {
        public BuffType buffType;
        public int earnedOnDay;

        //Cachable
        public Buff cachedBuff;
    }
}
