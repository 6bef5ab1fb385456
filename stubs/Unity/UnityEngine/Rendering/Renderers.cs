// Stand-in for Unity's renderers (Renderer, MeshRenderer, SkinnedMeshRenderer, SpriteRenderer, LineRenderer, TrailRenderer) and MeshFilter.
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
		public string sortingLayerName { get; set; } = "Default";
		public bool receiveShadows { get; set; } = true;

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

		/// <summary> World bounds: the mesh's bounds (MeshFilter) or a unit cube, through the transform. </summary>
		public virtual Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				Bounds local = filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : get_LocalBounds();
				return Physics.TransformBounds(transform, local);
			}
		}

		public Bounds localBounds => get_LocalBounds();

		protected virtual Bounds get_LocalBounds() => new Bounds(Vector3.zero, Vector3.one);
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		protected override Bounds get_LocalBounds() => sharedMesh != null ? sharedMesh.bounds : base.get_LocalBounds();
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }

		protected override Bounds get_LocalBounds()
		{
			if (sprite == null)
				return new Bounds(Vector3.zero, Vector3.zero);
			Rect r = sprite.rect;
			float ppu = sprite.pixelsPerUnit <= 0f ? 100f : sprite.pixelsPerUnit;
			return new Bounds(Vector3.zero, new Vector3(r.width / ppu, r.height / ppu, 0f));
		}
	}

	public class MeshFilter : Component
	{
		private Mesh meshValue;
		public Mesh sharedMesh { get => meshValue; set => meshValue = value; }
		public Mesh mesh { get => meshValue; set => meshValue = value; }
	}

	public class LineRenderer : Renderer
	{
		private readonly List<Vector3> positions = new List<Vector3>();

		public bool useWorldSpace { get; set; } = true;
		public bool loop { get; set; }
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public float widthMultiplier { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;

		public int positionCount
		{
			get => positions.Count;
			set
			{
				while (positions.Count > value) positions.RemoveAt(positions.Count - 1);
				while (positions.Count < value) positions.Add(Vector3.zero);
			}
		}

		public void SetPosition(int index, Vector3 position) => positions[index] = position;
		public Vector3 GetPosition(int index) => positions[index];

		public void SetPositions(Vector3[] newPositions)
		{
			for (int i = 0; i < newPositions.Length && i < positions.Count; i++)
				positions[i] = newPositions[i];
		}

		public int GetPositions(Vector3[] result)
		{
			int count = Mathf.Min(result.Length, positions.Count);
			for (int i = 0; i < count; i++)
				result[i] = positions[i];
			return count;
		}
	}

	/// <summary> A trail draws nothing here; Clear restarts it (the time of the last clear is kept). </summary>
	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
		public bool emitting { get; set; } = true;
		public float clearedAt { get; private set; } = -1f;
		public void Clear() => clearedAt = Time.time;
	}
}
