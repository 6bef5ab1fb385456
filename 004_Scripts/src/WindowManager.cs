using NaughtyAttributes;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using static MiriNor.Coroutines;
using System;
using System.Threading.Tasks;
using UnityEngine.Events;

#if UNITY_EDITOR
using UnityEditorInternal;
#endif

namespace MiriNor
{
    public class WindowManager : MonoBehaviour
    {
        private const string addressableError = "WindowManager uses addressables. Please use the Awaitable Do_AddWindow method.";

        private const float showTime = 0.4f;
        private const float hideTime = 0.3f;

        [SerializeField]
        protected bool isSingleton;

        [SerializeField]
        protected bool useAddressables;

        [SerializeField, HideIf(nameof(useAddressables)), Tooltip("If false, the prefab will be found through type checking. If true, the prefabs must have the type as the prefabkey.")]
        protected bool useTypeAsPrefabKey = false;

        [SerializeField, HideIf(nameof(useAddressables))]
        protected Window[] prefabs;

        [SerializeField, Space]
        protected CanvasGroup darkenImage;

        protected List<Window> windows = new();

        public static WindowManager Instance { get; protected set; }

        public static UnityEvent onWindowAdded { get; protected set; } = new();

        protected virtual void Awake()
        {
            if (isSingleton)
                Instance = this;

            gameObject.SetActive(false);

            darkenImage.alpha = 0;
        }

        public T Do_AddWindow<T>() where T : Window
        {
            if (useAddressables)
            {
                Debug.LogError(addressableError);
                return null;
            }

            var prefab = get_ReferencedPrefab<T>();
            var window = do_CreateWindow(prefab);
            do_SpawnWindow(window, false);
            return window;
        }

        public T Do_AddWindow<T>(string prefabKey) where T : Window
        {
            if (useAddressables)
            {
                Debug.LogError(addressableError);
                return null;
            }

            var prefab = get_ReferencedPrefab<T>(prefabKey);
            var window = do_CreateWindow(prefab);
            do_SpawnWindow(window, false);
            return window;
        }
        
        private int index = 0;

        public Window Do_AddWindow(string prefabKey)
        {
            if (useAddressables)
            {
                Debug.LogError(addressableError);
                return null;
            }

            var prefab = get_ReferencedPrefab<Window>(prefabKey);
            var window = do_CreateWindow(prefab);
            do_SpawnWindow(window, false);
            return window;
        }

        public T Do_AddWindowImmediate<T>() where T : Window
        {
            if (useAddressables)
            {
                Debug.LogError(addressableError);
                return null;
            }

            var prefab = get_ReferencedPrefab<T>();
            var window = do_CreateWindow(prefab);
            do_SpawnWindowImmediate(window, false);
            return window;
        }

        public T Do_AddWindowImmediate<T>(string prefabKey) where T : Window
        {
            if (useAddressables)
            {
                Debug.LogError(addressableError);
                return null;
            }

            var prefab = get_ReferencedPrefab<T>(prefabKey);
            var window = do_CreateWindow(prefab);
            do_SpawnWindowImmediate(window, false);
            return window;
        }

        private AwaitableCancelToken cancelToken = new();

        public T Do_ReplaceWindow<T>(Window currentWindow) where T : Window
        {
            if (useAddressables)
            {
                Debug.LogError(addressableError);
                return null;
            }

            if (windows.LastOrDefault() != currentWindow) 
            {
                Debug.LogError("Cannot replace current window. Invalid reference.");
                return Do_AddWindow<T>();
            }

            var prefab = get_ReferencedPrefab<T>();
            var window = do_CreateWindow(prefab);
            do_SpawnWindow(window, true);
            return window;
        }

        public T Do_ReplaceWindow<T>(Window currentWindow, string prefabKey) where T : Window
        {
            if (useAddressables)
            {
                Debug.LogError(addressableError);
                return null;
            }

            if (windows.LastOrDefault() != currentWindow)
            {
                Debug.LogError("Cannot replace current window. Invalid reference.");
                return Do_AddWindow<T>(prefabKey);
            }

            var prefab = get_ReferencedPrefab<T>(prefabKey);
            var window = do_CreateWindow(prefab);
            do_SpawnWindow(window, true);
            return window;
        }

