/*
 * Drives a SplashPlayer and an ImageViewer through simulated frames, clicks, wheel scrolls, drags
 * and two-finger touches, then checks visibility, fade alpha, elapsed time, and the image's size,
 * scale and position. Each test resets with Kit.Fresh, builds a canvas, and assigns private
 * serialized fields by name with Kit.Set inside UnityHost.BuildScene. It then calls the
 * behaviours' public Do_ methods and advances frames to let their timed animations progress.
 */
using System.Collections.Generic;
using MiriNor;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Touch = UnityEngine.InputSystem.EnhancedTouch.Touch;

namespace Tests.MiriNor
{
    public class SplashAndViewerTests
    {
        /// <summary>
        /// Builds a splash on a new rect under the given parent and gives it its own CanvasGroup
        /// through the private canvasGroup field; the fade checks later read that group's alpha.
        /// </summary>
        private static Splash NewSplash(string name, Transform parent)
        {
            var rt = Kit.Rect(name, parent);
            var splash = rt.gameObject.AddComponent<Splash>();
            Kit.Set(splash, "canvasGroup", rt.gameObject.AddComponent<CanvasGroup>());
            return splash;
        }

        [Fact]
        public void SplashPlayer_plays_each_splash_and_a_tap_skips_one()
        {
            Kit.Fresh();
            RectTransform canvas = Ui.Canvas();
            // The large image is both the parent of the splashes and the object the player is
            // added to, so the skip click later lands on the player's own object.
            Image screen = Ui.Image("splashes", canvas, Vector2.zero, new Vector2(4000, 4000));
            Splash logo = NewSplash("logo", screen.transform), partner = NewSplash("partner", screen.transform), removed = NewSplash("removed", screen.transform);
            SplashPlayer player = null;
            UnityHost.BuildScene(() =>
            {
                player = screen.gameObject.AddComponent<SplashPlayer>();
                Kit.Set(player, "splashes", new[] { logo, partner, removed });
            });
            Assert.False(logo.gameObject.activeSelf);
            // The removed splash is dropped before any play call, so the partner becomes the last
            // one in the run and is never followed by the removed one.
            player.Do_RemoveSplash(removed);

            bool complete = false;
            player.Do_PlaySplashes(() => complete = true);
            UnityHost.RunFrames(20);
            Assert.True(logo.gameObject.activeSelf);
            // Twenty frames in, the logo is part way through its fade, so the alpha is expected
            // strictly between its end values rather than at 0 or 1.
            float fading = logo.GetComponent<CanvasGroup>().alpha;
            Assert.InRange(fading, 0.1f, 0.99f);
            Assert.True(UnityHost.RunUntil(() => !logo.gameObject.activeSelf, 200));      // fade in, hold, fade out
            // The time window pins the whole fade-in, hold and fade-out of the first splash to
            // roughly three seconds of game time.
            Assert.InRange(Time.time, 2.9f, 3.2f);
            Assert.True(UnityHost.RunUntil(() => partner.gameObject.activeSelf, 40));    // after a short pause

            PointerHost.Do_Click(screen.gameObject);                        // skip the partner splash
            UnityHost.RunFrames(3);
            Assert.False(partner.gameObject.activeSelf);
            // With the removed splash gone, skipping the partner ends the sequence, so the
            // completion callback has already fired a few frames later.
            Assert.True(complete);
            Assert.False(removed.gameObject.activeSelf);

            // stopping mid-way hides the splashes and may report completion
            complete = false;
            player.Do_PlaySplashes(() => complete = true);
            UnityHost.RunFrames(10);
            // Stopping with true is the case checked here: the splash is hidden at once and the
            // completion callback still runs.
            player.Do_StopSplashes(true);
            Assert.False(logo.gameObject.activeSelf);
            Assert.True(complete);
            player.Do_RemoveSplash(logo);
            player.Do_RemoveSplash(partner);
            complete = false;
            player.Do_PlaySplashes(() => complete = true);                  // nothing left to play
            UnityHost.RunFrames(3);
            // An empty sequence still reports completion within a few frames instead of never
            // finishing.
            Assert.True(complete);
        }

