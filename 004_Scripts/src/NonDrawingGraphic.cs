/*
 * Acts as a UI Graphic that builds an empty mesh and ignores dirty calls, so it never rebuilds or
 * draws anything.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MiriNor
{
	[RequireComponent(typeof(CanvasRenderer))]
	public class NonDrawingGraphic : Graphic
	{
		public override void SetMaterialDirty() { } 

		public override void SetVerticesDirty() { }

		protected override void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
		}
	}
}