        public async Awaitable<T> Do_AddWindowAsync<T>(bool destroyCurrentWindow = false) where T : Window
        {
            var prefab = useAddressables ? await get_AddressablePrefab<T>() : get_ReferencedPrefab<T>();
            var window = do_CreateWindow(prefab);
            do_SpawnWindow(window, destroyCurrentWindow);

            return window;
        }

        public async Awaitable<T> Do_AddWindowAsync<T>(string prefabKey, bool destroyCurrentWindow = false) where T : Window
        {
            var prefab = useAddressables ? await get_AddressablePrefab<T>(prefabKey) : get_ReferencedPrefab<T>(prefabKey);
            var window = do_CreateWindow(prefab);
            do_SpawnWindow(window, destroyCurrentWindow);

            return window;
        }

        public async Awaitable<T> Do_AddWindowImmediateAsync<T>(bool destroyCurrentWindow = false) where T : Window
        {
            var prefab = useAddressables ? await get_AddressablePrefab<T>() : get_ReferencedPrefab<T>();
            var window = do_CreateWindow(prefab);
            do_SpawnWindow(window, destroyCurrentWindow, 0);

            return window;
        }

        public async Awaitable<T> Do_AddWindowImmediateAsync<T>(string prefabKey, bool destroyCurrentWindow = false) where T : Window
        {
            var prefab = useAddressables ? await get_AddressablePrefab<T>(prefabKey) : get_ReferencedPrefab<T>(prefabKey);
            var window = do_CreateWindow(prefab);
            do_SpawnWindow(window, destroyCurrentWindow, 0);

            return window;
        }

        public async Awaitable<T> Do_ReplaceWindowAsync<T>(Window currentWindow) where T : Window
        {
            if (windows.LastOrDefault() != currentWindow)
            {
                Debug.LogError("Cannot replace current window. Invalid reference.");
                return await Do_AddWindowAsync<T>();
            }

            var prefab = useAddressables ? await get_AddressablePrefab<T>() : get_ReferencedPrefab<T>();
            var window = do_CreateWindow(prefab);
            do_SpawnWindow(window, true);

            return window;
        }

        public async Awaitable<T> Do_ReplaceWindowAsync<T>(Window currentWindow, string prefabKey) where T : Window
        {
            if (windows.LastOrDefault() != currentWindow)
            {
                Debug.LogError("Cannot replace current window. Invalid reference.");
                return await Do_AddWindowAsync<T>(prefabKey);
            }

            var prefab = useAddressables ? await get_AddressablePrefab<T>(prefabKey) : get_ReferencedPrefab<T>(prefabKey);
            var window = do_CreateWindow(prefab);
            do_SpawnWindow(window, true);

            return window;
        }


        private void do_CancelAwaitables()
        {
            cancelToken.Do_Cancel();
            cancelToken = new();
        }


        protected virtual T do_CreateWindow<T>(T prefab) where T : Window
        {
            if (prefab == null)
                return null;

            var window = Instantiate(prefab, transform);
            window.Do_SetWindow(this);
            window.name += $" ({index})";
            index++;

            var rt = window.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;

            window.Do_PrepareWindow();
            return window;
        }

        protected virtual async void do_SpawnWindow(Window window, bool destroyCurrentWindow, float timeMultiplier = 1)
        {
            var currentWindow = windows.LastOrDefault();
            windows.Add(window);
            onWindowAdded?.Invoke();

            do_CancelAwaitables();
            var cancelToken = this.cancelToken;

            if (windows.Count == 1)
            {
                do_ShowWindowManager(cancelToken);

                window.On_BeforeShow();
                window.Do_PlaySoundEffect(Window.SoundEffectType.OpenWindow);
                await do_SpawnAnimation(window, timeMultiplier, cancelToken);

                if (cancelToken.Get_IsCancelled())
                    return;

                window.On_AfterShow();
                return;
            }

            for (int i = 0; i < windows.Count - 2; i++)
            {
                windows[i].gameObject.SetActive(false);
            }

            currentWindow.On_BeforeHide();
            if (destroyCurrentWindow)
            {
                windows.Remove(currentWindow);
                currentWindow.Do_PlaySoundEffect(Window.SoundEffectType.CloseWindow);
                await do_CloseAnimation(currentWindow, timeMultiplier, new());
                currentWindow.Do_Destroy();
            }
            else
            {   
                currentWindow.Do_PlaySoundEffect(Window.SoundEffectType.HideWindow);
                await do_SlideOutAnimation(currentWindow, timeMultiplier, cancelToken);
            }
            if (cancelToken.Get_IsCancelled())
                return;
            currentWindow.On_AfterHide();

            window.On_BeforeShow();
            window.Do_PlaySoundEffect(Window.SoundEffectType.OpenWindow);
            await do_SpawnAnimation(window, timeMultiplier, cancelToken);

            if (cancelToken.Get_IsCancelled())
                return;

            window.On_AfterShow();
        }

