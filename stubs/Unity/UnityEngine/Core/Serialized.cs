// Stand-in for Unity: which fields Unity's serializer keeps (shared by Instantiate, the blank wiring and JsonUtility).
#pragma warning disable SYSLIB0050 // the [Serializable] and [NonSerialized] flags are what Unity reads
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Serialized
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();
		static readonly Assembly engine = typeof(Object).Assembly;

		/// <summary>A type from the stand-in itself: all its own fields are its state.</summary>
		internal static bool IsEngineType(Type t) => t.Assembly == engine;

		/// <summary>Public or [SerializeField] instance fields, not [NonSerialized], base classes first. For the stand-in's own
		/// component types every field below Component counts, unless [NonSerialized].</summary>
		internal static FieldInfo[] Fields(Type type)
		{
			lock (cache)
			{
				if (cache.TryGetValue(type, out var f)) return f;
				var chain = new List<Type>();
				for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
					&& t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
					chain.Insert(0, t);
				var list = new List<FieldInfo>();
				foreach (Type t in chain)
					foreach (FieldInfo fi in t.GetFields(Flags))
					{
						if (fi.IsInitOnly || fi.IsLiteral || (fi.Attributes & FieldAttributes.NotSerialized) != 0) continue;
						if (fi.GetCustomAttribute<System.Runtime.CompilerServices.CompilerGeneratedAttribute>() != null && !IsEngineType(t) && fi.GetCustomAttribute<SerializeField>() == null) continue;
						bool engineOwn = IsEngineType(t) && (typeof(Object).IsAssignableFrom(t));
						if (!engineOwn && !fi.IsPublic && fi.GetCustomAttribute<SerializeField>() == null && fi.GetCustomAttribute<SerializeReference>() == null) continue;
						if (!engineOwn && !IsSerializableType(fi.FieldType) && fi.GetCustomAttribute<SerializeReference>() == null) continue;
						list.Add(fi);
					}
				return cache[type] = list.ToArray();
			}
		}

		internal static bool IsSerializableType(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && IsElementType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElementType(t.GetGenericArguments()[0]);
			return IsElementType(t);
		}

		static bool IsElementType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))) return false;
			if (t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t == typeof(object)) return false;
			if (IsEngineType(t) && t.IsValueType) return true;
			return IsSerializableClass(t);
		}

		/// <summary>A [Serializable] class or struct of the code (or the stand-in's UnityEvent and the like).</summary>
		internal static bool IsSerializableClass(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsInterface || t.IsAbstract || t.IsPointer) return false;
			if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
			if ((t.Attributes & TypeAttributes.Serializable) == 0 && !t.IsEnum) return false;
			if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
			if (typeof(IDictionary).IsAssignableFrom(t) && !IsEngineType(t)) return Fields(t).Length > 0;
			return true; // Unity serializes such a class with or without a parameterless constructor
		}

		internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

		internal static object New(Type t) => t.IsValueType ? Activator.CreateInstance(t) : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
	}
}
