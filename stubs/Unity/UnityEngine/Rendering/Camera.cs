// Stand-in for Unity's Camera: real projection maths (perspective and orthographic) between world, screen and viewport;
// Render() draws nothing (there is no picture), it only keeps its settings.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		private static readonly List<Camera> cameras = new List<Camera>();

		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float depth;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture;

		/// <summary> How many times Render() was called (nothing is drawn). </summary>
		public int renderCount { get; private set; }

		public Camera()
		{
			lock (cameras)
				cameras.Add(this);
		}

		/// <summary> The first enabled camera tagged "MainCamera". </summary>
		public static Camera main
		{
			get
			{
				lock (cameras)
				{
					cameras.RemoveAll(c => c == null);
					foreach (Camera camera in cameras)
						if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera"))
							return camera;
				}
				return null;
			}
		}

		public Rect pixelRect
		{
			get
			{
				float width = targetTexture != null ? targetTexture.width : Screen.width;
				float height = targetTexture != null ? targetTexture.height : Screen.height;
				return new Rect(rect.x * width, rect.y * height, rect.width * width, rect.height * height);
			}
		}

		public int pixelWidth => Mathf.RoundToInt(pixelRect.width);
		public int pixelHeight => Mathf.RoundToInt(pixelRect.height);
		/// <summary>
		/// Read-only in this stub and always derived from pixelRect: 1920 by 1080 pixels gives
		/// about 1.78, and a zero height gives 1. Unity's aspect can also be set by a script.
		/// </summary>
		public float aspect => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight;

		public void Render() => renderCount++;

		// View space: x right, y up, z forward (distance in front of the camera).
		private Vector3 to_View(Vector3 world) => Quaternion.Inverse(transform.rotation) * (world - transform.position);
		private Vector3 from_View(Vector3 view) => transform.position + transform.rotation * view;

		private Vector2 get_HalfExtents(float distance)
		{
			float halfHeight = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * distance;
			return new Vector2(halfHeight * aspect, halfHeight);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 view = to_View(position);
			Vector2 half = get_HalfExtents(view.z);
			if (half.x == 0f || half.y == 0f)
				return new Vector3(0.5f, 0.5f, view.z);
			return new Vector3(view.x / half.x * 0.5f + 0.5f, view.y / half.y * 0.5f + 0.5f, view.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector2 half = get_HalfExtents(position.z);
			return from_View(new Vector3((position.x - 0.5f) * 2f * half.x, (position.y - 0.5f) * 2f * half.y, position.z));
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect pixels = pixelRect;
			return new Vector3(pixels.x + position.x * pixels.width, pixels.y + position.y * pixels.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect pixels = pixelRect;
			return new Vector3(pixels.width == 0f ? 0f : (position.x - pixels.x) / pixels.width, pixels.height == 0f ? 0f : (position.y - pixels.y) / pixels.height, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			if (orthographic)
				return new Ray(origin, transform.forward);
			return new Ray(origin, (origin - transform.position).normalized);
		}

		public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
	}
}
