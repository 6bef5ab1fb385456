// Stand-in for Unity: UnityEngine.Object, the base of every engine object (identity, Unity's == null, Destroy, Instantiate, Find).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum FindObjectsSortMode { None = 0, InstanceID = 1 }
	public enum FindObjectsInactive { Exclude = 0, Include = 1 }

	public class Object
	{
		static int nextInstanceId;
		internal int instanceId;
		internal bool destroyed;
		internal bool destroyQueued;
		string objectName = "";

		public Object()
		{
			instanceId = ++nextInstanceId;
			World.Register(this);
		}

		internal void Reregister()
		{
			instanceId = ++nextInstanceId;
			destroyed = destroyQueued = false;
			World.Register(this);
		}

		public string name
		{
			get { return this is Component c && !(c.gameObjectRef is null) ? c.gameObjectRef.objectName : objectName; }
			set { if (this is Component c && !(c.gameObjectRef is null)) c.gameObjectRef.objectName = value ?? ""; else objectName = value ?? ""; }
		}

		public int GetInstanceID() => instanceId;

		internal bool IsAlive => !destroyed;

		public override string ToString() => IsAlive ? name + " (" + GetType().FullName + ")" : "null";
		public override int GetHashCode() => instanceId;
		public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive;

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

		#region Destroy

		public static void Destroy(Object obj) => Destroy(obj, 0f);

		public static void Destroy(Object obj, float t)
		{
			if (obj is null || obj.destroyed) return;
			if (t > 0f) { World.delayedDestroys.Add((Time.time + t, obj)); return; }
			if (obj.destroyQueued) return;
			obj.destroyQueued = true;
			World.pendingDestroys.Add(obj);
		}

		public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
		/// <summary>
		/// allowDestroyingAssets is ignored, so assets are destroyed like any other object; Unity
		/// refuses to destroy an asset unless this is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (obj is null || obj.destroyed) return;
			World.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObjectRef;
			if (go is null) return;
			go.transform.root.gameObject.sceneHandle = SceneManagement.SceneManager.DontDestroyOnLoadHandle;
		}

		#endregion

		#region Instantiate

		public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, null, null);
		public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, false, null, null);
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Instantiate(original, null, false, position, rotation);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Instantiate(original, parent, false, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, null, null);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, null, false, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, position, rotation);

		#endregion

		#region Find

		static IEnumerable<Object> find(Type type, bool includeInactive)
		{
			foreach (Object o in World.LiveObjects())
			{
				if (!type.IsInstanceOfType(o)) continue;
				if (o is GameObject go)
				{
					if (go.IsAsset || (!includeInactive && !go.activeInHierarchy)) continue;
				}
				else if (o is Component c)
				{
					if (c.gameObjectRef == null || c.gameObjectRef.IsAsset) continue;
					if (!includeInactive && !c.gameObjectRef.activeInHierarchy) continue;
				}
				yield return o;
			}
		}

		public static T FindFirstObjectByType<T>() where T : Object => (T)find(typeof(T), false).FirstOrDefault();
		public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => (T)find(typeof(T), findObjectsInactive == FindObjectsInactive.Include).FirstOrDefault();
		public static Object FindFirstObjectByType(Type type) => find(type, false).FirstOrDefault();
		public static Object FindFirstObjectByType(Type type, FindObjectsInactive findObjectsInactive) => find(type, findObjectsInactive == FindObjectsInactive.Include).FirstOrDefault();
		public static T FindAnyObjectByType<T>() where T : Object => (T)find(typeof(T), false).FirstOrDefault();
		public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => (T)find(typeof(T), findObjectsInactive == FindObjectsInactive.Include).FirstOrDefault();
		public static Object FindAnyObjectByType(Type type) => find(type, false).FirstOrDefault();
		public static Object FindAnyObjectByType(Type type, FindObjectsInactive findObjectsInactive) => find(type, findObjectsInactive == FindObjectsInactive.Include).FirstOrDefault();
		/// <summary>
		/// sortMode is ignored in every FindObjectsByType overload, so results come in
		/// World.LiveObjects order; Unity sorts them by instance ID when InstanceID is asked for.
		/// </summary>
		public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => find(typeof(T), false).Cast<T>().ToArray();
		public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object => find(typeof(T), findObjectsInactive == FindObjectsInactive.Include).Cast<T>().ToArray();
		public static Object[] FindObjectsByType(Type type, FindObjectsSortMode sortMode) => find(type, false).ToArray();
		public static Object[] FindObjectsByType(Type type, FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) => find(type, findObjectsInactive == FindObjectsInactive.Include).ToArray();

		#endregion
	}
}
