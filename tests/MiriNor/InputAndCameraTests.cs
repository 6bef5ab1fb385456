/*
 * Drives the camera rig and touch input with simulated pointer, keyboard and touch events. It
 * covers panning with momentum and bounds, disabling input, and zooming by wheel, keys and pinch.
 * It also covers stepped rotation, following a target, and routing a touch on a collider to its
 * listeners, its feedback and a hijacker. Every test calls BuildScene, which nests the camera
 * under drag, rotate, tilt and zoom transforms, hands them to CameraControls, and places a
 * touchable crate at (8, 0.5, 8). xUnit creates a new class instance for each test, so the fields
 * set there belong to that test alone.
 */
using System.Collections.Generic;
using MiriNor;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;
using Touch = UnityEngine.InputSystem.EnhancedTouch.Touch;

namespace Tests.MiriNor
{
    public class InputAndCameraTests
    {
        /// <summary>
        /// Logs the touch callbacks it receives, and writes repeated Input_OnHolding calls in a row
        /// only once, so the log shows the order of phases rather than a frame count.
        /// </summary>
        public class Listener : Touchable
        {
            public List<string> log = new List<string>();
            public override void Input_OnStartTouch(Vector3 worldPosition) => log.Add("start");
            public override void Input_OnHolding() { if (log.Count == 0 || log[^1] != "holding") log.Add("holding"); }
            public override void Input_OnEndTouch() => log.Add("end");
            public override void Input_OnPressed() => log.Add("pressed");
        }

        private InputManager input;
        private CameraControls controls;
        private Camera camera;
        private TouchableEvents crate;
        private Listener listener;
        private MeshRenderer crateRenderer;

        /// <summary>The scene a game with a movable camera has: input manager, camera rig and a touchable object.</summary>
        private void BuildScene()
        {
            Kit.Fresh();
            UnityHost.BuildScene(() =>
            {
                var rig = new GameObject("CameraRig");
                var rotate = new GameObject("Rotate").transform; rotate.SetParent(rig.transform, false);
                var tilt = new GameObject("Tilt").transform; tilt.SetParent(rotate, false);
                // A 50 degree pitch on the tilt transform makes the camera look down at the ground
                // at an angle.
                tilt.localEulerAngles = new Vector3(50, 0, 0);
                var zoom = new GameObject("Zoom").transform; zoom.SetParent(tilt, false);
                camera = new GameObject("Camera").AddComponent<Camera>();
                camera.gameObject.tag = "MainCamera";
                camera.transform.SetParent(zoom, false);
                controls = rig.AddComponent<CameraControls>();
                Kit.Set(controls, "dragTransform", rig.transform);
                Kit.Set(controls, "rotateTransform", rotate);
                Kit.Set(controls, "tiltTransform", tilt);
                Kit.Set(controls, "zoomTransform", zoom);
                Kit.Set(controls, "camera", camera);
                Kit.Set(controls, "zoomCurve", AnimationCurve.Linear(0, 0, 1, 1));

                input = new GameObject("Input").AddComponent<InputManager>();
                Kit.Set(input, "camera", camera);

                var cube = new GameObject("Crate", typeof(BoxCollider), typeof(MeshRenderer));
                cube.transform.position = new Vector3(8, 0.5f, 8);
                crateRenderer = cube.GetComponent<MeshRenderer>();
                listener = cube.AddComponent<Listener>();
                var mesh = cube.AddComponent<TouchableMesh>();
                crate = cube.AddComponent<TouchableEvents>();
                Kit.Set(crate, "visualFeedback", mesh);
                // The crate forwards its touches to listener and shows press feedback through the
                // TouchableMesh beside it.
                Kit.Set(crate, "listeningFor", new Touchable[] { listener });
            });
            UnityHost.RunFrames(2);
        }

