using System.Threading.Tasks;
using UnityEngine;

namespace Telrevia.Unity.Auth.LoginHandlers.Apple
{
    /// <summary>
    /// Minimal bridge to deliver a string identity token to AppleLoginHandler.
    /// Currently returns an empty token (no native impl yet); AppleLoginHandler
    /// falls back to browser auth when it gets an empty token.
    /// </summary>
    internal static class AppleSignInBridge
    {
        private static Receiver _receiver;

        private static Receiver EnsureReceiver()
        {
            // One receiver per process; DontDestroyOnLoad keeps it alive across scene loads so a
            // native callback can still reach it.
            if (_receiver != null) return _receiver;

            // UnitySendMessage addresses objects by name, so this name is what a native plugin
            // must target.
            var go = new GameObject("MH_AppleSignInReceiver");
            Object.DontDestroyOnLoad(go);
            _receiver = go.AddComponent<Receiver>();
            return _receiver;
        }

        private static async Awaitable<string> WaitForTask(Task<string> task)
        {
            // Polls once per frame instead of awaiting the Task, so the caller resumes inside
            // Unity's frame loop.
            while (!task.IsCompleted)
                await Awaitable.NextFrameAsync();
            return task.Result;
        }

        /// <summary>
        /// Entry point for obtaining an Apple identity token.
        /// Returns empty string until a native implementation is added.
        /// </summary>
        public static Awaitable<string> SignInAndGetIdToken()
        {
            var receiver = EnsureReceiver();
            // Each call replaces the previous source; an earlier pending caller is no longer
            // completed by the receiver.
            receiver.Tcs = new TaskCompletionSource<string>();
            receiver.Tcs.TrySetResult(string.Empty);
            return WaitForTask(receiver.Tcs.Task);
        }

        private class Receiver : MonoBehaviour
        {
            public TaskCompletionSource<string> Tcs;

            // UnitySendMessage targets this method when a native plugin is wired up
            public void OnAppleSignInToken(string token)
            {
                // Cleared before completing, so a duplicate callback finds no source and is
                // ignored.
                var tcs = Tcs;
                Tcs = null;
                tcs?.TrySetResult(token ?? string.Empty);
            }
        }
    }
}
