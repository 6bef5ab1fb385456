// Stand-in for Unity: GameObject (components, active state, tag/layer, Find).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform transformRef;
		internal bool activeSelfFlag = true;
		internal bool assetRoot;
		internal int sceneHandle;
		string tagValue = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, Type.EmptyTypes) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			sceneHandle = World.CurrentSceneHandle;
			bool wantsRect = components != null && components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
			transformRef = wantsRect ? new RectTransform() : new Transform();
			transformRef.gameObjectRef = this;
			this.components.Add(transformRef);
			if (components != null)
				foreach (Type t in components)
					if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
		}

		public Transform transform => transformRef;
		public GameObject gameObject => this;

		public bool activeSelf => activeSelfFlag;
		public bool activeInHierarchy
		{
			get
			{
				if (destroyed || !activeSelfFlag) return false;
				Transform p = transformRef.parentRef;
				return p is null ? !assetRoot : p.gameObjectRef.activeInHierarchy;
			}
		}
		internal bool IsAsset => transformRef.root.gameObjectRef.assetRoot;

		/// <summary>
		/// Any name is accepted here, and null or empty becomes "Untagged"; Unity throws for a tag
		/// that is not defined in the project's tag list.
		/// </summary>
		public string tag { get => tagValue; set => tagValue = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		public bool CompareTag(string tag) => tagValue == tag;
		/// <summary>
		/// Any int is stored here, whereas Unity only accepts layers 0 to 31 and reports an error
		/// for other values.
		/// </summary>
		public int layer { get; set; }

		public SceneManagement.Scene scene => new SceneManagement.Scene(transformRef.root.gameObjectRef.sceneHandle);

		public void SetActive(bool value)
		{
			if (destroyed || activeSelfFlag == value) return;
			bool was = activeInHierarchy;
			activeSelfFlag = value;
			bool now = activeInHierarchy;
			if (was == now) return;
			if (now) Lifecycle.ActivateHierarchy(this);
			else Lifecycle.DeactivateHierarchy(this);
		}

		#region Components

		public Component AddComponent(Type componentType)
		{
			if (destroyed) return null;
			foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && !req.IsAbstract && req != componentType && GetComponent(req) is null) AddComponent(req);
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (componentType == typeof(RectTransform) && !(transformRef is RectTransform))
				{
					var rt = new RectTransform();
					rt.gameObjectRef = this;
					rt.TakeOver(transformRef);
					components[0] = rt;
					transformRef.gameObjectRef = null;
					transformRef.destroyed = true;
					World.Unregister(transformRef);
					transformRef = rt;
					return rt;
				}
				return transformRef;
			}
			if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
				throw new ArgumentException("AddComponent: " + componentType + " is not a concrete component type");
			Component c;
			World.constructingOwner = this;
			try { c = (Component)Activator.CreateInstance(componentType, true); }
			finally { World.constructingOwner = null; }
			c.gameObjectRef = this;
			components.Add(c);
			Wiring.ApplyPlainDefaults(c);
			Lifecycle.OnComponentAdded(c);
			return c;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (type.IsInstanceOfType(c) && c.IsAlive) return c;
			return null;
		}
		public T GetComponent<T>()
		{
			foreach (Component c in components) if (c is T t && c.IsAlive) return t;
			return default;
		}
		public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
		public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }

		public T[] GetComponents<T>() => components.Where(c => c.IsAlive).OfType<T>().ToArray();
		public Component[] GetComponents(Type type) => components.Where(c => c.IsAlive && type.IsInstanceOfType(c)).ToArray();
		public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

		internal IEnumerable<GameObject> Hierarchy(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy && !IsAsset) yield break;
			if (!includeInactive && IsAsset && !activeSelfFlag) yield break;
			yield return this;
			foreach (Transform child in transformRef.children.ToArray())
				foreach (GameObject g in child.gameObjectRef.Hierarchy(includeInactive))
					yield return g;
		}

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			foreach (GameObject g in Hierarchy(includeInactive)) { T c = g.GetComponent<T>(); if (c != null) return c; }
			return default;
		}
		public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			foreach (GameObject g in Hierarchy(includeInactive)) { Component c = g.GetComponent(type); if (!(c is null)) return c; }
			return null;
		}
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => Hierarchy(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
		public void GetComponentsInChildren<T>(List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(false)); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Hierarchy(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();

		IEnumerable<GameObject> parents(bool includeInactive)
		{
			for (Transform t = transformRef; !(t is null); t = t.parentRef)
				if (includeInactive || t.gameObjectRef.activeInHierarchy || t.gameObjectRef.IsAsset) yield return t.gameObjectRef;
		}
		public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
		public T GetComponentInParent<T>(bool includeInactive)
		{
			foreach (GameObject g in parents(includeInactive)) { T c = g.GetComponent<T>(); if (c != null) return c; }
			return default;
		}
		public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
		public Component GetComponentInParent(Type type, bool includeInactive)
		{
			foreach (GameObject g in parents(includeInactive)) { Component c = g.GetComponent(type); if (!(c is null)) return c; }
			return null;
		}
		public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
		public T[] GetComponentsInParent<T>(bool includeInactive) => parents(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

		#endregion

		#region Messages

		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool any = false;
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour mb && mb.IsAlive && Lifecycle.CallByName(mb, methodName, value)) any = true;
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		#endregion

		#region Find

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			string[] path = name.Trim('/').Split('/');
			foreach (GameObject root in World.SceneRoots())
			{
				if (!root.activeInHierarchy || root.name != path[0]) continue;
				Transform t = path.Length == 1 ? root.transform : root.transform.Find(string.Join("/", path.Skip(1)));
				if (!(t is null) && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			if (path.Length > 1 && !name.StartsWith("/"))
				foreach (GameObject g in World.LiveObjects().OfType<GameObject>())
				{
					if (g.IsAsset || !g.activeInHierarchy || g.name != path[0]) continue;
					Transform t = g.transform.Find(string.Join("/", path.Skip(1)));
					if (!(t is null) && t.gameObject.activeInHierarchy) return t.gameObject;
				}
			if (path.Length == 1)
				foreach (GameObject g in World.LiveObjects().OfType<GameObject>())
					if (!g.IsAsset && g.activeInHierarchy && g.name == name) return g;
			return null;
		}

		#endregion
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
