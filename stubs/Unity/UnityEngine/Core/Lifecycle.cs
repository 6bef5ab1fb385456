// Stand-in for Unity: the messages Unity sends to MonoBehaviours (Awake, OnEnable, Start, OnDisable, OnDestroy...) found by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Lifecycle
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();

		/// <summary>Behaviours that had Awake, in execution order (DefaultExecutionOrder, then creation).</summary>
		internal static readonly SortedSet<MonoBehaviour> behaviours = new SortedSet<MonoBehaviour>(Comparer<MonoBehaviour>.Create(Compare));
		internal static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();

		/// <summary>Set while UnityHost.BuildScene runs: components made then wait for the scene to stand.</summary>
		internal static int buildDepth;
		internal static readonly List<Component> built = new List<Component>();

		/// <summary>
		/// Behaviours with the same execution order run here by instanceId, so their order is
		/// fixed, while Unity gives no set order among them.
		/// </summary>
		internal static int Compare(MonoBehaviour a, MonoBehaviour b)
		{
			int c = Order(a.GetType()).CompareTo(Order(b.GetType()));
			return c != 0 ? c : a.instanceId.CompareTo(b.instanceId);
		}

		internal static int Order(Type t)
		{
			if (!orders.TryGetValue(t, out int o))
				orders[t] = o = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
			return o;
		}

		internal static void Clear()
		{
			behaviours.Clear();
			pendingStarts.Clear();
			built.Clear();
			buildDepth = 0;
		}

		internal static MethodInfo FindMethod(Type type, string name, int paramCount)
		{
			lock (methods)
			{
				if (methods.TryGetValue((type, name, paramCount), out var m)) return m;
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
				{
					m = t.GetMethods(Flags).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == paramCount && !x.IsGenericMethodDefinition);
					if (m != null) break;
				}
				methods[(type, name, paramCount)] = m;
				return m;
			}
		}

		internal static bool Has(MonoBehaviour mb, string name) => FindMethod(mb.GetType(), name, 0) != null;

		internal static object Invoke(Object target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
			catch (Exception e) { Debug.LogException(e, target); }
			return null;
		}

		/// <summary>Calls a message with no parameters; an IEnumerator Start runs as a coroutine.</summary>
		internal static void Call(MonoBehaviour mb, string name)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, 0);
			if (m == null) return;
			object r = Invoke(mb, m, null);
			if (r is IEnumerator routine && mb.IsAlive && mb.gameObjectRef.activeInHierarchy) Loop.StartCoroutine(mb, routine);
		}

		internal static void CallAny(Object o, string name)
		{
			MethodInfo m = FindMethod(o.GetType(), name, 0);
			if (m != null) Invoke(o, m, null);
		}

		internal static bool CallByName(MonoBehaviour mb, string name, object value)
		{
			MethodInfo m = (value != null ? FindMethod(mb.GetType(), name, 1) : null) ?? FindMethod(mb.GetType(), name, 0);
			if (m == null) return false;
			object r = Invoke(mb, m, m.GetParameters().Length == 1 ? new[] { value } : null);
			if (r is IEnumerator routine && mb.IsAlive && mb.gameObjectRef.activeInHierarchy) Loop.StartCoroutine(mb, routine);
			return true;
		}

		internal static void CallWithArg(MonoBehaviour mb, string name, object arg)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, 1);
			if (m != null) Invoke(mb, m, new[] { arg });
		}

		#region Activation

		internal static void OnComponentAdded(Component c)
		{
			if (buildDepth > 0) { built.Add(c); if (c is MonoBehaviour b) b.awaitingScene = true; return; }
			if (c is MonoBehaviour mb && c.gameObjectRef.activeInHierarchy) Activate(mb);
		}

		/// <summary>Awake (once) and OnEnable (when enabled) for a behaviour whose GameObject is active in the hierarchy.</summary>
		internal static void Activate(MonoBehaviour mb)
		{
			if (mb.destroyed || mb.awaitingScene || !mb.gameObjectRef.activeInHierarchy) return;
			if (!mb.awoken)
			{
				mb.awoken = true;
				behaviours.Add(mb);
				Call(mb, "Awake");
				if (mb.destroyed || !mb.gameObjectRef.activeInHierarchy) return;
			}
			if (mb.enabledFlag && !mb.enabledState)
			{
				mb.enabledState = true;
				Call(mb, "OnEnable");
				if (!mb.started && !mb.startQueued) { mb.startQueued = true; pendingStarts.Add(mb); }
			}
		}

		internal static void Deactivate(MonoBehaviour mb)
		{
			if (!mb.enabledState) return;
			mb.enabledState = false;
			Call(mb, "OnDisable");
		}

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			if (mb.destroyed || !mb.awoken || mb.gameObjectRef is null || !mb.gameObjectRef.activeInHierarchy) return;
			if (mb.enabledFlag) Activate(mb);
			else Deactivate(mb);
		}

		internal static void ActivateHierarchy(GameObject go)
		{
			foreach (GameObject g in go.Hierarchy(false).ToArray())
				foreach (Component c in g.components.ToArray())
					if (c is MonoBehaviour mb && g.activeInHierarchy) Activate(mb);
		}

		internal static void DeactivateHierarchy(GameObject go)
		{
			foreach (GameObject g in go.Hierarchy(true).ToArray())
				foreach (Component c in g.components.ToArray())
					if (c is MonoBehaviour mb)
					{
						Loop.StopCoroutines(mb, x => true);
						Deactivate(mb);
					}
		}

		internal static void Destroyed(MonoBehaviour mb)
		{
			Loop.StopCoroutines(mb, x => true);
			Loop.CancelInvokes(mb, null);
			if (mb.awoken) Call(mb, "OnDestroy");
			behaviours.Remove(mb);
			mb.destroyCts?.Cancel();
			if (mb.destroyCts == null) { mb.destroyCts = new System.Threading.CancellationTokenSource(); mb.destroyCts.Cancel(); }
		}

		/// <summary>After a scene's builder returns: blank wiring, then Awake/OnEnable for the scene in execution order.</summary>
		internal static void FinishBuild(List<Component> made)
		{
			made = Wiring.WireScene(made);
			var mbs = made.OfType<MonoBehaviour>().ToList();
			foreach (MonoBehaviour mb in mbs) mb.awaitingScene = false;
			mbs.Sort(Compare);
			foreach (MonoBehaviour mb in mbs)
				if (!mb.destroyed && !mb.gameObjectRef.IsAsset && mb.gameObjectRef.activeInHierarchy) Activate(mb);
		}

		internal static void RunStarts()
		{
			{
				var batch = pendingStarts.ToList();
				pendingStarts.Clear();
				batch.Sort(Compare);
				foreach (MonoBehaviour mb in batch)
				{
					mb.startQueued = false;
					if (mb.destroyed || mb.started) continue;
					if (!mb.isActiveAndEnabled) continue;
					mb.started = true;
					Call(mb, "Start");
				}
			}
		}

		#endregion
	}
}
