// Stand-in for Unity: what a scene's serialized data would give the components, since no scene or prefab files exist here.
// Plain defaults (strings "", lists and arrays empty, [Serializable] classes new) for every component; for what a scene build made,
// every null field of an engine object type gets a blank placeholder (prefab/template fields an inert one that Instantiate copies).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Wiring
	{
		const int MaxPlaceholderDepth = 3;
		const BindingFlags Any = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>Fields the host says the scene left None (UnityHost.LeaveEmpty).</summary>
		internal static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Object, HashSet<string>> LeftEmpty = new System.Runtime.CompilerServices.ConditionalWeakTable<Object, HashSet<string>>();

		/// <summary>The serializer's defaults: null strings "", null arrays and lists empty, null [Serializable] classes a new instance.</summary>
		internal static void ApplyPlainDefaults(object target, int depth = 0)
		{
			if (target == null || depth > 8 || (target is Object && Serialized.IsEngineType(target.GetType()))) return;
			foreach (FieldInfo f in Serialized.Fields(target.GetType()))
			{
				if (Serialized.IsEngineType(f.DeclaringType) || f.GetCustomAttribute<SerializeReference>() != null) continue;
				Type t = f.FieldType;
				object v = f.GetValue(target);
				if (v == null)
				{
					if (t == typeof(string)) f.SetValue(target, "");
					else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
					else if (Serialized.IsList(t)) f.SetValue(target, Activator.CreateInstance(t));
					else if (Serialized.IsSerializableClass(t))
					{
						object n = Serialized.New(t);
						ApplyPlainDefaults(n, depth + 1);
						f.SetValue(target, n);
					}
				}
				else if (!t.IsValueType && !(v is Object) && Serialized.IsSerializableClass(v.GetType())) ApplyPlainDefaults(v, depth + 1);
			}
		}

		static bool isPrefabName(string fieldName)
		{
			string n = fieldName.ToLowerInvariant();
			return n.Contains("prefab") || n.Contains("template");
		}

		/// <summary>After a scene's builder: placeholders for the null engine-object fields of what it made. Returns all components
		/// made, placeholders' included (they wait for Awake with the scene).</summary>
		internal static List<Component> WireScene(List<Component> made)
		{
			var all = new List<Component>(made);
			var depthOf = new Dictionary<Component, int>(ReferenceEqualityComparer.Instance);
			foreach (Component c in made) depthOf[c] = 0;
			var built = made.Where(c => !Serialized.IsEngineType(c.GetType())).ToList();
			var others = new List<ScriptableObject>();
			Lifecycle.buildDepth++;
			try
			{
				for (int i = 0; i < all.Count; i++)
				{
					Component c = all[i];
					if (c.destroyed || Serialized.IsEngineType(c.GetType())) continue;
					int depth = depthOf[c];
					int before = Lifecycle.built.Count;
					wireObjects(c, c.transform, depth, built, 0);
					foreach (Component n in Lifecycle.built.Skip(before).ToArray())
						if (!depthOf.ContainsKey(n)) { depthOf[n] = depth + 1; all.Add(n); }
					Lifecycle.built.RemoveRange(before, Lifecycle.built.Count - before);
				}
			}
			finally { Lifecycle.buildDepth--; }
			return all;
		}

		static void wireObjects(object target, Transform owner, int depth, List<Component> built, int nesting)
		{
			if (nesting > 6) return;
			foreach (FieldInfo f in Serialized.Fields(target.GetType()))
			{
				if (Serialized.IsEngineType(f.DeclaringType)) continue;
				Type t = f.FieldType;
				object v = f.GetValue(target);
				if (typeof(Object).IsAssignableFrom(t))
				{
					if (v is Object o && o) continue;
					if (depth >= MaxPlaceholderDepth || target is Object owned && LeftEmpty.TryGetValue(owned, out HashSet<string> empty) && empty.Contains(f.Name)) continue;
					Object blank = placeholder(t, f.Name, owner, built);
					if (!(blank is null)) f.SetValue(target, blank);
				}
				else if (v != null && !t.IsValueType && !(v is IList) && Serialized.IsSerializableClass(v.GetType()))
					wireObjects(v, owner, depth, built, nesting + 1);
			}
		}

		static Object placeholder(Type t, string fieldName, Transform owner, List<Component> built)
		{
			if (t.IsAbstract && t.IsAssignableFrom(typeof(UI.Image))) t = typeof(UI.Image);
			if (t.IsAbstract || t.IsInterface || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour))
				return null;
			bool prefab = isPrefabName(fieldName);
			if (typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject))
			{
				if (!prefab && t != typeof(GameObject) && !Serialized.IsEngineType(t))
				{
					var same = built.Where(c => t.IsInstanceOfType(c) && !c.destroyed && !c.gameObjectRef.IsAsset).ToList();
					if (same.Count == 1) return same[0];
				}
				bool rect = t == typeof(RectTransform) || owner is RectTransform || Serialized.IsEngineType(t) && t.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>().Any(r => r.m_Type0 == typeof(RectTransform));
				var go = rect ? new GameObject(fieldName, typeof(RectTransform)) : new GameObject(fieldName);
				if (prefab) go.assetRoot = true;
				else if (!(owner is null)) go.transform.SetParent(owner, false);
				if (t == typeof(GameObject)) return go;
				if (typeof(Transform).IsAssignableFrom(t)) return go.transform;
				Component c = go.GetComponent(t) ?? go.AddComponent(t);
				setUpBlank(c);
				return c;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(t))
			{
				ScriptableObject so = ScriptableObject.CreateInstance(t);
				so.name = fieldName;
				wireObjects(so, null, MaxPlaceholderDepth - 1, built, 0);
				return so;
			}
			return Blank(t, fieldName);
		}

		/// <summary>A stand-in component may dress its placeholder as Unity's menu would make it (a Button with its Image...):
		/// an instance method SetUpBlank() (any access) is called once the placeholder carries the component.</summary>
		static void setUpBlank(Component c)
		{
			MethodInfo m = Lifecycle.FindMethod(c.GetType(), "SetUpBlank", 0);
			if (m != null) Lifecycle.Invoke(c, m, null);
		}

		/// <summary>A blank engine object (Sprite, Texture2D, AudioClip, Material...): the type's static CreateBlank() when it has one,
		/// else its parameterless constructor (any access).</summary>
		internal static Object Blank(Type t, string name)
		{
			MethodInfo m = t.GetMethod("CreateBlank", Any, null, Type.EmptyTypes, null);
			Object o = null;
			if (m != null && m.IsStatic) o = (Object)m.Invoke(null, null);
			else if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				o = (Object)Activator.CreateInstance(t, true);
			if (!(o is null)) o.name = name;
			return o;
		}
	}
}
