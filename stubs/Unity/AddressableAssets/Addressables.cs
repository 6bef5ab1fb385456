// Stand-in for Unity's Addressables package: assets are looked up by key in a registry the host fills.
// Host API: Addressables.Register(string key, UnityEngine.Object asset) adds (or replaces) an asset under a key;
//           Addressables.ClearRegistry() empties it.
using System;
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
				return new AsyncOperationHandle<T>(found, AsyncOperationStatus.Succeeded, null);
			if (asset is GameObject go && typeof(Component).IsAssignableFrom(typeof(T)) && go.GetComponent(typeof(T)) is T component)
				return new AsyncOperationHandle<T>(component, AsyncOperationStatus.Succeeded, null);
			var error = new Exception($"InvalidKeyException: No Location found for Key={key} of type {typeof(T).Name}");
			Debug.LogError(error.Message);
			return new AsyncOperationHandle<T>(default, AsyncOperationStatus.Failed, error);
		}

		public static void Release<T>(AsyncOperationHandle<T> handle) => handle.Release();
	}
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
	public enum AsyncOperationStatus
	{
		None,
		Succeeded,
		Failed
	}

	/// <summary> A finished load: result, status and a Task that has completed with the result. </summary>
	public class AsyncOperationHandle<T>
	{
		private readonly Task<T> task;
		private bool released;

		public T Result { get; }
		public AsyncOperationStatus Status { get; }
		public Exception OperationException { get; }
		public bool IsDone => true;
		public float PercentComplete => 1f;
		public bool IsValid() => !released;
		public Task<T> Task => task;

		internal AsyncOperationHandle(T result, AsyncOperationStatus status, Exception error)
		{
			Result = result;
			Status = status;
			OperationException = error;
			task = System.Threading.Tasks.Task.FromResult(result);
		}

		/// <summary> Raised with the handle; a handle that is already done calls it at once. </summary>
		public event Action<AsyncOperationHandle<T>> Completed
		{
			add { value?.Invoke(this); }
			remove { }
		}

		public T WaitForCompletion() => Result;

		internal void Release() => released = true;
	}
}
