using NaughtyAttributes;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MiriNor
{
    /// <summary>
    /// Plays its splashes one after another. A press on the screen skips the splash that is
    /// showing.
    /// </summary>
    public class SplashPlayer : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        private const float timeBeforeSplashes = 0f; // wait before first splash starts
        private const float timeBetweenSplashes = 0.5f; // delay after each non-skipped splash
        private const float timeAfterSplashes = 0f; // wait after splashes end
        [SerializeField] private Splash[] splashes = null; // all splashes to play
        private Coroutine splashRoutine; // cached reference for play/stop functions
        private Action onComplete; // cached onComplete for play/stop functions
        private bool isPressedDown; // track whether is pressing down the screen or not

        private void Awake()
        {
            // Every splash stays hidden until the sequence shows it.
            do_DisableSplashes();
        }

        /// <summary>
        /// Plays all splashes from the array
        /// </summary>
        public void Do_PlaySplashes(Action onComplete)
        {
            // Restarting stops the running sequence. The earlier onComplete is replaced without
            // being called.
            if (splashRoutine != null)
            {
                StopCoroutine(splashRoutine);
            }

            this.onComplete = onComplete;
            splashRoutine = StartCoroutine(SplashRoutine());
        }

        /// <summary>
        /// Stops the splashes dead in their track, skipping all playing
        /// </summary>
        public void Do_StopSplashes(bool invokeOnComplete)
        {
            if (splashRoutine != null)
            {
                StopCoroutine(splashRoutine);
            }

            do_DisableSplashes();

            // With false, onComplete is kept but not called.
            if (invokeOnComplete)
            {
                onComplete?.Invoke();
            }
        }

        /// <summary>
        /// Remove splash from the player
        /// </summary>
        public void Do_RemoveSplash(Splash toRemove)
        {
            // Keeps every entry that differs from toRemove, so all copies of it are removed.
            System.Collections.Generic.List<Splash> newArray = new System.Collections.Generic.List<Splash>();
            foreach (Splash splash in splashes)
            {
                if (splash != toRemove)
                {
                    newArray.Add(splash);
                }
            }
            splashes = newArray.ToArray();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Only records the press. SplashRoutine reads it once per frame and clears it.
            isPressedDown = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            isPressedDown = false;
        }

        /// <summary>
        /// Editor button. It plays without a completion callback.
        /// </summary>
        [Button("Play")]
        private void Play()
        {
            Do_PlaySplashes(null);
        }

        [Button("Stop")]
        private void Stop()
        {
            Do_StopSplashes(false);
        }

        private void do_DisableSplashes()
        {
            foreach (Splash splash in splashes)
            {
                splash.gameObject.SetActive(false);
            }
        }

        private IEnumerator SplashRoutine()
        {
            bool wasSkipped; // tells if finished splash was skipped or not
            bool isFinished; // tells whether splash is finished or not
            do_DisableSplashes(); // disable all splash containers when splashes are played
            // cached waiting variables
            WaitForSeconds waitBeforeSplashes = new WaitForSeconds(timeBeforeSplashes);
            WaitForSeconds waitBetweenSplashes = new WaitForSeconds(timeBetweenSplashes);
            WaitForSeconds waitAfterSplashes = new WaitForSeconds(timeAfterSplashes);

            yield return waitBeforeSplashes;

            // Compared by reference to leave out the gap after the final splash. On an empty array
            // this is null, the loop does not run, and onComplete follows the waits.
            Splash lastSplash = splashes.LastOrDefault(); // cache last splash

            foreach (Splash splash in splashes) // loop through all splashes in player
            {
                isFinished = false;
                wasSkipped = false;

                // The callback sets locals captured by this coroutine, which polls them below.
                splash.Do_PlaySplash((bool skipped) =>
                {
                    wasSkipped = skipped;
                    isFinished = true;
                });

                // Checked once per frame. A press still held from earlier also skips this splash,
                // because the flag is cleared only here or on pointer up.
                while (!isFinished)
                {
                    // wait for skipping until splash is finished
                    if (!isPressedDown)
                    {
                        yield return null;
                    }
                    else
                    {
                        // Cleared so one press skips only one splash.
                        isPressedDown = false;
                        splash.Do_SkipSplash();
                        yield return null;
                    }
                }

                // wait between splashes if splash wasnt skipped and it wasnt last splash
                if (!wasSkipped && splash != lastSplash) yield return waitBetweenSplashes;
            }

            yield return waitAfterSplashes; // wait after splash

            // finished playing splash
            onComplete?.Invoke();
        }
    }
}
