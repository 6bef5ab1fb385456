// Stand-in for Unity's 3D physics: colliders with world bounds (box) and ray casts against the
// enabled colliders of active GameObjects. Shapes are tested by their world-space bounding boxes; there is no simulation.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum QueryTriggerInteraction
	{
		UseGlobal,
		Ignore,
		Collide
	}

	public struct RaycastHit
	{
		public Collider collider { get; set; }
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Transform transform => collider != null ? collider.transform : null;
	}

	public class Collider : Component
	{
		private static readonly List<Collider> all = new List<Collider>();

		private bool enabledValue = true;
		public bool enabled { get => enabledValue; set => enabledValue = value; }
		public bool isTrigger { get; set; }

		public Collider()
		{
			lock (all)
				all.Add(this);
		}

		internal static List<Collider> Get_Active()
		{
			lock (all)
			{
				all.RemoveAll(c => c == null);
				return all.FindAll(c => c.enabledValue && c.gameObject != null && c.gameObject.activeInHierarchy);
			}
		}

		/// <summary> Bounds in the collider's own space. </summary>
		protected virtual Bounds get_LocalBounds() => new Bounds(Vector3.zero, Vector3.one);

		public Bounds bounds => Physics.TransformBounds(transform, get_LocalBounds());

		public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default;
			Bounds b = bounds;
			if (!b.IntersectRay(ray, out float distance) || distance > maxDistance)
				return false;
			// A ray that starts inside a box hits it here at distance 0, unlike Unity's
			// Physics.Raycast, which does not report a collider that contains the ray's origin.
			if (distance < 0f)
				distance = 0f;
			Vector3 point = ray.GetPoint(distance);
			hitInfo = new RaycastHit { collider = this, distance = distance, point = point, normal = get_Normal(b, point) };
			return true;
		}

		private static Vector3 get_Normal(Bounds b, Vector3 point)
		{
			Vector3 local = point - b.center;
			Vector3 extents = b.extents;
			float dx = extents.x == 0f ? float.MaxValue : Mathf.Abs(Mathf.Abs(local.x) - extents.x);
			float dy = extents.y == 0f ? float.MaxValue : Mathf.Abs(Mathf.Abs(local.y) - extents.y);
			float dz = extents.z == 0f ? float.MaxValue : Mathf.Abs(Mathf.Abs(local.z) - extents.z);
			if (extents.x == 0f) return new Vector3(Mathf.Sign(local.x), 0f, 0f);
			if (extents.y == 0f) return new Vector3(0f, Mathf.Sign(local.y), 0f);
			if (extents.z == 0f) return new Vector3(0f, 0f, Mathf.Sign(local.z));
			if (dx <= dy && dx <= dz) return new Vector3(Mathf.Sign(local.x), 0f, 0f);
			if (dy <= dz) return new Vector3(0f, Mathf.Sign(local.y), 0f);
			return new Vector3(0f, 0f, Mathf.Sign(local.z));
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public Vector3 size { get; set; } = Vector3.one;
		protected override Bounds get_LocalBounds() => new Bounds(center, size);
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		public static bool queriesHitTriggers { get; set; } = true;

		/// <summary> World axis-aligned box around local bounds seen through a transform. </summary>
		internal static Bounds TransformBounds(Transform transform, Bounds local)
		{
			if (transform == null)
				return local;
			Vector3 min = local.min, max = local.max;
			Bounds world = new Bounds(transform.TransformPoint(min), Vector3.zero);
			for (int i = 1; i < 8; i++)
				world.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
			return world;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider collider in Collider.Get_Active())
			{
				if (((1 << collider.gameObject.layer) & layerMask) == 0)
					continue;
				if (collider.isTrigger && (queryTriggerInteraction == QueryTriggerInteraction.Ignore || (queryTriggerInteraction == QueryTriggerInteraction.UseGlobal && !queriesHitTriggers)))
					continue;
				if (collider.Raycast(ray, out RaycastHit hit, maxDistance))
					hits.Add(hit);
			}
			return hits.ToArray();
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
			=> RaycastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction);
			hitInfo = default;
			bool found = false;
			foreach (RaycastHit hit in hits)
			{
				if (!found || hit.distance < hitInfo.distance)
				{
					hitInfo = hit;
					found = true;
				}
			}
			return found;
		}

		public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
			=> Raycast(ray, out _, maxDistance, layerMask);

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
			=> Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
	}
}
