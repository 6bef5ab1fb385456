using UnityEngine;
using Object = UnityEngine.Object;

namespace Tests.Game
{
    /// <summary>A fresh world, and the game's managers on their own objects as a scene holds them.</summary>
    internal static class Game
    {
        /// <summary>
        /// Every test starts from a reset host, and the paths are passed on to it.
        /// </summary>
        public static void Fresh(string persistentDataPath = null, string streamingAssetsPath = null) => UnityHost.Reset(persistentDataPath, streamingAssetsPath);

        public static T Add<T>() where T : Component
        {
            T made = null;
            // The component is added while the scene is being built, as a scene load would add it.
            // The closure hands it back.
            UnityHost.BuildScene(() => made = new GameObject(typeof(T).Name).AddComponent<T>());
            return made;
        }
    }
}
