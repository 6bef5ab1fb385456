// Stand-in for Unity: Component and Behaviour (a component's access to its GameObject and siblings, enabled state).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject gameObjectRef;

		/// <summary>
		/// Unlike Unity, where a component only comes from AddComponent or from loading a scene or
		/// prefab, this stub takes its GameObject from whatever World.constructingOwner holds while
		/// the constructor runs.
		/// </summary>
		public Component() { gameObjectRef = World.constructingOwner; }

		public GameObject gameObject => gameObjectRef;
		public Transform transform => gameObjectRef?.transformRef;
		public string tag { get => gameObjectRef.tag; set => gameObjectRef.tag = value; }
		public bool CompareTag(string tag) => gameObjectRef.CompareTag(tag);

		public Component GetComponent(Type type) => gameObjectRef.GetComponent(type);
		public T GetComponent<T>() => gameObjectRef.GetComponent<T>();
		public bool TryGetComponent<T>(out T component) => gameObjectRef.TryGetComponent(out component);
		public bool TryGetComponent(Type type, out Component component) => gameObjectRef.TryGetComponent(type, out component);
		public T[] GetComponents<T>() => gameObjectRef.GetComponents<T>();
		public Component[] GetComponents(Type type) => gameObjectRef.GetComponents(type);
		public void GetComponents<T>(List<T> results) => gameObjectRef.GetComponents(results);
		public T GetComponentInChildren<T>() => gameObjectRef.GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => gameObjectRef.GetComponentInChildren<T>(includeInactive);
		public Component GetComponentInChildren(Type type) => gameObjectRef.GetComponentInChildren(type, false);
		public Component GetComponentInChildren(Type type, bool includeInactive) => gameObjectRef.GetComponentInChildren(type, includeInactive);
		public T[] GetComponentsInChildren<T>() => gameObjectRef.GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObjectRef.GetComponentsInChildren<T>(includeInactive);
		public void GetComponentsInChildren<T>(List<T> results) => gameObjectRef.GetComponentsInChildren(results);
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => gameObjectRef.GetComponentsInChildren(includeInactive, results);
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => gameObjectRef.GetComponentsInChildren(type, includeInactive);
		public T GetComponentInParent<T>() => gameObjectRef.GetComponentInParent<T>(false);
		public T GetComponentInParent<T>(bool includeInactive) => gameObjectRef.GetComponentInParent<T>(includeInactive);
		public Component GetComponentInParent(Type type) => gameObjectRef.GetComponentInParent(type, false);
		public Component GetComponentInParent(Type type, bool includeInactive) => gameObjectRef.GetComponentInParent(type, includeInactive);
		public T[] GetComponentsInParent<T>() => gameObjectRef.GetComponentsInParent<T>(false);
		public T[] GetComponentsInParent<T>(bool includeInactive) => gameObjectRef.GetComponentsInParent<T>(includeInactive);

		public void SendMessage(string methodName) => gameObjectRef.SendMessage(methodName);
	}

	public class Behaviour : Component
	{
		internal bool enabledFlag = true;

		public bool enabled
		{
			get => enabledFlag;
			set
			{
				if (enabledFlag == value) return;
				enabledFlag = value;
				if (this is MonoBehaviour mb) Lifecycle.EnabledChanged(mb);
			}
		}

		public bool isActiveAndEnabled => IsAlive && enabledFlag && !(gameObjectRef is null) && gameObjectRef.activeInHierarchy && (!(this is MonoBehaviour mb) || mb.enabledState);
	}
}
