// Stand-in for Unity's RectTransformUtility: screen <-> rect conversions. A null camera means a screen-space overlay
// canvas, where world units are screen pixels.
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
		{
			if (cam != null)
				return cam.ScreenPointToRay(screenPos);
			return new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);
		}

		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			if (cam == null)
				return new Vector2(worldPoint.x, worldPoint.y);
			return cam.WorldToScreenPoint(worldPoint);
		}

		/// <summary> Where the ray through a screen point meets the plane of the rect (in front of or behind the ray start). </summary>
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = Vector2.zero;
			Ray ray = ScreenPointToRay(cam, screenPoint);
			Vector3 normal = rect.rotation * Vector3.back;
			float facing = Vector3.Dot(ray.direction, normal);
			if (Mathf.Approximately(facing, 0f))
				return false;
			float distance = Vector3.Dot(rect.position - ray.origin, normal) / facing;
			worldPoint = ray.GetPoint(distance);
			return true;
		}

		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 worldPoint))
				return false;
			localPoint = rect.InverseTransformPoint(worldPoint);
			return true;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			if (rect == null || !ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 localPoint))
				return false;
			return rect.rect.Contains(localPoint);
		}

		public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas)
		{
			Rect rect = rectTransform.rect;
			if (canvas == null || canvas.renderMode == RenderMode.WorldSpace || !canvas.pixelPerfect)
				return rect;
			Vector2 min = PixelAdjustPoint(rect.min, rectTransform, canvas);
			Vector2 max = PixelAdjustPoint(rect.max, rectTransform, canvas);
			return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
		}

		/// <summary>
		/// Rounds the point's world x and y to whole units. These are screen pixels only on an
		/// overlay canvas, whereas Unity snaps to screen pixels whatever the camera.
		/// </summary>
		public static Vector2 PixelAdjustPoint(Vector2 point, Transform elementTransform, Canvas canvas)
		{
			if (canvas == null || canvas.renderMode == RenderMode.WorldSpace || !canvas.pixelPerfect)
				return point;
			Vector3 world = elementTransform.TransformPoint(point);
			Vector3 rounded = new Vector3(Mathf.Round(world.x), Mathf.Round(world.y), world.z);
			return elementTransform.InverseTransformPoint(rounded);
		}

	}
}
