// Stand-in for Unity: Sprite, a rectangle of a Texture2D with a pivot.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Create checks that the rectangle lies inside the texture and stores the normalised pivot in
	/// pixels; bounds use 100 pixels per unit.
	/// </summary>
	public class Sprite : Object
	{
		/// <summary>Blank sprite (scene placeholder).</summary>
		private Sprite() { }

		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect => rect;
		/// <summary>Pivot in pixels from the rect's bottom-left corner.</summary>
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; } = 100f;
		public Bounds bounds
		{
			get
			{
				Vector2 size = rect.size / pixelsPerUnit;
				Vector2 center = (rect.size * 0.5f - pivot) / pixelsPerUnit;
				return new Bounds(center, new Vector3(size.x, size.y, 0f));
			}
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			if (texture == null) { Debug.LogError("Sprite.Create: texture is null"); return null; }
			if (rect.xMin < 0f || rect.yMin < 0f || rect.xMax > texture.width || rect.yMax > texture.height)
			{
				Debug.LogError("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a " + texture.width + "x" + texture.height + " texture.");
				return null;
			}
			return new Sprite
			{
				texture = texture,
				rect = rect,
				pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
			};
		}
	}
}
