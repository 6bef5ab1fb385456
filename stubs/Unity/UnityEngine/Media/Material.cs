// Stand-in for Unity: Material and Shader. A material keeps its named properties (colours, floats, vectors,
// textures) so that what the code sets can be read back; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Shader and Material keep named properties in memory so that values set on a material can be
	/// read back. Shader.Find here makes a blank shader for any name that is not empty and keeps
	/// one instance per name. Unity's Shader.Find instead returns null when no shader of that name
	/// exists. Texture offset and scale are kept under names of their own, built from the texture
	/// name.
	/// </summary>
	public class Shader : Object
	{
		private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();
		private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		/// <summary>Blank shader (scene placeholder, or one made by Find).</summary>
		private Shader() { }

		/// <summary>The shader of that name (one shared instance per name).</summary>
		public static Shader Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			lock (shaders)
			{
				if (!shaders.TryGetValue(name, out Shader shader) || shader == null) shaders[name] = shader = new Shader { name = name };
				return shader;
			}
		}

		public static int PropertyToID(string name)
		{
			lock (propertyIds)
			{
				if (!propertyIds.TryGetValue(name, out int id)) propertyIds[name] = id = propertyIds.Count + 1;
				return id;
			}
		}
	}

	public class Material : Object
	{
		private readonly Dictionary<int, object> properties = new Dictionary<int, object>();

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			foreach (var pair in source.properties) properties[pair.Key] = pair.Value;
		}
		/// <summary>Blank material (scene placeholder).</summary>
		private Material() { }

		public Shader shader { get; set; }

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
		public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
		public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

		private T get<T>(int id, T fallback) => properties.TryGetValue(id, out object v) && v is T t ? t : fallback;

		public void SetColor(string name, Color value) => properties[Shader.PropertyToID(name)] = value;
		public void SetColor(int nameID, Color value) => properties[nameID] = value;
		public Color GetColor(string name) => get(Shader.PropertyToID(name), Color.white);
		public Color GetColor(int nameID) => get(nameID, Color.white);
		public void SetFloat(string name, float value) => properties[Shader.PropertyToID(name)] = value;
		public void SetFloat(int nameID, float value) => properties[nameID] = value;
		public float GetFloat(string name) => get(Shader.PropertyToID(name), 0f);
		public float GetFloat(int nameID) => get(nameID, 0f);
		public void SetInt(string name, int value) => SetFloat(name, value);
		public int GetInt(string name) => (int)GetFloat(name);
		public void SetVector(string name, Vector4 value) => properties[Shader.PropertyToID(name)] = value;
		public void SetVector(int nameID, Vector4 value) => properties[nameID] = value;
		public Vector4 GetVector(string name) => get(Shader.PropertyToID(name), Vector4.zero);
		public void SetTexture(string name, Texture value) => properties[Shader.PropertyToID(name)] = value;
		public void SetTexture(int nameID, Texture value) => properties[nameID] = value;
		public Texture GetTexture(string name) => get<Texture>(Shader.PropertyToID(name), null);
		public Texture GetTexture(int nameID) => get<Texture>(nameID, null);
		public void SetTextureOffset(string name, Vector2 value) => properties[Shader.PropertyToID(name + "_ST.offset")] = value;
		public Vector2 GetTextureOffset(string name) => get(Shader.PropertyToID(name + "_ST.offset"), Vector2.zero);
		public void SetTextureScale(string name, Vector2 value) => properties[Shader.PropertyToID(name + "_ST.scale")] = value;
		public Vector2 GetTextureScale(string name) => get(Shader.PropertyToID(name + "_ST.scale"), Vector2.one);
	}
}
