/*
 * Singleton MonoBehaviour that starts and stops coroutines on behalf of other code. Its queue
 * method runs the given routines one after another, after an optional delay.
 */
using System;
using System.Collections;
using UnityEngine;

namespace MiriNor
{
    public class CoroutineObject : SingletonCreator<CoroutineObject>
    {
        public Coroutine Do_PlayCoroutine(IEnumerator coroutine)
        {
            return StartCoroutine(coroutine);
        }

        public void Do_StopRoutine(Coroutine routine)
        {
            // A null handle is ignored.
            if (routine != null)
            {
                StopCoroutine(routine);
            }
        }

        public void Do_PlayRoutineQueue(float delay, Action onComplete, params IEnumerator[] routines)
        {
            IEnumerator RoutineOfCoroutines()
            {
                // A delay of 0 or less skips the wait, so the first routine starts when the queue
                // starts.
                if (delay > 0)
                {
                    yield return new WaitForSeconds(delay);
                }

                for (int i = 0; i < routines.Length; i++)
                {
                    // Yielding the started Coroutine waits until it finishes before the next one
                    // starts.
                    yield return StartCoroutine(routines[i]);
                }

                // onComplete runs only after the last routine ends. It can be null.
                onComplete?.Invoke();
            }

            StartCoroutine(RoutineOfCoroutines());
        }
    }
}