        [Fact]
        public void Drag_pans_the_camera_with_momentum_within_its_bounds()
        {
            BuildScene();
            Assert.Equal(InputManager.InputPhase.Idle, input.Get_CurrentInputPhase());
            Vector2 start = new Vector2(Screen.width * 0.3f, Screen.height * 0.3f);
            PointerHost.Do_Drag(start, start + new Vector2(Screen.width * 0.3f, 0), 10);
            // Dragging 30% of the screen to the right should leave the camera more than 0.5 units
            // towards negative x.
            float afterDrag = controls.Get_CameraPosition().x;
            Assert.True(afterDrag < -0.5f);                                   // the world follows the finger
            UnityHost.RunFrames(60);
            Assert.True(controls.Get_CameraPosition().x < afterDrag);        // momentum carries on
            // The reported camera x matches the rig's local x, the drag transform set above.
            Assert.Equal(controls.Get_CameraPosition().x, controls.transform.localPosition.x, 3);

            // Setting bounds clamps the current position at once: the camera was left of −2 and is
            // now exactly at −2.
            controls.Do_SetCameraBounds(new Vector2(-2, -2), new Vector2(2, 2));
            Assert.Equal(-2f, controls.Get_CameraPosition().x);
            Keyboard.current.dKey.Do_SetPressed(true);                         // keyboard pans too
            UnityHost.RunFrames(30);
            Keyboard.current.dKey.Do_SetPressed(false);
            UnityHost.RunFrames(1);
            Assert.True(controls.Get_CameraPosition().x > -2f);

            // While the token is held in disabled, the phase is DISABLED and a drag leaves the
            // camera where it was; returning the token brings back Idle.
            input.disableInput.Do_RefreshToken(ref disabled);
            Assert.Equal(InputManager.InputPhase.DISABLED, input.Get_CurrentInputPhase());
            Vector2 before = controls.Get_CameraPosition();
            PointerHost.Do_Drag(start, start + new Vector2(200, 200), 5);
            Assert.Equal(before, controls.Get_CameraPosition());
            ActionToken.Do_Return(ref disabled);
            Assert.Equal(InputManager.InputPhase.Idle, input.Get_CurrentInputPhase());
        }
        private ActionToken disabled;

        [Fact]
        public void Wheel_keys_and_pinch_zoom_the_camera()
        {
            BuildScene();
            float zoom = controls.Get_ZoomPercentage();
            PointerHost.Do_Scroll(new Vector2(Screen.width / 2f, Screen.height / 2f), 1);
            UnityHost.RunFrames(1);
            // One wheel notch raises the zoom percentage by 0.1, and the camera distance matches
            // Get_ZoomDistance for that percentage.
            Assert.Equal(zoom + 0.1f, controls.Get_ZoomPercentage(), 3);      // one step of ten
            Assert.Equal(controls.Get_ZoomDistance(zoom + 0.1f), controls.Get_CameraDistance(), 3);

            Keyboard.current.pageDownKey.Do_SetPressed(true);
            UnityHost.RunFrames(1);
            Keyboard.current.pageDownKey.Do_SetPressed(false);
            UnityHost.RunFrames(1);
            // One Page Down press takes the zoom from zoom + 0.1 to zoom − 0.1, a change of 0.2.
            Assert.Equal(zoom - 0.1f, controls.Get_ZoomPercentage(), 3);      // two steps back

            float beforePinch = controls.Get_ZoomPercentage();
            Vector2 middle = new Vector2(Screen.width / 2f, Screen.height / 2f);
            // Two touches 100 pixels apart put the manager in MultiTouch.
            Touch.Do_Begin(1, middle - new Vector2(50, 0));
            Touch.Do_Begin(2, middle + new Vector2(50, 0));
            UnityHost.RunFrames(1);
            Assert.Equal(InputManager.InputPhase.MultiTouch, input.Get_CurrentInputPhase());
            // Each frame both fingers move 20 pixels outwards, so the gap grows from 100 to 500
            // pixels over ten frames.
            for (int i = 1; i <= 10; i++)
            {
                Touch.Do_Move(1, middle - new Vector2(50 + i * 20, 0));
                Touch.Do_Move(2, middle + new Vector2(50 + i * 20, 0));
                UnityHost.RunFrames(1);
            }
            Touch.Do_End(1); Touch.Do_End(2);
            UnityHost.RunFrames(3);
            Assert.True(controls.Get_ZoomPercentage() > beforePinch);        // spreading fingers zooms in
            Assert.Equal(InputManager.InputPhase.Idle, input.Get_CurrentInputPhase());
        }

