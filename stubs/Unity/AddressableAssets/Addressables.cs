// Stand-in for Unity's Addressables package: assets are looked up by key in a registry the host fills.
// Host API: Addressables.Register(string key, UnityEngine.Object asset) adds (or replaces) an asset under a key;
//           Addressables.ClearRegistry() empties it.
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
	public static class Addressables
	{
		private static readonly Dictionary<string, Object> registry = new Dictionary<string, Object>();

		/// <summary> Host: makes an asset loadable under a key (a prefab GameObject, a ScriptableObject...). </summary>
		public static void Register(string key, Object asset) { lock (registry) registry[key] = asset; }

		/// <summary> Host: forgets every registered asset. </summary>
		public static void ClearRegistry() { lock (registry) registry.Clear(); }

		public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
		{
			Object asset = null;
			lock (registry)
				if (key != null) registry.TryGetValue(key.ToString(), out asset);
			if (asset is T found)
				return new AsyncOperationHandle<T>(found);
			if (asset is GameObject go && typeof(Component).IsAssignableFrom(typeof(T)) && go.GetComponent(typeof(T)) is T component)
				return new AsyncOperationHandle<T>(component);
			Debug.LogError($"InvalidKeyException: No Location found for Key={key} of type {typeof(T).Name}");
			return new AsyncOperationHandle<T>(default);
		}
	}
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
	/// <summary> A finished load: the result and a Task that has completed with it. </summary>
	public class AsyncOperationHandle<T>
	{
		private readonly Task<T> task;

		public T Result { get; }
		public Task<T> Task => task;

		internal AsyncOperationHandle(T result)
		{
			Result = result;
			task = System.Threading.Tasks.Task.FromResult(result);
		}
	}
}