        protected virtual void do_SpawnWindowImmediate(Window window, bool destroyCurrentWindow)
        {
            do_CancelAwaitables();

            foreach (var item in windows)
            {
                item.On_BeforeHide();
                item.gameObject.SetActive(false);
            }

            if (windows.Count > 0 & destroyCurrentWindow)
            {
                var last = windows.Last();
                windows.Remove(last);
                last.On_AfterHide();
                last.Do_Destroy();
            }

            windows.Add(window);
            onWindowAdded?.Invoke();
            if (windows.Count == 1)
                do_ShowWindowManager(cancelToken);

            window.gameObject.SetActive(true);
            _ = window.Do_Animate(0, EaseType.Linear, CalculateType.Linear, Vector2.zero, Vector2.zero, Vector3.one, Vector3.one, 1, 1, null);
            window.On_BeforeShow();
            window.On_AfterShow();
        }

        public async void Do_CloseWindow(Window window, bool immediate = false)
        {
            if (window == null)
                return;

            do_CancelAwaitables();
            var cancelToken = this.cancelToken;
            if (windows.Last() != window)
                immediate = true;
            windows.Remove(window);

            if (windows.Count == 0)
                do_HideWindowManager(cancelToken);

            window.On_BeforeHide();
            window.Do_PlaySoundEffect(Window.SoundEffectType.CloseWindow);
            if (!immediate)
                await do_CloseAnimation(window, 1, new());
            window.On_AfterHide();
            window.Do_Destroy();

            if (windows.Count == 0)
                return; //Manager closer already closes the window :P

            if (cancelToken.Get_IsCancelled())
                return;

            var nextWindow = windows.Last();
            nextWindow.On_BeforeShow();
            nextWindow.Do_PlaySoundEffect(Window.SoundEffectType.ShowWindow);
            await do_SlideBackInAnimation(nextWindow, 1, cancelToken);

            if (cancelToken.Get_IsCancelled())
                return;

            nextWindow.On_AfterShow();
        }

        public void Do_CloseActiveWindow()
        {
            if (windows.Count == 0)
                return;

            var window = windows.Last();
            Do_CloseWindow(window);
        }

        public async void Do_CloseAll()
        {
            if (this.windows.Count == 0)
                return;

            var windows = this.windows.ToArray();
            this.windows.Clear();

            var timeMultiplier = 0.5f;

            do_CancelAwaitables();
            var cancelToken = this.cancelToken;

            for (int i = 0; i < windows.Length; i++)
            {
                slideClose(i != 0, windows.Length - 1 - i);

                if (i != 0)
                    await Awaitable.WaitForSecondsAsync(hideTime * timeMultiplier);
            }

            async void slideClose(bool slideIn, int index)
            {
                windows[index].transform.SetAsLastSibling();
                if (slideIn)
                {
                    windows[index].Do_PlaySoundEffect(Window.SoundEffectType.ShowWindow);
                    await do_SlideBackInAnimation(windows[index], timeMultiplier, null);
                }
                if (index == 0 & !cancelToken.Get_IsCancelled())
                    do_HideWindowManager(cancelToken);
                windows[index].On_BeforeHide();
                windows[index].Do_PlaySoundEffect(Window.SoundEffectType.CloseWindow);
                await do_CloseAnimation(windows[index], timeMultiplier, null);
                windows[index].On_AfterHide();
                windows[index].Do_Destroy();                
            }
        }

        protected T get_ReferencedPrefab<T>() where T : Window
        {
            if (useTypeAsPrefabKey)
            {
                var prefabKey = typeof(T).Name;
                return get_ReferencedPrefab<T>(prefabKey);
            }

            foreach (var prefab in prefabs) 
            { 
                if (prefab is T targetPrefab)
                    return targetPrefab;
            }

            Debug.LogError($"WindowManager has not found prefab of type {typeof(T)}");
            return null;
        }

