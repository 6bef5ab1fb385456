/*
 * Checks the coroutine and awaitable helpers against frames stepped by UnityHost, where 90 frames
 * count as 1.5 s. It covers the Coroutines runner's start, stop, queue, delay and end-of-frame
 * calls, the tween routines with their ease and time-scale choices, and the Awaitables lerps with
 * cancellation. It also covers the RhythmManager, TrackInstances and Singleton bases. Frames waits
 * a set number of frames and then logs its name, so the order of the log shows when each routine
 * finished.
 */
using System.Collections;
using System.Collections.Generic;
using MiriNor;
using UnityEngine;
using Xunit;

namespace Tests.MiriNor
{
    public class CoroutineTests
    {
        private static IEnumerator Frames(List<string> log, string name, int frames)
        {
            for (int i = 0; i < frames; i++) yield return null;
            log.Add(name);
        }

        [Fact]
        public void Coroutines_runner_plays_queues_and_stops_routines()
        {
            Kit.Fresh();
            var log = new List<string>();
            Coroutines.PlayCoroutine(Frames(log, "a", 2), () => log.Add("a done"));
            Coroutine stopped = Coroutines.PlayCoroutine(Frames(log, "never", 5));
            // The routine is stopped before any frame runs, so "never" must not appear; stopping
            // null is expected not to fail.
            Coroutines.StopCoroutine(stopped);
            Coroutines.StopCoroutine(null);
            // Each queued routine takes one frame, yet q1 is logged after the 0.2 s invoke, so the
            // queue waits before its first routine; "queue done" comes after q2.
            Coroutines.RoutineQueue(0.5f, () => log.Add("queue done"), Frames(log, "q1", 1), Frames(log, "q2", 1));
            Coroutines.PlayCoroutine(Coroutines.InvokeAction(0.2f, () => log.Add("invoked")));
            Coroutines.PlayCoroutine(Coroutines.EndOfFrame(() => log.Add("end of frame")));
            UnityHost.RunFrames(60);
            // "end of frame" comes first because it fires at the end of the first frame, before
            // a's two frames are done, and "a done" follows a directly.
            Assert.Equal(new[] { "end of frame", "a", "a done", "invoked", "q1", "q2", "queue done" }, log);

            // CoroutineLateUpdate runs its actions once in LateUpdate and goes away
            var late = new GameObject("late").AddComponent<CoroutineLateUpdate>();
            late.InvokeFromLateUpdate(() => log.Add("late"));
            UnityHost.RunFrames(2);
            Assert.Equal("late", log[^1]);
            // A destroyed Unity object compares equal to null through its overloaded == operator,
            // so this shows the component has been destroyed.
            Assert.True(late == null);
        }

        [Fact]
        public void Tweens_reach_their_targets_with_the_chosen_ease()
        {
            Kit.Fresh();
            var target = new GameObject("target").transform;
            var values = new List<float>();
            bool done = false;
            Coroutines.PlayCoroutine(Coroutines.FloatLerp(values.Add, 10f, 20f, 1f, EaseType.EaseIn, CalculateType.Cubic, () => done = true));
            Coroutines.PlayCoroutine(Coroutines.LocalScaleLerp(target, new Vector3(2, 2, 2), 0.5f, EaseType.EaseOutBack));
            Coroutines.PlayCoroutine(Coroutines.LocalPositionLerp(target, Vector3.zero, new Vector3(0, 5, 0), animationDuration: 0.5f, easeType: EaseType.InOut));
            UnityHost.RunFrames(30);                          // half the time of the float tween
            Assert.False(done);
            float half = values[^1];
            Assert.InRange(half, 11f, 11.6f);                 // cubic ease-in: about 10 + 10 * 0.5^3
            // 70 frames in all pass 1 s, so every tween in this batch has ended exactly at its
            // target, including the overshooting EaseOutBack scale.
            UnityHost.RunFrames(40);
            Assert.True(done);
            Assert.Equal(20f, values[^1]);
            Assert.True(Kit.Near(target.localScale, new Vector3(2, 2, 2)));
            Assert.True(Kit.Near(target.localPosition, new Vector3(0, 5, 0)));

            var rect = Kit.Rect("rect");
            var image = rect.gameObject.AddComponent<UnityEngine.UI.Image>();
            // This batch lasts 0.3 s, about 18 frames, so 25 frames are enough for all three
            // routines to end at their targets.
            Coroutines.PlayCoroutine(Coroutines.AnchoredPositionLerp(rect, new Vector2(30, 40), 0.3f, EaseType.EaseOut));
            Coroutines.PlayCoroutine(Coroutines.ColorLerp(image, Color.red, 0.3f, EaseType.Linear, CalculateType.Cubic, null));
            Coroutines.PlayCoroutine(Coroutines.RoutineBlocksLerp(0.3f, EaseType.BackOut, CalculateType.Custom, null,
                new FloatRoutineBlock(f => values.Add(f), 0f, 1f)));
            UnityHost.RunFrames(25);
            Assert.True(Kit.Near(rect.anchoredPosition, new Vector2(30, 40)));
            Assert.Equal(Color.red, image.color);
            Assert.Equal(1f, values[^1]);
        }

