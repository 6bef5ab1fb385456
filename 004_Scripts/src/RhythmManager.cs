/*
 * Keeps two looping timers that a coroutine advances every frame, and derives a triangle wave and
 * its eased form from them for rhythm-driven effects. The coroutine starts in on_Awake, which
 * SingletonCreator calls the first time Instance is read.
 */
using System.Collections;
using UnityEngine;

namespace MiriNor
{
    /// <summary>
    /// Dictates global rhythm
    /// </summary>
    public abstract class RhythmManager<T> : SingletonCreator<T> where T : RhythmManager<T>
    {
        //Rhythm Timers

        public float oneCount { get; private set; }

        public float fourCount { get; private set; }

        /// <summary>
        /// Rises from 0 at fourCount 0 to 1 at fourCount 2, then falls back to 0 at 4; fourCount 1
        /// and fourCount 3 both give 0.5.
        /// </summary>
        public float bounceCount //- bounces between 0 and 1
        {
            get
            {
                if (fourCount < 2f)
                    return fourCount * 0.5f;
                
                return 1f - (fourCount - 2f) * 0.5f;
            }
        }
        
        public float bounceCountSmooth => FrankMath.easeInOutCubic(bounceCount);

        //Optional speed Multipiler 
        protected virtual float speedMultiplier
        {
            get { return 1f; }
        }

        #region
        protected override void on_Awake()
        {
            StartCoroutine(routine_Rhythm());
        }

        IEnumerator routine_Rhythm()
        {
            oneCount = 0f;
            fourCount = 0f;
            
            while (true)
            {
                oneCount += Time.deltaTime * speedMultiplier;
                if (oneCount > 1f)
                {
                    // Subtracting instead of resetting keeps the overshoot, so 0.99 plus a 0.03
                    // step becomes 0.02 and the timer does not drift.
                    oneCount -= 1f;
                }

                fourCount += Time.deltaTime * speedMultiplier;
                if (fourCount > 4f)
                {
                    fourCount -= 4f;
                }

                yield return null;
            }
        }
        #endregion
    }
}
