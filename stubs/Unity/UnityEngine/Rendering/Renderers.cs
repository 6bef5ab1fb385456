// Stand-in for Unity's renderers (Renderer, MeshRenderer, SpriteRenderer, TrailRenderer).
// They keep their materials, sprite and settings and give world bounds; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private bool enabledValue = true;
		private Material[] sharedMaterialsValue = new Material[0];
		[System.NonSerialized] private Material[] instancedMaterials;

		public bool enabled { get => enabledValue; set => enabledValue = value; }
		public bool isVisible => enabledValue && gameObject != null && gameObject.activeInHierarchy;
		public int sortingOrder { get; set; }
		public int sortingLayerID { get; set; }

		public Material sharedMaterial
		{
			get => sharedMaterialsValue.Length > 0 ? sharedMaterialsValue[0] : null;
			set
			{
				if (sharedMaterialsValue.Length == 0)
					sharedMaterialsValue = new Material[1];
				sharedMaterialsValue[0] = value;
				instancedMaterials = null;
			}
		}

		public Material[] sharedMaterials
		{
			get => (Material[])sharedMaterialsValue.Clone();
			set { sharedMaterialsValue = value == null ? new Material[0] : (Material[])value.Clone(); instancedMaterials = null; }
		}

		/// <summary> This renderer's own copy of its first material (made on first use, as Unity does). </summary>
		public Material material
		{
			get
			{
				Material[] instanced = get_Instanced();
				return instanced.Length > 0 ? instanced[0] : null;
			}
			set => sharedMaterial = value;
		}

		public Material[] materials
		{
			get => (Material[])get_Instanced().Clone();
			set => sharedMaterials = value;
		}

		private Material[] get_Instanced()
		{
			if (instancedMaterials != null)
				return instancedMaterials;
			if (sharedMaterialsValue.Length == 0)
				sharedMaterialsValue = new Material[] { null };
			instancedMaterials = new Material[sharedMaterialsValue.Length];
			for (int i = 0; i < sharedMaterialsValue.Length; i++)
			{
				Material source = sharedMaterialsValue[i];
				instancedMaterials[i] = source != null ? new Material(source) : new Material(Shader.Find("Standard"));
				if (source != null)
					instancedMaterials[i].name = source.name + " (Instance)";
			}
			sharedMaterialsValue = (Material[])instancedMaterials.Clone();
			return instancedMaterials;
		}

		/// <summary> World bounds: a unit cube (a sprite's rect for a SpriteRenderer), through the transform. </summary>
		public virtual Bounds bounds
		{
			get
			{
				Bounds local = get_LocalBounds();
				return Physics.TransformBounds(transform, local);
			}
		}

		protected virtual Bounds get_LocalBounds() => new Bounds(Vector3.zero, Vector3.one);
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;

		protected override Bounds get_LocalBounds()
		{
			if (sprite == null)
				return new Bounds(Vector3.zero, Vector3.zero);
			Rect r = sprite.rect;
			float ppu = sprite.pixelsPerUnit <= 0f ? 100f : sprite.pixelsPerUnit;
			return new Bounds(Vector3.zero, new Vector3(r.width / ppu, r.height / ppu, 0f));
		}
	}

	/// <summary> A trail draws nothing here; Clear restarts it (the time of the last clear is kept). </summary>
	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
		public float clearedAt { get; private set; } = -1f;
		public void Clear() => clearedAt = Time.time;
	}
}
