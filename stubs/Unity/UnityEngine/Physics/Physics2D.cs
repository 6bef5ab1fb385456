// Stand-in for Unity's 2D physics: 2D colliders with world bounds and ray casts against the enabled ones (by bounding box).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit2D
	{
		public Collider2D collider { get; set; }
		public Vector2 point { get; set; }
		public Vector2 normal { get; set; }
		public float distance { get; set; }
		public float fraction { get; set; }
		public Transform transform => collider != null ? collider.transform : null;
		public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
	}

	public class Collider2D : Component
	{
		private static readonly List<Collider2D> all = new List<Collider2D>();
		private bool enabledValue = true;

		public bool enabled { get => enabledValue; set => enabledValue = value; }
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }

		public Collider2D()
		{
			lock (all)
				all.Add(this);
		}

		internal static List<Collider2D> Get_Active()
		{
			lock (all)
			{
				all.RemoveAll(c => c == null);
				return all.FindAll(c => c.enabledValue && c.gameObject != null && c.gameObject.activeInHierarchy);
			}
		}

		protected virtual Vector2 get_Size() => Vector2.one;

		public Bounds bounds
		{
			get
			{
				Bounds world = Physics.TransformBounds(transform, new Bounds(offset, get_Size()));
				world.extents = new Vector3(world.extents.x, world.extents.y, 0f);
				world.center = new Vector3(world.center.x, world.center.y, 0f);
				return world;
			}
		}

		/// <summary> Whether the two colliders' boxes touch or overlap. </summary>
		public bool IsTouching(Collider2D collider)
		{
			if (collider == null || !enabledValue || !collider.enabled)
				return false;
			Bounds a = bounds, b = collider.bounds;
			return a.min.x <= b.max.x && a.max.x >= b.min.x && a.min.y <= b.max.y && a.max.y >= b.min.y;
		}
	}

	public static class Physics2D
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		/// <summary> Every enabled 2D collider the ray crosses within distance, nearest first. </summary>
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			Ray ray = new Ray(new Vector3(origin.x, origin.y, 0f), new Vector3(direction.x, direction.y, 0f));
			foreach (Collider2D collider in Collider2D.Get_Active())
			{
				if (((1 << collider.gameObject.layer) & layerMask) == 0)
					continue;
				Bounds b = collider.bounds;
				b.extents = new Vector3(b.extents.x, b.extents.y, 0.5f);
				if (!b.IntersectRay(ray, out float hitDistance) || hitDistance > distance)
					continue;
				hitDistance = Mathf.Max(0f, hitDistance);
				Vector3 point = ray.GetPoint(hitDistance);
				// The normal given is the reverse of the ray direction, not the surface normal of
				// the struck edge that Unity reports.
				hits.Add(new RaycastHit2D
				{
					collider = collider,
					point = point,
					normal = -(Vector2)ray.direction,
					distance = hitDistance,
					fraction = float.IsInfinity(distance) ? 0f : hitDistance / distance
				});
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}
	}
}