        [Fact]
        public void Camera_rotates_in_steps_and_looks_at_a_moving_target()
        {
            BuildScene();
            var rotations = new List<float>();
            // onRotationChange is static, so the listener is removed again before the test goes
            // on.
            CameraControls.onRotationChange.AddListener(rotations.Add);
            controls.Do_RotateCamera();
            UnityHost.RunFrames(40);
            // One rotation step gives index 1 at 90 degrees, and Do_SetCamera below with index 3
            // gives 270, so each index adds 90 degrees.
            Assert.Equal(1, controls.Get_CameraRotation());
            Assert.Equal(90f, controls.Get_CameraEulerAngle(), 1);
            Keyboard.current.rKey.Do_SetPressed(true);                          // R turns the camera while idle
            UnityHost.RunFrames(1);
            Keyboard.current.rKey.Do_SetPressed(false);
            UnityHost.RunFrames(40);
            Assert.Equal(2, controls.Get_CameraRotation());
            controls.Do_SnapRotation(0);
            Assert.Equal(0f, controls.Get_CameraEulerAngle(), 1);
            CameraControls.onRotationChange.RemoveListener(rotations.Add);

            var target = new GameObject("Horse").transform;
            target.position = new Vector3(10, 0, -5);
            bool reached = false;
            // The camera focuses on the target at zoom 0.9, and the callback sets reached on
            // arrival, which takes more than ten frames.
            controls.Do_LookAtTransform(target, 0.9f, reachedTransformCallback: () => reached = true);
            UnityHost.RunFrames(10);
            Assert.False(reached);
            Assert.True(UnityHost.RunUntil(() => reached, 200));
            // The camera position pairs the target's world x and z, so (10, 0, −5) gives (10, −5).
            Assert.True(Kit.Near(controls.Get_CameraPosition(), new Vector2(10, -5)));
            Assert.Equal(0.9f, controls.Get_ZoomPercentage(), 3);
            target.position = new Vector3(20, 0, 5);
            UnityHost.RunFrames(2);
            Assert.True(Kit.Near(controls.Get_CameraPosition(), new Vector2(20, 5)));   // keeps following
            controls.Do_StopLooking();
            target.position = new Vector3(0, 0, 0);
            UnityHost.RunFrames(2);
            // After Do_StopLooking the camera stays at (20, 5) although the target has moved to
            // the origin.
            Assert.True(Kit.Near(controls.Get_CameraPosition(), new Vector2(20, 5)));

            controls.Do_SetCamera(new Vector2(3, 4), 0.5f, 3);
            Assert.Equal(new Vector2(3, 4), controls.Get_CameraPosition());
            Assert.Equal(270f, controls.Get_CameraEulerAngle(), 1);
            // Do_SnapFocus jumps straight to the target's current place, the origin, with no
            // frames run.
            controls.Do_SnapFocus(target, null);
            Assert.Equal(Vector2.zero, controls.Get_CameraPosition());
        }

        [Fact]
        public void Touching_a_touchable_reaches_its_listeners_its_feedback_and_a_hijacker()
        {
            BuildScene();
            // Centring on (8, 8) puts the crate, at world x 8 and z 8, under the camera.
            controls.Do_SetCamera(new Vector2(8, 8), 0.5f, 0);
            UnityHost.RunFrames(1);
            var mesh = crate.GetComponent<TouchableMesh>();
            // SpecificColor feedback paints the renderer's material gray while pressed and white
            // otherwise.
            mesh.Do_SetTouchableMesh(new TouchableMesh.MeshFeedback
            {
                meshRenderer = crateRenderer, feedbackType = TouchableMesh.PressFeedback.SpecificColor,
                defaultColor = Color.white, pressedColor = Color.gray
            });

            PointerHost.Do_Press(crate.gameObject);
            Assert.Equal(InputManager.InputPhase.SingleTouch, input.Get_CurrentInputPhase());
            // The gray shows on the press itself, before any frame runs.
            Assert.Equal(Color.gray, crateRenderer.material.color);
            UnityHost.RunFrames(5);
            PointerHost.Do_Release();
            Assert.Equal(new[] { "start", "holding", "end", "pressed" }, listener.log);
            Assert.Equal(Color.white, crateRenderer.material.color);

            var hijacker = crate.gameObject.AddComponent<Listener>();
            HijackToken<ITouchable> token = null;
            // While this token is held, the hijacker receives the touch callbacks and the original
            // listener receives none.
            crate.hijackInput.Do_RefreshToken(hijacker, ref token);
            listener.log.Clear();
            PointerHost.Do_Click(crate.gameObject);
            Assert.Empty(listener.log);
            Assert.Equal(new[] { "start", "holding", "end", "pressed" }, hijacker.log);

            // The token is returned so events go to the listening list again, and then listener is
            // swapped for other.
            HijackToken<ITouchable>.Do_Return(ref token);
            crate.Do_RemoveListeningForInterface(listener);
            var other = crate.gameObject.AddComponent<Listener>();
            crate.Do_AddListeningForInterface(other);
            PointerHost.Do_Click(crate.gameObject);
            Assert.Empty(listener.log);
            Assert.Contains("pressed", other.log);

            // pressing and dragging away ends the touch without a press
            other.log.Clear();
            Vector2 at = PointerHost.Get_ScreenPosition(crate.gameObject);
            // The drag moves up by 30% of the screen, away from the crate, so the touch ends
            // without a press.
            PointerHost.Do_Drag(at, at + new Vector2(0, Screen.height * 0.3f), 5);
            Assert.Equal("end", other.log[^1]);
            Assert.DoesNotContain("pressed", other.log);
        }
    }
}
