// Stand-in for Unity: Mesh, kept as vertex and triangle arrays with their bounds (nothing is drawn).
using System;

namespace UnityEngine
{
	public class Mesh : Object
	{
		private Vector3[] vertexArray = new Vector3[0];

		public Mesh() { }

		/// <summary>Setting vertices recalculates the bounds, as Unity does.</summary>
		public Vector3[] vertices
		{
			get => (Vector3[])vertexArray.Clone();
			set { vertexArray = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); }
		}
		public int vertexCount => vertexArray.Length;
		public int[] triangles { get; set; } = new int[0];
		public Bounds bounds { get; set; }

		public void RecalculateBounds()
		{
			if (vertexArray.Length == 0) { bounds = new Bounds(); return; }
			Bounds b = new Bounds(vertexArray[0], Vector3.zero);
			for (int i = 1; i < vertexArray.Length; i++) b.Encapsulate(vertexArray[i]);
			bounds = b;
		}
		public void Clear() { vertexArray = new Vector3[0]; triangles = new int[0]; bounds = new Bounds(); }
	}
}