        [Fact]
        public void ImageViewer_fits_the_image_then_zooms_and_drags()
        {
            Kit.Fresh();
            RectTransform canvas = Ui.Canvas();
            Image frame = Ui.Image("frame", canvas, Vector2.zero, new Vector2(600, 400));
            RectTransform image = Kit.Rect("image", frame.transform);
            ImageViewer viewer = null;
            UnityHost.BuildScene(() =>
            {
                viewer = frame.gameObject.AddComponent<ImageViewer>();
                Kit.Set(viewer, "frameRectT", frame.rectTransform);
                Kit.Set(viewer, "imageRectT", image);
                Kit.Set(viewer, "rawImage", image.gameObject.AddComponent<RawImage>());
            });
            // The 472 by 136 texture already fits inside the 600 by 400 frame, so its size is kept
            // rather than scaled up.
            viewer.Do_SetTexture(new Texture2D(472, 136));
            viewer.Do_SetInputEnabled(true);
            Assert.Equal(new Vector2(472, 136), image.sizeDelta);          // fits inside the frame minus padding
            // (300, 200) is half of the 600 by 400 frame, the frame's centre.
            Assert.Equal(new Vector2(300, 200), image.anchoredPosition);

            Vector2 centre = PointerHost.Get_ScreenPosition(frame.gameObject);
            PointerHost.Do_Scroll(centre, 1);                              // wheel zooms in a step
            UnityHost.RunFrames(20);
            // One wheel step eases the scale from 1 to 1.45 over the twenty frames.
            Assert.True(Kit.Near(image.localScale.x, 1.45f));
            PointerHost.Do_Drag(centre, centre + new Vector2(100, 0), 10);
            // A 100-pixel drag has to move the image past 330, at least 30 pixels to the right of
            // its centred 300.
            Assert.True(image.anchoredPosition.x > 330);                    // follows the drag
            UnityHost.RunFrames(30);
            Vector2 settled = image.anchoredPosition;
            // Worked bound: 472 × 1.45 = 684.4, half is 342.2, plus the 300 centre is 642.2, and
            // 64 more allows slack, so x must end at or below about 706.2.
            Assert.True(settled.x <= 300 + 472 * 1.45f * 0.5f + 64);        // springs back inside the frame

            // two fingers spreading apart zoom in
            Touch.Do_Begin(1, centre - new Vector2(50, 0));
            Touch.Do_Begin(2, centre + new Vector2(50, 0));
            UnityHost.RunFrames(2);
            // Each step moves both fingers 10 further out, ending 150 each side and 300 apart,
            // three times the starting gap, so the expected scale is 1.45 × 3.
            for (int i = 1; i <= 10; i++)
            {
                Touch.Do_Move(1, centre - new Vector2(50 + i * 10, 0));
                Touch.Do_Move(2, centre + new Vector2(50 + i * 10, 0));
                UnityHost.RunFrames(1);
            }
            Touch.Do_End(1); Touch.Do_End(2);
            UnityHost.RunFrames(20);
            Assert.True(Kit.Near(image.localScale.x, 1.45f * 3f, 0.05f));

            // With input disabled, the three wheel steps out must leave the pinch-zoomed scale
            // untouched.
            viewer.Do_SetInputEnabled(false);
            PointerHost.Do_Scroll(centre, -3);
            UnityHost.RunFrames(20);
            Assert.True(Kit.Near(image.localScale.x, 1.45f * 3f, 0.05f));

            // Clearing the texture hides the image object instead of leaving it showing an empty
            // texture.
            viewer.Do_SetTexture(null);
            Assert.False(image.gameObject.activeSelf);
        }
    }
}
