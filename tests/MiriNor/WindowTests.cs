/*
 * Builds window prefabs in code and drives a WindowManager and a WindowManager_Popups through
 * adding, stacking, replacing and closing windows over simulated frames. InfoWindow logs each show
 * and hide hook, so the logs record the order of lifecycle calls; ConfirmWindow is a second type
 * with the same hooks. Prefab fills a window's private fields by name, and Manager puts the
 * manager on a stretched canvas child whose CanvasGroup also serves as the darkening background.
 */
using System.Collections.Generic;
using System.Linq;
using MiriNor;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.MiriNor
{
    public class WindowTests
    {
        public class InfoWindow : Window
        {
            public List<string> log = new List<string>();
            public override void On_BeforeShow() => log.Add("before show");
            public override void On_AfterShow() => log.Add("after show");
            public override void On_BeforeHide() => log.Add("before hide");
            public override void On_AfterHide() => log.Add("after hide");
        }
        public class ConfirmWindow : InfoWindow { }

        /// <summary>
        /// Creates the prefab under the window type's name and sets the key that string lookups
        /// such as Do_AddWindow("Info") use; one panel is both the window rect and the animated
        /// rect.
        /// </summary>
        private static T Prefab<T>(string key) where T : Window
        {
            // what the window prefab holds: its panel, the animated part and the blocker that catches input while animating
            var go = UnityHost.CreatePrefab(typeof(T).Name, typeof(RectTransform), typeof(CanvasGroup), typeof(T));
            T window = go.GetComponent<T>();
            RectTransform panel = Kit.Rect("Panel", go.transform, new Vector2(400, 300));
            var blocker = new GameObject("RaycastBlocker");
            blocker.transform.SetParent(go.transform, false);
            Kit.Set(window, "prefabKey", key);
            Kit.Set(window, "canvasGroup", go.GetComponent<CanvasGroup>());
            Kit.Set(window, "windowRectT", panel);
            Kit.Set(window, "animateRectT", panel);
            Kit.Set(window, "raycastBlocker", blocker);
            foreach (string sound in new[] { "openWindowSfx", "closeWindowSfx", "showWindowSfx", "hideWindowSfx" })
                Kit.Set(window, sound, new SoundEffect());
            RectTransform close = Kit.Rect("Close", panel, new Vector2(60, 60));
            close.gameObject.AddComponent<UnityEngine.UI.Image>();
            // The close button animates its own rect and is the one clicked at the end of the
            // immediate-window test.
            var closeButton = close.gameObject.AddComponent<MH_Button>();
            Kit.Set(closeButton, "animateAnchor", close);
            Kit.Set(window, "closeButton", closeButton);
            Kit.Set(window, "canBeManuallyClosed", true);
            return window;
        }

        /// <summary>
        /// The type argument picks the manager class to add; the manager's own CanvasGroup is the
        /// darkening image, so its alpha shows whether the background is darkened.
        /// </summary>
        private static WindowManager Manager<T>(params Window[] prefabs) where T : WindowManager
        {
            WindowManager manager = null;
            UnityHost.BuildScene(() =>
            {
                var go = new GameObject("Windows", typeof(RectTransform), typeof(CanvasGroup));
                var rt = (RectTransform)go.transform;
                rt.SetParent(Ui.Canvas(), false);
                // Anchors stretched to the full canvas with zero size delta, so the manager covers
                // the whole canvas.
                rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.sizeDelta = Vector2.zero;
                manager = go.AddComponent<T>();
                Kit.Set(manager, "isSingleton", true);
                Kit.Set(manager, "prefabs", prefabs);
                Kit.Set(manager, "darkenImage", go.GetComponent<CanvasGroup>());
            });
            return manager;
        }

        private static CanvasGroup Group(Window w) => Kit.Get<CanvasGroup>(w, "canvasGroup");
        private static GameObject Blocker(Window w) => Kit.Get<GameObject>(w, "raycastBlocker");

        [Fact]
        public void WindowManager_adds_stacks_replaces_and_closes_windows_with_animation()
        {
            Kit.Fresh();
            WindowManager manager = Manager<WindowManager>(Prefab<InfoWindow>("Info"), Prefab<ConfirmWindow>("Confirm"));
            Assert.Same(manager, WindowManager.Instance);
            // The manager's object stays inactive until a window is added.
            Assert.False(manager.gameObject.activeSelf);

            InfoWindow info = manager.Do_AddWindow<InfoWindow>();
            Assert.True(manager.gameObject.activeSelf);
            UnityHost.RunFrames(5);
            Assert.True(Blocker(info).activeSelf);                       // blocks input while animating
            UnityHost.RunFrames(40);
            Assert.Equal(new[] { "before show", "after show" }, info.log);
            Assert.Equal(1f, Group(info).alpha);
            Assert.False(Blocker(info).activeSelf);
            Assert.Equal(1f, manager.GetComponent<CanvasGroup>().alpha);   // background darkened

            // Giving the hidden window a show clip lets the test detect its re-show through an
            // AudioSource playing that clip.
            var showClip = AudioClip.Create("show", 4410, 1, 44100, false);
            Kit.Get<SoundEffect>(info, "showWindowSfx").audioClip = showClip;
            ConfirmWindow confirm = manager.Do_AddWindow<ConfirmWindow>("Confirm");
            UnityHost.RunFrames(60);
            Assert.False(info.gameObject.activeSelf);                    // slid out
            Assert.Equal("after hide", info.log[^1]);
            Assert.Equal("after show", confirm.log[^1]);

            manager.Do_CloseWindow(confirm);
            UnityHost.RunFrames(60);
            // Unity overloads == so that a destroyed object compares equal to null, which is how
            // closed windows are detected here.
            Assert.True(confirm == null);
            Assert.True(info.gameObject.activeSelf);
            Assert.Equal("after show", info.log[^1]);
            Assert.Contains(Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None), s => s.clip == showClip); // show sound of the window shown again

            ConfirmWindow replaced = manager.Do_ReplaceWindow<ConfirmWindow>(info);
            UnityHost.RunFrames(60);
            Assert.True(info == null);
            Assert.True(replaced.gameObject.activeSelf);

            // Adding by key alone, with no type argument.
            manager.Do_AddWindow("Info");
            UnityHost.RunFrames(60);
            // Closing everything destroys each window and then deactivates the manager.
            manager.Do_CloseAll();
            UnityHost.RunFrames(90);
            Assert.True(replaced == null);
            Assert.Empty(Object.FindObjectsByType<InfoWindow>(FindObjectsSortMode.None));
            Assert.False(manager.gameObject.activeSelf);                 // background hidden again
        }

        [Fact]
        public void Immediate_windows_show_at_once_and_the_close_button_closes()
        {
            Kit.Fresh();
            WindowManager manager = Manager<WindowManager_Popups>(Prefab<InfoWindow>("Info"));
            Assert.Same(manager, WindowManager_Popups.PopupInstance);

            // The immediate add skips the animation: full alpha, blocker off, and both show hooks
            // already logged when it returns.
            InfoWindow first = manager.Do_AddWindowImmediate<InfoWindow>();
            Assert.True(first.gameObject.activeInHierarchy);
            Assert.Equal(1f, Group(first).alpha);
            Assert.False(Blocker(first).activeSelf);
            Assert.Equal(new[] { "before show", "after show" }, first.log);

            InfoWindow second = manager.Do_AddWindowImmediate<InfoWindow>("Info");
            // The first window is deactivated at once, and its last logged hook is "before hide".
            Assert.False(first.gameObject.activeSelf);
            Assert.Equal("before hide", first.log[^1]);

            // Closing the top window destroys it and shows the first window again.
            manager.Do_CloseActiveWindow();
            UnityHost.RunFrames(60);
            Assert.True(second == null);
            Assert.True(first.gameObject.activeSelf);

            InfoWindow last = null;
            // With true passed, the earlier window is destroyed within 30 frames after the new one
            // arrives.
            async void addAsync() { last = await manager.Do_AddWindowImmediateAsync<InfoWindow>(true); }
            addAsync();
            Assert.True(UnityHost.RunUntil(() => last != null, 60));
            UnityHost.RunFrames(30);
            Assert.True(first == null);

            // Clicking the close button removes the last window, and with none left the manager
            // hides itself.
            PointerHost.Do_Click(Kit.Get<MH_Interactable>(last, "closeButton").gameObject);
            UnityHost.RunFrames(40);
            Assert.True(last == null);
            Assert.False(manager.gameObject.activeSelf);
        }
    }
}
