/*
 * Plays camera tours in random order. Each tour snaps the camera to its own transform, zoom and
 * rotation, then moves it toward its end transform, and the arrival callback starts the next tour
 * when auto-play is on. After the last tour the array is reshuffled, so the new cycle starts on a
 * different tour.
 */
using MiriNor;
using NaughtyAttributes;
using UnityEngine;

namespace SELTAVEL
{
    public class CameraTourManager : MonoBehaviour
    {
        [SerializeField] CameraTour[] tours;
        [SerializeField] int testIndex;

        int currentIndex;
        Coroutine tourRoutine;
        [Button("Test")]
        void test_Play()
        {
            do_PlayTour(testIndex, false);
        }
        public void Do_StartTour()
        {
            MiriNor.FrankRandom.Do_ShuffleArray(ref tours);
            do_PlayTour(0, true);
        }

        private void do_PlayTour(int index, bool autoPlayNext)
        {
            // Stops any stored tour routine so a new tour doesn't run alongside an old one.
            if (tourRoutine != null) StopCoroutine(tourRoutine);

            currentIndex = index;
            var tour = tours[index];
            Singleton<CameraControls>.Instance.Do_SnapFocus(tour.transform, zoomPercentage: tour.zoomPercentage);
            Singleton<CameraControls>.Instance.Do_SnapRotation(tour.rotation);
            

            // Each tour gets a random speed factor between 10 and 20. The callback carries
            // autoPlayNext, so the Test button plays only one tour.
            Singleton<CameraControls>.Instance.Do_LookAtTransform(tour.end, zoomPercentage: tour.zoomPercentage, timeMultiplier: Random.Range(10f, 20f), reachedTransformCallback: () => on_TourFinished(autoPlayNext));
        }

        private void on_TourFinished(bool autoPlayNext)
        {
            if (!autoPlayNext) return;

            if (tours == null || tours.Length == 0) return;

            // A single tour is replayed directly, because the reshuffle loop below could never put
            // a different tour first.
            if (tours.Length == 1)
            {
                do_PlayTour(0, true);
                return;
            }

            currentIndex++;
            if (currentIndex >= tours.Length)
            {
                CameraTour lastTour = tours[^1];

                currentIndex = 0;
                
                // Reshuffles until the first tour differs from the one just finished, so the same
                // tour never plays twice in a row.
                do
                {
                    MiriNor.FrankRandom.Do_ShuffleArray(ref tours);
                } while (tours[0] == lastTour);
                
            }

            do_PlayTour(currentIndex, true);
        }
    }

    public class CameraTour : MonoBehaviour
    {
        public Transform end;
        public float zoomPercentage;
        public int rotation;

    }
}
