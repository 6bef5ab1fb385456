// Stand-in for Unity: Instantiate, copying a hierarchy with every component and serialized field, references inside it remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			if (original is null || !original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObjectRef;
			if (src is null) return cloneObject(original);

			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			int start = Lifecycle.built.Count;
			Lifecycle.buildDepth++;
			GameObject root;
			try
			{
				root = cloneTree(src, null, map);
				root.name = src.name + "(Clone)";
				foreach (var pair in map.ToArray())
					if (pair.Key is Component sc && !(sc is Transform)) copyFields(sc, (Component)pair.Value, map);
				Transform t = root.transformRef;
				if (parent != null)
				{
					t.parentRef = parent;
					parent.children.Add(t);
					if (worldPositionStays) { t.rotation = src.transformRef.rotation; t.position = src.transformRef.position; }
				}
				if (position.HasValue) { t.rotation = rotation.Value; t.position = position.Value; }
			}
			finally { Lifecycle.buildDepth--; }
			List<Component> made = Lifecycle.built.Skip(start).ToList();
			if (Lifecycle.buildDepth == 0)
			{
				Lifecycle.built.RemoveRange(start, Lifecycle.built.Count - start);
				foreach (MonoBehaviour mb in made.OfType<MonoBehaviour>()) mb.awaitingScene = false;
				foreach (MonoBehaviour mb in made.OfType<MonoBehaviour>())
					if (!mb.destroyed && mb.gameObjectRef.activeInHierarchy) Lifecycle.Activate(mb);
			}
			return (Object)map[original];
		}

		static GameObject cloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			bool rect = src.transformRef is RectTransform;
			var go = rect ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
			go.activeSelfFlag = src.activeSelfFlag;
			go.tag = src.tag;
			go.layer = src.layer;
			map[src] = go;
			Transform st = src.transformRef, t = go.transformRef;
			map[st] = t;
			if (rect) ((RectTransform)t).CopyLayout((RectTransform)st);
			else t.localPos = st.localPos;
			t.localRot = st.localRot;
			t.localScl = st.localScl;
			if (parent != null) { t.parentRef = parent; parent.children.Add(t); }
			foreach (Component sc in src.components)
			{
				if (sc is Transform || !sc.IsAlive) continue;
				Component c;
				World.constructingOwner = go;
				try { c = (Component)Activator.CreateInstance(sc.GetType(), true); }
				finally { World.constructingOwner = null; }
				c.gameObjectRef = go;
				if (sc is Behaviour sb) ((Behaviour)c).enabledFlag = sb.enabledFlag;
				go.components.Add(c);
				map[sc] = c;
			}
			foreach (Transform child in st.children)
				cloneTree(child.gameObjectRef, t, map);
			foreach (Component c in go.components)
				if (!(c is Transform)) Lifecycle.OnComponentAdded(c);
			return go;
		}

		static Object cloneObject(Object original)
		{
			Object copy;
			if (original is ScriptableObject)
			{
				copy = (Object)Serialized.New(original.GetType());
				copyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
			}
			else
			{
				// MemberwiseClone gives a shallow copy that shares every referenced array or
				// object with the original, whereas Unity's Instantiate gives a copy independent
				// of the original.
				copy = (Object)memberwiseClone.Invoke(original, null);
				copy.Reregister();
			}
			copy.name = original.name + "(Clone)";
			if (copy is ScriptableObject) { Lifecycle.CallAny(copy, "Awake"); Lifecycle.CallAny(copy, "OnEnable"); }
			return copy;
		}

		internal static void copyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
		{
			if (src is ISerializationCallbackReceiver before) callback(() => before.OnBeforeSerialize());
			foreach (FieldInfo f in Serialized.Fields(src.GetType()))
			{
				object v = f.GetValue(src);
				// A null reference field stays null on the clone here, whereas Unity's serializer
				// gives a null serializable class, array or list field a new empty value.
				if (v == null) { if (!f.FieldType.IsValueType) f.SetValue(dst, null); continue; }
				if (tryCopy(v, map, depth, out object copy)) f.SetValue(dst, copy);
			}
			if (dst is ISerializationCallbackReceiver after) callback(() => after.OnAfterDeserialize());
		}

		internal static void callback(Action call)
		{
			try { call(); }
			catch (Exception e) { Debug.LogException(e); }
		}

		static bool tryCopy(object v, Dictionary<object, object> map, int depth, out object copy)
		{
			copy = v;
			if (v == null) return true;
			Type t = v.GetType();
			if (v is Object o) { copy = map.TryGetValue(o, out object m) ? m : o; return true; }
			if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return true;
			if (depth > 10) return false;
			if (v is Array a)
			{
				var arr = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) if (tryCopy(a.GetValue(i), map, depth + 1, out object e)) arr.SetValue(e, i);
				copy = arr;
				return true;
			}
			if (Serialized.IsList(t))
			{
				var list = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)v) list.Add(tryCopy(item, map, depth + 1, out object e) ? e : null);
				copy = list;
				return true;
			}
			if (t.IsValueType && Serialized.IsEngineType(t)) return true;
			if (Serialized.IsSerializableClass(t))
			{
				object n = Serialized.New(t);
				copyFields(v, n, map, depth + 1);
				copy = n;
				return true;
			}
			return false;
		}
	}
}
