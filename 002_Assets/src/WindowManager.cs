/*
 * Keeps a stack of UI windows built from registered prefabs, where only the newest is shown and
 * those beneath it stay hidden until it closes. Do_AddWindow finds a prefab by its key, hides the
 * current top window and instantiates the new one stretched over this object. Do_CloseWindow
 * removes a window and then either shows the one below it or, when the stack is empty, hides the
 * manager. The first window to open activates the manager, takes an input token and a time token,
 * and fades the darkening overlay in; closing the last one returns both tokens and fades the
 * overlay out before deactivating. At the end of each day every window is closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiriNor;
using UnityEngine;
using UnityEngine.Events;

namespace SELTAVEL
{
    public class WindowManager : Singleton<WindowManager>, IEndOfDay
    {
        /// <summary>
        /// Duration in seconds of the overlay fade, in both directions.
        /// </summary>
        public const float animateTime = 0.4F;

        /// <summary>
        /// Raised after a new window is pushed onto the stack and before it is shown.
        /// </summary>
        public static UnityEvent onWindowAdded { get; private set; } = new UnityEvent();

        [SerializeField] private Window[] prefabs;
        [SerializeField] private CanvasGroup darkenImage;

        /// <summary>
        /// Open windows in the order they were opened; the last entry is the visible one.
        /// </summary>
        private List<Window> windows = new List<Window>();

        /// <summary>
        /// Held from the moment the first window opens until the last one closes, then returned in
        /// do_HideWindowManager.
        /// </summary>
        private ActionToken freezeTimeToken;
        private ActionToken disableInputToken;

        /// <summary>
        /// The overlay fade that is running, kept so that a new fade can stop it before starting.
        /// </summary>
        private Coroutine darkenRoutine;

        protected override void Awake()
        {
            base.Awake();
            // Starts inactive with a clear overlay; do_ShowWindowManager activates it when the
            // first window is created.
            this.gameObject.SetActive(false);
            darkenImage.alpha = 0;
        }

        public T Do_AddWindow<T>(bool destroyCurrentWindow = false) where T : Window
        {
            var prefab = get_Prefab<T>();
            return do_CreateWindow(prefab, destroyCurrentWindow);
        }

        public void Do_CloseWindow(Window window, bool immediate = false)
        {
            if (window == null)
            {
                return;
            }
            windows.Remove(window);
            if (immediate)
            {
                window.Do_Destroy();
            }
            else
            {
                window.Do_HideWindow(false, true);
            }

            // If windows remain, the new top window is shown again; if none remain, the overlay
            // fades out and the tokens are returned.
            if (windows.Count == 0)
            {
                do_HideWindowManager();
            }
            else
            {
                windows.Last().Do_ShowWindow(true, true);
            }
        }

        public void Do_CloseMostRecent()
        {
            if (windows.Count == 0)
            {
                return;
            }

            Do_CloseWindow(windows.Last());
        }

        public void Do_CloseAll()
        {
            if (windows.Count == 0)
            {
                return;
            }

            var first = windows[0];
            // Destroys windows from the top down to index 1 without animation. With 3 windows, i=1
            // destroys index 2 and i=2 destroys index 1. Index 0 is kept so it goes through
            // Do_CloseWindow, which animates it out and, because the list is now empty, hides the
            // manager.
            for (int i = 1; i < windows.Count; i++)
            {
                windows[windows.Count - i].Do_Destroy();
            }
            windows.Clear();

            Do_CloseWindow(first);
        }

        public void On_EndOfDay(int day)
        {
            Do_CloseAll();
        }

        private static string get_PrefabKey(Type type)
        {
            return type.Name;
        }

        private T get_Prefab<T>() where T : Window
        {
            var key = get_PrefabKey(typeof(T));
            foreach (var prefab in prefabs)
            {
                if (prefab.Get_PrefabKey() == key)
                {
                    return prefab as T;
                }
            }
            // Logs the missing key and returns null; do_CreateWindow passes that null back, so
            // Do_AddWindow returns null for a type with no registered prefab.
            Debug.LogError(key);
            return default(T);
        }

        private T do_CreateWindow<T>(T prefab, bool destroyCurrentWindow) where T : Window
        {
            if (prefab == null)
            {
                return default(T);
            }

            // True when another window is already open. The value is passed to the new window's
            // Do_ShowWindow; for the first window the manager itself is brought up instead.
            bool show = windows.Count > 0;

            if (!show)
            {
                do_ShowWindowManager();
            }
            else
            {
                var prev = windows.Last();
                windows.Last().Do_HideWindow(true, destroyCurrentWindow);
                // Because the replaced window is dropped from the list, closing the new window
                // later reveals the window beneath it, not the replaced one.
                if (destroyCurrentWindow)
                {
                    windows.Remove(prev);
                }
            }

            var window = GameObject.Instantiate(prefab, this.transform);

            // Makes the window fill the manager: anchors go to the parent's corners and both
            // offsets are zero.
            var rectT = window.GetComponent<RectTransform>();
            rectT.anchorMin = Vector2.zero;
            rectT.anchorMax = Vector2.one;
            rectT.offsetMin = Vector2.zero;
            rectT.offsetMax = Vector2.zero;

            windows.Add(window);
            onWindowAdded?.Invoke();

            window.Do_ShowWindow(show, false);

            return window;
        }

        private void do_ShowWindowManager()
        {
            this.gameObject.SetActive(true);
            InputManager.Instance.disableInput.Do_RefreshToken(ref disableInputToken);
            TimeManager.Instance.pauseTokenKeeper.Do_RefreshToken(ref freezeTimeToken);

            if (darkenRoutine != null)
            {
                StopCoroutine(darkenRoutine);
            }
            // Fades from the current alpha rather than from 0, so a fade-out that was interrupted
            // partway continues smoothly up to 1.
            darkenRoutine = StartCoroutine(MiriNor.Coroutines.FloatLerp(
                            new Coroutines.FloatChange((float alpha) => { darkenImage.alpha = alpha; }),
                            darkenImage.alpha, 1, animateTime, EaseType.Linear));
        }
        private void do_HideWindowManager()
        {
            ActionToken.Do_Return(ref disableInputToken);
            ActionToken.Do_Return(ref freezeTimeToken);

            if (darkenRoutine != null)
            {
                StopCoroutine(darkenRoutine);
            }
            // Eases the alpha down to 0 over animateTime, and the manager is deactivated in the
            // completion callback after the fade.
            darkenRoutine = StartCoroutine(MiriNor.Coroutines.FloatLerp(
                            new Coroutines.FloatChange(delegate(float f) { darkenImage.alpha = f; }),
                            darkenImage.alpha, 0, animateTime, EaseType.EaseIn, CalculateType.Exponential, () =>
                            {
                                this.gameObject.SetActive(false);
                            }));
        }
    }
}
