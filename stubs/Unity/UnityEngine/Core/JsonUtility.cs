// Stand-in for Unity: JsonUtility with Unity's rules (public and [SerializeField] fields of serializable types, [Serializable]
// classes and structs, T[] and List<T>, enums as numbers, engine structs as objects of their fields; no properties, no dictionaries).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static string ToJson(object obj) => ToJson(obj, false);

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			Type t = obj.GetType();
			// Unity throws ArgumentException when obj is an engine Object other than a
			// MonoBehaviour or ScriptableObject; this stub has no such check.
			if (t.IsPrimitive || t == typeof(string) || t.IsArray || t.IsEnum || obj is IList) return "{}";
			using var stream = new MemoryStream();
			using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				writeObject(w, obj, 0);
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		static FieldInfo[] fields(Type t)
		{
			if (Serialized.IsEngineType(t) && t.IsValueType)
				return t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsStatic).ToArray();
			return Serialized.Fields(t).Where(f => !Serialized.IsEngineType(f.DeclaringType) || !(typeof(Object).IsAssignableFrom(f.DeclaringType))).ToArray();
		}

		static string fieldName(FieldInfo f)
		{
			// Fields of the code keep their names (a [field: SerializeField] backing field too); an engine struct's private m_Field or backing field shows as Unity names it (field, x...).
			string n = f.Name;
			if (!Serialized.IsEngineType(f.DeclaringType)) return n;
			if (n.StartsWith("<") && n.Contains(">")) n = n.Substring(1, n.IndexOf('>') - 1);
			if (n.StartsWith("m_") && n.Length > 2) n = char.ToLowerInvariant(n[2]) + n.Substring(3);
			if (f.DeclaringType == typeof(Rect)) n = n == "xMin" ? "x" : n == "yMin" ? "y" : n;
			return n;
		}

		static void writeObject(Utf8JsonWriter w, object obj, int depth)
		{
			w.WriteStartObject();
			if (obj is ISerializationCallbackReceiver r) Cloner.callback(() => r.OnBeforeSerialize());
			if (obj != null && depth <= 10)
				foreach (FieldInfo f in fields(obj.GetType()))
				{
					w.WritePropertyName(fieldName(f));
					writeValue(w, f.FieldType, f.GetValue(obj), depth);
				}
			w.WriteEndObject();
		}

		static void writeValue(Utf8JsonWriter w, Type t, object v, int depth)
		{
			if (t == typeof(string)) { w.WriteStringValue((string)v ?? ""); return; }
			if (t.IsEnum) { w.WriteNumberValue(Convert.ToInt64(v)); return; }
			if (t == typeof(bool)) { w.WriteBooleanValue((bool)v); return; }
			if (t == typeof(float)) { float f = (float)v; if (float.IsFinite(f)) w.WriteNumberValue(f); else w.WriteStringValue(f.ToString(CultureInfo.InvariantCulture)); return; }
			if (t == typeof(double)) { double d = (double)v; if (double.IsFinite(d)) w.WriteNumberValue(d); else w.WriteStringValue(d.ToString(CultureInfo.InvariantCulture)); return; }
			if (t == typeof(char)) { w.WriteNumberValue((char)v); return; }
			if (t == typeof(ulong)) { w.WriteNumberValue((ulong)v); return; }
			if (t == typeof(decimal)) { w.WriteNumberValue((decimal)v); return; }
			if (t.IsPrimitive) { w.WriteNumberValue(Convert.ToInt64(v)); return; }
			if (typeof(Object).IsAssignableFrom(t))
			{
				w.WriteStartObject();
				w.WriteNumber("instanceID", v is Object o && o ? o.GetInstanceID() : 0);
				w.WriteEndObject();
				return;
			}
			if (t.IsArray || Serialized.IsList(t))
			{
				Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				w.WriteStartArray();
				if (v != null) foreach (object item in (IList)v) writeValue(w, e, item, depth + 1);
				w.WriteEndArray();
				return;
			}
			if (v == null && depth < 10 && Serialized.IsSerializableClass(t)) v = Serialized.New(t);
			writeObject(w, v, depth + 1);
		}

		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

		public static object FromJson(string json, Type type)
		{
			// For a null or empty string, this stub returns a value type's default instance,
			// whereas Unity's FromJson returns null. Unity also refuses abstract types and every
			// UnityEngine.Object subclass, not only the MonoBehaviour and ScriptableObject types
			// rejected below.
			if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (typeof(MonoBehaviour).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type))
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			object obj = Serialized.New(type);
			return overwrite(json, obj);
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json)) return;
			// Outside the editor, Unity also refuses to overwrite an engine Object that is not a
			// MonoBehaviour or ScriptableObject; this stub skips that check.
			if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
			overwrite(json, objectToOverwrite);
		}

		static object overwrite(string json, object obj)
		{
			JsonDocument doc;
			try { doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
			catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
			using (doc)
			{
				if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
				return readInto(doc.RootElement, obj, 0);
			}
		}

		static object readInto(JsonElement e, object obj, int depth)
		{
			foreach (FieldInfo f in fields(obj.GetType()))
			{
				if (!e.TryGetProperty(fieldName(f), out JsonElement v))
				{
					string old = f.GetCustomAttributes<Serialization.FormerlySerializedAsAttribute>().Select(a => a.oldName).FirstOrDefault(n => e.TryGetProperty(n, out _));
					if (old == null) continue;
					v = e.GetProperty(old);
				}
				if (read(v, f.FieldType, f.GetValue(obj), depth, out object value)) f.SetValue(obj, value);
			}
			if (obj is ISerializationCallbackReceiver r) Cloner.callback(() => r.OnAfterDeserialize());
			return obj;
		}

		static bool read(JsonElement v, Type t, object current, int depth, out object value)
		{
			value = null;
			try
			{
				if (t == typeof(string))
				{
					if (v.ValueKind == JsonValueKind.String) { value = v.GetString(); return true; }
					if (v.ValueKind == JsonValueKind.Null) return true;
					if (v.ValueKind == JsonValueKind.Number || v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False) { value = v.GetRawText(); return true; }
					return false;
				}
				if (t.IsEnum)
				{
					if (v.ValueKind == JsonValueKind.Number) { value = Enum.ToObject(t, v.GetInt64()); return true; }
					if (v.ValueKind == JsonValueKind.String && Enum.TryParse(t, v.GetString(), true, out object ev)) { value = ev; return true; }
					return false;
				}
				if (t == typeof(bool))
				{
					if (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False) { value = v.GetBoolean(); return true; }
					if (v.ValueKind == JsonValueKind.Number) { value = v.GetDouble() != 0; return true; }
					return false;
				}
				if (t.IsPrimitive || t == typeof(decimal))
				{
					if (v.ValueKind == JsonValueKind.String)
					{
						string s = v.GetString();
						if (t == typeof(float) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float fs)) { value = fs; return true; }
						if (t == typeof(double) && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double ds)) { value = ds; return true; }
						return false;
					}
					if (v.ValueKind != JsonValueKind.Number) return false;
					if (t == typeof(float)) value = v.GetSingle();
					else if (t == typeof(double)) value = v.GetDouble();
					else if (t == typeof(decimal)) value = v.GetDecimal();
					else if (t == typeof(ulong)) value = v.TryGetUInt64(out ulong u) ? u : (ulong)v.GetDouble();
					else value = Convert.ChangeType(v.TryGetInt64(out long l) ? l : (long)v.GetDouble(), t, CultureInfo.InvariantCulture);
					return true;
				}
				if (typeof(Object).IsAssignableFrom(t))
				{
					if (v.ValueKind != JsonValueKind.Object || !v.TryGetProperty("instanceID", out JsonElement id)) return false;
					Object o = World.ById(id.GetInt32());
					value = t.IsInstanceOfType(o) ? o : null;
					return true;
				}
				if (t.IsArray || Serialized.IsList(t))
				{
					Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
					var items = new List<object>();
					if (v.ValueKind == JsonValueKind.Array)
						foreach (JsonElement item in v.EnumerateArray())
							items.Add(read(item, et, null, depth + 1, out object iv) ? iv : (et.IsValueType ? Activator.CreateInstance(et) : null));
					else if (v.ValueKind != JsonValueKind.Null) return false;
					if (t.IsArray)
					{
						var arr = Array.CreateInstance(et, items.Count);
						for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
						value = arr;
					}
					else
					{
						var list = (IList)Activator.CreateInstance(t);
						foreach (object item in items) list.Add(item);
						value = list;
					}
					return true;
				}
				if (depth > 10) return false;
				if (t.IsValueType || Serialized.IsSerializableClass(t))
				{
					object target = current ?? Serialized.New(t);
					if (v.ValueKind == JsonValueKind.Object) readInto(v, target, depth + 1);
					else if (v.ValueKind != JsonValueKind.Null) return false;
					value = target;
					return true;
				}
			}
			catch (Exception ex) when (ex is FormatException || ex is InvalidOperationException || ex is OverflowException) { }
			return false;
		}
	}
}
