/*
 * Exercises the MiriNor UI controls in a built scene through simulated pointer input: PointerHost
 * presses, releases, drags and clicks, and UnityHost.RunFrames moves time on so that animations
 * and colour changes settle. Each test starts with Kit.Fresh, builds a canvas and images with Ui,
 * and adds the control inside Kit.Scene or UnityHost.BuildScene, setting fields by name with
 * Kit.Set; Kit.Get reads fields back. The checks cover the events a control raises, the colours it
 * shows, the objects it switches and the sounds it plays. They also cover how disabling input by a
 * setter, an ActionToken or a CanvasGroup stops it.
 */
using System.Collections.Generic;
using MiriNor;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests.MiriNor
{
    public class ControlTests
    {
        /// <summary>
        /// True if any AudioSource in the scene is playing the given clip right now; used to time
        /// the toggle sound against press and release.
        /// </summary>
        private static bool Playing(AudioClip clip) =>
            System.Array.Exists(Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None), s => s.clip == clip && s.isPlaying);

        [Fact]
        public void MH_Button_fires_after_a_click_and_honours_disabled_input()
        {
            // Starts from a fresh scene before building the canvas.
            Kit.Fresh();
            RectTransform canvas = Ui.Canvas();
            Image graphic = Ui.Image("button", canvas, Vector2.zero, new Vector2(200, 80));
            graphic.color = new Color(0.2f, 0.4f, 0.8f);
            // The component is added and given its graphic inside Kit.Scene, which returns the
            // button for the checks below.
            var button = Kit.Scene(() =>
            {
                var b = graphic.gameObject.AddComponent<MH_Button>();
                Kit.Set(b, "buttonGraphic", graphic);
                return b;
            });
            int pressed = 0;
            button.onInteracted.AddListener(() => pressed++);

            PointerHost.Do_Press(button.gameObject);
            // Fifteen frames let the press tint take effect before the colour is read.
            UnityHost.RunFrames(15);
            Assert.NotEqual(new Color(0.2f, 0.4f, 0.8f), graphic.color);       // tinted while down
            PointerHost.Do_Release();
            UnityHost.RunFrames(20);
            // onInteracted fires on release, not on press, so the count reaches 1 only now; after
            // 20 frames the press animation has brought animateAnchor back to scale one.
            Assert.Equal(1, pressed);
            Assert.True(Kit.Near(Kit.Get<RectTransform>(button, "animateAnchor").localScale, Vector3.one));

            // pressing and dragging off the button does not press it
            PointerHost.Do_Drag(button.gameObject, new Vector2(5, 5));
            UnityHost.RunFrames(20);
            Assert.Equal(1, pressed);

            // Do_DisableInput hands back a token; while that token is held, the click below does
            // not count, so pressed stays at 1.
            ActionToken token = button.Do_DisableInput();
            PointerHost.Do_Click(button.gameObject);
            UnityHost.RunFrames(20);
            Assert.Equal(1, pressed);
            // The setter turns input off as well, and the disabled colour shows.
            button.Do_SetInputEnabled(false, true);
            Assert.NotEqual(new Color(0.2f, 0.4f, 0.8f), graphic.color);       // disabled colour shown
            // Returning the token by ref and turning the setter back on bring back the button's
            // original colour.
            ActionToken.Do_Return(ref token);
            button.Do_SetInputEnabled(true, true);
            Assert.Equal(new Color(0.2f, 0.4f, 0.8f), graphic.color);

            // a canvas group that is not interactable blocks the button
            var group = canvas.gameObject.AddComponent<CanvasGroup>();
            group.interactable = false;
            // Deactivating and reactivating the button makes it see the new CanvasGroup, whose
            // interactable false now reports input as disabled.
            button.gameObject.SetActive(false);
            button.gameObject.SetActive(true);
            Assert.False(button.Get_IsInputEnabled());
        }

        [Fact]
        public void MH_ButtonColored_and_toggles_switch_colours_objects_and_state()
        {
            Kit.Fresh();
            RectTransform canvas = Ui.Canvas();
            Image baseGraphic = Ui.Image("colored", canvas, new Vector2(-200, 0), new Vector2(100, 60));
            var colored = Kit.Scene(() =>
            {
                var c = baseGraphic.gameObject.AddComponent<MH_ButtonColored>();
                Kit.Set(c, "baseGraphics", new Graphic[] { baseGraphic });
                return c;
            });
            // ButtonColors is built from one set; the checks show its third colour, the blue, as
            // the resting base colour.
            var colors = new ButtonColors(new ButtonColorsSet(Color.white, Color.white, new Color(0, 0.5f, 1f), Color.black));
            colored.Do_SetButtonColors(colors);
            Assert.Equal(new Color(0, 0.5f, 1f), baseGraphic.color);
            PointerHost.Do_Press(colored.gameObject);
            UnityHost.RunFrames(15);
            // While pressed, the graphic takes the pressed set's base colour, and after release it
            // returns to the resting blue.
            Assert.Equal(colors.pressedSet.baseColor, baseGraphic.color);
            PointerHost.Do_Release();
            UnityHost.RunFrames(15);
            Assert.Equal(new Color(0, 0.5f, 1f), baseGraphic.color);
            // The setter and a token each show the disabled set's base colour; returning the token
            // brings back the resting one.
            colored.Do_SetInputEnabled(false);
            Assert.Equal(colors.disabledSet.baseColor, baseGraphic.color);
            colored.Do_SetInputEnabled(true);
            ActionToken disabling = colored.Do_DisableInput();                 // disabled by a token, not the setter
            Assert.Equal(colors.disabledSet.baseColor, baseGraphic.color);
            ActionToken.Do_Return(ref disabling);
            Assert.Equal(new Color(0, 0.5f, 1f), baseGraphic.color);

            Image toggleGraphic = Ui.Image("toggle", canvas, new Vector2(0, 0), new Vector2(100, 60));
            var on = new GameObject("on"); var off = new GameObject("off");
            // A one-second mono clip (44100 samples at 44100 Hz), so Playing can pick out the
            // toggle's own sound.
            var onClip = AudioClip.Create("toggle on", 44100, 1, 44100, false);
            MH_Toggle toggle = null;
            // The toggle gets its on and off objects and its on sound in the same build step that
            // adds it.
            UnityHost.BuildScene(() =>
            {
                toggle = toggleGraphic.gameObject.AddComponent<MH_Toggle>();
                Kit.Set(toggle, "selectedObjects", new[] { on });
                Kit.Set(toggle, "unselectedObjects", new[] { off });
                Kit.Set(toggle, "toggleOnSfx", new SoundEffect { audioClip = onClip });
            });
            var toggled = new List<bool>();
            toggle.onToggled.AddListener(toggled.Add);
            // Starts unselected: the on object is inactive.
            Assert.False(on.activeSelf);
            PointerHost.Do_Press(toggle.gameObject);
            Assert.False(Playing(onClip));                                    // the toggle sound waits for the release
            PointerHost.Do_Release();
            // The sound starts on release, before any frame has run.
            Assert.True(Playing(onClip));
            UnityHost.RunFrames(20);
            // One toggle event, true, after the release, and the selected objects switched in.
            Assert.Equal(new[] { true }, toggled);
            Assert.True(on.activeSelf && !off.activeSelf);
            // Setting the selection from code switches the objects but adds no onToggled event, so
            // the list still holds one entry.
            toggle.Do_SetSelected(false, true, false);
            Assert.Equal(new[] { true }, toggled);
            Assert.True(off.activeSelf);

            Image sliderToggleGraphic = Ui.Image("sliderToggle", canvas, new Vector2(200, 0), new Vector2(100, 60));
            MH_SliderToggle sliderToggle = null;
            UnityHost.BuildScene(() => sliderToggle = sliderToggleGraphic.gameObject.AddComponent<MH_SliderToggle>());
            // leftMask fill follows the slide: partway after 10 frames, 1 after 50 frames in all,
            // with rightMask at 0.
            Image leftMask = Kit.Get<Image>(sliderToggle, "leftMask");
            PointerHost.Do_Click(sliderToggle.gameObject);
            UnityHost.RunFrames(10);
            Assert.InRange(leftMask.fillAmount, 0.05f, 0.99f);             // sliding
            UnityHost.RunFrames(40);
            Assert.Equal(1f, leftMask.fillAmount);
            Assert.Equal(0f, Kit.Get<Image>(sliderToggle, "rightMask").fillAmount);
        }

        [Fact]
        public void MH_Slider_follows_the_pointer_and_ignores_it_when_disabled()
        {
            Kit.Fresh();
            RectTransform canvas = Ui.Canvas();
            // A rail 400 wide: a drag from 100 left of centre to 100 right runs from 100/400 =
            // 0.25 to 300/400 = 0.75 of its width.
            Image rail = Ui.Image("rail", canvas, Vector2.zero, new Vector2(400, 40));
            MH_Slider slider = null;
            UnityHost.BuildScene(() =>
            {
                slider = Ui.Slider(rail);
            });
            var started = new List<float>(); var values = new List<float>(); var stopped = new List<float>();
            slider.onStartedSliding.AddListener(started.Add);
            slider.onSlideValue.AddListener(values.Add);
            slider.onStoppedSliding.AddListener(stopped.Add);

            Vector2 centre = PointerHost.Get_ScreenPosition(rail.gameObject);
            // Expected within 0.01: started gets 0.25, and the last slide value, the stop value
            // and the fill image all reach 0.75.
            PointerHost.Do_Drag(centre + new Vector2(-100, 0), centre + new Vector2(100, 0));
            UnityHost.RunFrames(2);
            Assert.True(Kit.Near(started[0], 0.25f, 0.01f));
            Assert.True(Kit.Near(values[^1], 0.75f, 0.01f));
            Assert.True(Kit.Near(stopped[^1], 0.75f, 0.01f));
            Assert.True(Kit.Near(Kit.Get<Image>(slider, "fillImage").fillAmount, 0.75f, 0.01f));

            // With smoothing off and 4 segments, values snap to steps of 0.25: a click 60 left of
            // centre lies at (200 − 60)/400 = 0.35, and the nearest step is 0.25.
            slider.smoothSliding = false;
            slider.valueSegments = 4;
            PointerHost.Do_Click(centre + new Vector2(-60, 0));               // snaps to a quarter
            UnityHost.RunFrames(2);
            Assert.Equal(0.25f, stopped[^1], 3);

            // With input off, a drag adds no slide values.
            slider.Do_SetInputEnabled(false);
            int before = values.Count;
            PointerHost.Do_Drag(centre, centre + new Vector2(150, 0));
            UnityHost.RunFrames(2);
            Assert.Equal(before, values.Count);

            // Setting the value from code still updates the fill while input is off.
            slider.Do_SetNormalizedValue(0.5f);
            Assert.Equal(0.5f, Kit.Get<Image>(slider, "fillImage").fillAmount);
            // After Recycle, a click with input turned back on still adds no value.
            slider.Recycle();
            slider.Do_SetInputEnabled(true);
            PointerHost.Do_Click(centre);
            UnityHost.RunFrames(2);
            Assert.Equal(before, values.Count);                               // listeners were recycled
        }
    }
}