        [Fact]
        public void Unscaled_tweens_run_while_time_is_paused_and_scaled_ones_wait()
        {
            Kit.Fresh();
            float scaled = 0f, unscaled = 0f;
            // Time.timeScale is global, so the test sets it back to 1 at its end.
            Time.timeScale = 0f;
            Coroutines.PlayCoroutine(Coroutines.FloatLerp(f => scaled = f, 0f, 1f, 0.2f, EaseType.Linear, CalculateType.Scaled));
            Coroutines.PlayCoroutine(Coroutines.FloatLerp(f => unscaled = f, 0f, 1f, 0.2f, EaseType.Linear, CalculateType.UnScaled));
            // 20 frames are about 0.33 s, past the 0.2 s duration, yet the scaled tween has not
            // moved.
            UnityHost.RunFrames(20);
            Assert.Equal(0f, scaled);
            Assert.Equal(1f, unscaled);
            Time.timeScale = 1f;
        }

        [Fact]
        public void Awaitables_lerps_reach_targets_and_cancel()
        {
            Kit.Fresh();
            float value = 0f; Vector3 v3 = Vector3.zero; Color color = Color.black; float angle = 0f;
            bool done = false;
            async void run()
            {
                await Awaitables.Do_FloatLerp(f => value = f, 0f, 8f, 0.5f, EaseType.EaseInQuad);   // curve taken from the ease
                await Awaitables.Do_Vector3Lerp(v => v3 = v, Vector3.zero, Vector3.one, 0.2f, EaseType.None);
                await Awaitables.Do_ColorLerp(c => color = c, Color.black, Color.white, 0.2f, EaseType.EaseOut, CalculateType.Sine);
                // The angle goes from 350 to 10 degrees, and the check takes it modulo 360, so it
                // only has to land on 10 around the circle.
                await Awaitables.Do_AngleLerp(a => angle = a, 350f, 10f, 0.2f, new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)));
                done = true;
            }
            run();
            UnityHost.RunFrames(15);
            // 15 frames are 0.25 s, half of 0.5 s, and a quad ease-in gives 8 × 0.5² = 2, inside
            // the allowed 1.2 to 2.8.
            Assert.InRange(value, 1.2f, 2.8f);                  // quad ease-in near a quarter of the way at half time
            Assert.True(UnityHost.RunUntil(() => done, 200));
            Assert.Equal(8f, value);
            Assert.Equal(Vector3.one, v3);
            Assert.Equal(Color.white, color);
            Assert.True(Kit.Near(Mathf.Repeat(angle, 360f), 10f));

            var cancel = new AwaitableCancelToken();
            float cancelled = 0f;
            bool cancelDone = false;
            async void runCancelled()
            {
                await Awaitables.Do_Lerp(f => cancelled = f, 1f, EaseType.Linear, CalculateType.Linear, cancel);
                cancelDone = true;
            }
            runCancelled();
            UnityHost.RunFrames(10);
            // Cancelling after 10 frames is about 0.17 s into the 1 s linear lerp, which is why
            // the value is expected between 0.1 and 0.3.
            cancel.Do_Cancel();
            UnityHost.RunFrames(80);
            // The await still completes after cancelling, so the code after it runs.
            Assert.True(cancelDone);
            Assert.InRange(cancelled, 0.1f, 0.3f);             // stopped where it was

            var routineToken = new AwaitableCancelToken();
            bool routineDone = false;
            var log = new List<string>();
            async void runRoutine()
            {
                await Awaitables.Do_PlayRoutine(Frames(log, "routine", 3));
                // This routine needs 100 frames, and cancelling about 10 frames in ends the await.
                // The extra 120 frames show the routine itself stopped, since "stopped" is never
                // logged.
                await Awaitables.Do_PlayRoutine(Frames(log, "stopped", 100), routineToken);
                routineDone = true;
            }
            runRoutine();
            UnityHost.RunFrames(10);
            routineToken.Do_Cancel();
            Assert.True(UnityHost.RunUntil(() => routineDone, 10));
            UnityHost.RunFrames(120);
            Assert.Equal(new[] { "routine" }, log);
        }

        [Fact]
        public void Singletons_rhythm_and_instance_tracking_follow_the_objects()
        {
            Kit.Fresh();
            Assert.False(Beat.HasInstance);
            Beat beat = Beat.Instance;
            Assert.Same(beat, Beat.Instance);
            // typeof(Beat) prints the nested name Tests.MiriNor.CoroutineTests+Beat, and the
            // created object carries that text between << and >>.
            Assert.Equal("<<" + typeof(Beat) + ">>", beat.gameObject.name);
            UnityHost.RunFrames(90);                          // 1.5 s
            Assert.InRange(beat.oneCount, 0.45f, 0.55f);
            Assert.InRange(beat.fourCount, 1.45f, 1.55f);
            Assert.InRange(beat.bounceCount, 0.7f, 0.8f);

            var a = new GameObject("a").AddComponent<Tracked>();
            var b = new GameObject("b").AddComponent<Tracked>();
            Assert.Equal(2, Tracked.Get_InstanceCount());
            // Deactivating b drops it from the tracked list, leaving a at index 0.
            b.gameObject.SetActive(false);
            Assert.Same(a, Tracked.Get_Instance(0));
            Assert.Equal(1, Tracked.Get_InstanceCount());
            // Opting a out of tracking removes it as well, although it stays active.
            a.Do_SetIgnoreTrackInstances(true);
            Assert.Equal(0, Tracked.Get_InstanceCount());

            var single = new GameObject("single").AddComponent<Only>();
            Assert.Same(single, Only.Instance);
            // Destroy takes effect at the end of the frame, so a frame is run before Instance is
            // expected to be null.
            Object.Destroy(single.gameObject);
            UnityHost.RunFrames(1);
            Assert.Null(Only.Instance);
        }

        public class Beat : RhythmManager<Beat> { }
        public class Tracked : TrackInstances<Tracked> { }
        public class Only : Singleton<Only> { }
    }
}
