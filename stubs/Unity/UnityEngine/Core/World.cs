// Stand-in for Unity: the engine's object registry and destruction (what Unity keeps natively).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	internal static class World
	{
		static readonly SortedDictionary<int, Object> registry = new SortedDictionary<int, Object>();
		internal static readonly List<Object> pendingDestroys = new List<Object>();
		internal static readonly List<(float time, Object obj)> delayedDestroys = new List<(float, Object)>();
		internal static GameObject constructingOwner;
		internal static int CurrentSceneHandle => SceneManagement.SceneManager.activeHandle;

		internal static void Register(Object o) { lock (registry) registry[o.instanceId] = o; }
		internal static void Unregister(Object o) { lock (registry) registry.Remove(o.instanceId); }
		internal static Object ById(int id) { lock (registry) return registry.TryGetValue(id, out var o) ? o : null; }
		internal static Object[] LiveObjects() { lock (registry) return registry.Values.Where(o => !o.destroyed).ToArray(); }
		internal static IEnumerable<GameObject> SceneRoots() =>
			LiveObjects().OfType<GameObject>().Where(g => g.transformRef.parentRef is null && !g.assetRoot);

		internal static GameObject[] SceneRootsArray() => System.Linq.Enumerable.ToArray(SceneRoots());

		internal static void Clear()
		{
			lock (registry) registry.Clear();
			pendingDestroys.Clear();
			delayedDestroys.Clear();
		}

		internal static void ProcessDestroys()
		{
			for (int i = delayedDestroys.Count - 1; i >= 0; i--)
				if (delayedDestroys[i].time <= Time.time)
				{
					Object o = delayedDestroys[i].obj;
					delayedDestroys.RemoveAt(i);
					Object.Destroy(o);
				}
			while (pendingDestroys.Count > 0)
			{
				Object[] batch = pendingDestroys.ToArray();
				pendingDestroys.Clear();
				foreach (Object o in batch) DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj is null || obj.destroyed) return;
			switch (obj)
			{
				case GameObject go:
					GameObject[] all = go.Hierarchy(true).ToArray();
					foreach (GameObject g in all)
						foreach (Component c in g.components.ToArray())
							if (c is MonoBehaviour mb && mb.enabledState) { mb.enabledState = false; Lifecycle.Call(mb, "OnDisable"); }
					foreach (GameObject g in all)
						foreach (Component c in g.components.ToArray())
							if (c is MonoBehaviour mb) Lifecycle.Destroyed(mb);
					go.transformRef.parentRef?.children.Remove(go.transformRef);
					foreach (GameObject g in all)
					{
						foreach (Component c in g.components) { c.destroyed = true; Unregister(c); }
						g.destroyed = true;
						Unregister(g);
					}
					break;
				case Transform t:
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					obj.destroyQueued = false;
					return;
				case Component comp:
					if (comp is MonoBehaviour m)
					{
						if (m.enabledState) { m.enabledState = false; Lifecycle.Call(m, "OnDisable"); }
						Lifecycle.Destroyed(m);
					}
					comp.gameObjectRef?.components.Remove(comp);
					comp.destroyed = true;
					Unregister(comp);
					break;
				case ScriptableObject so:
					Lifecycle.CallAny(so, "OnDisable");
					Lifecycle.CallAny(so, "OnDestroy");
					so.destroyed = true;
					Unregister(so);
					break;
				default:
					obj.destroyed = true;
					Unregister(obj);
					break;
			}
		}
	}
}