        protected T get_ReferencedPrefab<T>(string prefabKey) where T : Window
        {
            foreach (var prefab in prefabs)
            {
                if (!prefab.Get_IsMatch(prefabKey))
                    continue;

                if (prefab is T targetPrefab)
                    return targetPrefab;
                else
                    Debug.LogError($"Prefab with key {prefabKey} is not of type {typeof(T)}");
            }

            Debug.LogError($"WindowManager has not found prefab of type {typeof(T)}");
            return null;
        }

        protected async Awaitable<T> get_AddressablePrefab<T>() where T : Window
        {
            var instance = typeof(T).Name;
            return await get_AddressablePrefab<T>(instance);
        }

        protected async Awaitable<T> get_AddressablePrefab<T>(string prefabKey) where T : Window
        {
            var task = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>(prefabKey);
            await task.Task;

            var prefab = task.Result.GetComponent<T>();
            return prefab;
        }

        protected virtual async Awaitable do_SpawnAnimation(Window window, float timeMultiplier, AwaitableCancelToken cancelToken)
        {
            var range = new Vector2(0, -50);
            var startPos = range;
            var endPos = Vector2.zero;

            await window.Do_Animate(showTime * timeMultiplier, EaseType.EaseOut, CalculateType.Back, startPos, endPos,
                new(0.9f, 0.9f, 1), Vector3.one, 0, 2, cancelToken);
        }

        protected virtual async Awaitable do_SlideInAnimation(Window window, float timeMultiplier, AwaitableCancelToken cancelToken)
        {
            var startPos = new Vector2(100, -20);
            var endPos = Vector2.zero;

            await window.Do_Animate(showTime * timeMultiplier, EaseType.EaseOut, CalculateType.Cubic, startPos, endPos,
                new(0.9f, 0.9f, 1), Vector3.one, 0, 2, cancelToken);
        }

        protected virtual async Awaitable do_SlideBackInAnimation(Window window, float timeMultiplier, AwaitableCancelToken cancelToken)
        {
            var startPos = new Vector2(-100, -20);
            var endPos = Vector2.zero;

            await window.Do_Animate(showTime * timeMultiplier, EaseType.EaseOut, CalculateType.Cubic, startPos, endPos,
                new(0.9f, 0.9f, 1), Vector3.one, 0, 2, cancelToken);
        }

        protected virtual async Awaitable do_SlideOutAnimation(Window window, float timeMultiplier, AwaitableCancelToken cancelToken)
        {
            var startPos = Vector2.zero;
            var endPos = new Vector2(-100, -20);

            await window.Do_Animate(hideTime * timeMultiplier, EaseType.EaseIn, CalculateType.Cubic, startPos, endPos,
                Vector3.one, new(0.9f, 0.9f, 1), 1, 0,
                cancelToken);
            if (cancelToken == null || !cancelToken.Get_IsCancelled())
                window.gameObject.SetActive(false);
        }

        protected virtual async Awaitable do_CloseAnimation(Window window, float timeMultiplier, AwaitableCancelToken cancelToken)
        {
            var range = new Vector2(0f, 50f);
            var startPos = Vector2.zero;
            var endPos = range;
            await window.Do_Animate(hideTime * timeMultiplier, EaseType.EaseIn, CalculateType.Cubic, startPos, endPos, Vector3.one,
                new(0.9f, 0.9f, 1), 1, 0, cancelToken);
            if (cancelToken == null || !cancelToken.Get_IsCancelled())
                window.gameObject.SetActive(false);
        }

        protected virtual async void do_ShowWindowManager(AwaitableCancelToken cancelToken)
        {
            gameObject.SetActive(true);
            if (darkenImage == null)
                return;

            await Awaitables.Do_FloatLerp(f => darkenImage.alpha = f, 0, 1f, showTime,
                EaseType.EaseOut, CalculateType.Cubic, cancelToken);
        }

        protected virtual async void do_HideWindowManager(AwaitableCancelToken cancelToken)
        {
            if (darkenImage == null)
                return;

            await Awaitables.Do_FloatLerp(f => darkenImage.alpha = f, darkenImage.alpha, 0, hideTime,
                EaseType.EaseIn, CalculateType.Cubic, cancelToken);

            if (cancelToken == null || !cancelToken.Get_IsCancelled())
                gameObject.SetActive(false);
        }
    }
}
