// Stand-in for Unity's Canvas, CanvasGroup and CanvasRenderer. A root screen-space Canvas sizes its RectTransform to the
// screen (divided by its scale factor) as Unity does; CanvasRenderer keeps what a Graphic gave it (colour, alpha, vertices).
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2
	}

	[RequireComponent(typeof(RectTransform))]
	public class Canvas : Behaviour
	{
		private RenderMode renderModeValue = RenderMode.ScreenSpaceOverlay;
		private float scaleFactorValue = 1f;

		/// <summary> A nested canvas renders as its root does. </summary>
		public RenderMode renderMode { get => isRootCanvas ? renderModeValue : rootCanvas.renderModeValue; set { renderModeValue = value; Do_FitToScreen(); } }
		private Camera worldCameraValue;
		private float planeDistanceValue = 100f;

		public Camera worldCamera { get => worldCameraValue; set { worldCameraValue = value; Do_FitToScreen(); } }
		public float planeDistance { get => planeDistanceValue; set { planeDistanceValue = value; Do_FitToScreen(); } }
		public int sortingOrder { get; set; }
		public bool overrideSorting { get; set; }
		public int sortingLayerID { get; set; }
		public bool pixelPerfect { get; set; }
		public float scaleFactor { get => scaleFactorValue; set { scaleFactorValue = Mathf.Max(0.0001f, value); Do_FitToScreen(); } }

		private static readonly List<Canvas> canvases = new List<Canvas>();
		private static int frameArmed = -1;

		public Canvas()
		{
			lock (canvases)
				canvases.Add(this);
			arm_FrameEnd();
		}

		internal static void Clear()
		{
			lock (canvases)
				canvases.Clear();
			frameArmed = -1;
		}

		/// <summary> At the end of every frame while canvases exist (as Unity before it renders them): root canvases fit the
		/// screen, then dirty layouts and graphics rebuild. </summary>
		private static void arm_FrameEnd()
		{
			if (frameArmed == Time.frameCount)
				return;
			frameArmed = Time.frameCount;
			Loop.Wait(Loop.Phase.EndOfFrame, null, () =>
			{
				frameArmed = -1;
				Canvas[] alive;
				lock (canvases)
				{
					canvases.RemoveAll(c => c == null);
					alive = canvases.ToArray();
				}
				if (alive.Length == 0)
					return;
				arm_FrameEnd();
				update_Canvases(alive);
			});
		}

		private static void update_Canvases(Canvas[] alive)
		{
			foreach (Canvas canvas in alive)
				if (canvas.isActiveAndEnabled && canvas.isRootCanvas)
					canvas.Do_FitToScreen();
			CanvasUpdateRegistry.Do_PerformUpdate();
		}

		public bool isRootCanvas => get_ParentCanvas() == null;

		public Canvas rootCanvas
		{
			get
			{
				Canvas root = this;
				for (Canvas parent = get_ParentCanvas(); parent != null; parent = parent.get_ParentCanvas())
					root = parent;
				return root;
			}
		}

		/// <summary> Overlay canvases draw after every camera, so they are in front. </summary>
		public int renderOrder => rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? 1000 + sortingOrder : sortingOrder;

		public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);

		private Canvas get_ParentCanvas()
		{
			Transform parent = transform == null ? null : transform.parent;
			return parent == null ? null : parent.GetComponentInParent<Canvas>();
		}

		/// <summary> The camera through which this canvas is seen (null for an overlay). </summary>
		internal Camera Get_EventCamera()
		{
			Canvas root = rootCanvas;
			if (root.renderMode == RenderMode.ScreenSpaceOverlay || (root.renderMode == RenderMode.ScreenSpaceCamera && root.worldCamera == null))
				return null;
			return root.worldCamera != null ? root.worldCamera : Camera.main;
		}

		/// <summary> A root screen-space canvas covers the screen: its rect is the screen in canvas units, scaled by scaleFactor. </summary>
		public void Do_FitToScreen()
		{
			if (!(transform is RectTransform rect) || !isRootCanvas || renderModeValue == RenderMode.WorldSpace)
				return;
			float width = Screen.width, height = Screen.height;
			set_IfChanged(rect, Vector2.zero, Vector2.zero, new Vector2(0.5f, 0.5f), new Vector2(width / scaleFactorValue, height / scaleFactorValue));
			Camera camera = Get_EventCamera();
			if (camera == null)
			{
				set_IfChanged(rect, new Vector3(width * 0.5f, height * 0.5f, 0f), Quaternion.identity, new Vector3(scaleFactorValue, scaleFactorValue, scaleFactorValue));
				return;
			}
			Vector3 centre = camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, planeDistance));
			Vector3 top = camera.ViewportToWorldPoint(new Vector3(0.5f, 1f, planeDistance));
			float worldPerPixel = height <= 0f ? 1f : (top - centre).magnitude * 2f / height;
			float scale = worldPerPixel * scaleFactorValue;
			set_IfChanged(rect, centre, camera.transform.rotation, new Vector3(scale, scale, scale));
		}

		private static void set_IfChanged(RectTransform rect, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 sizeDelta)
		{
			if (rect.anchorMin != anchorMin) rect.anchorMin = anchorMin;
			if (rect.anchorMax != anchorMax) rect.anchorMax = anchorMax;
			if (rect.pivot != pivot) rect.pivot = pivot;
			if (rect.sizeDelta != sizeDelta) rect.sizeDelta = sizeDelta;
		}

		private static void set_IfChanged(RectTransform rect, Vector3 position, Quaternion rotation, Vector3 scale)
		{
			if (rect.position != position) rect.position = position;
			if (rect.rotation != rotation) rect.rotation = rotation;
			if (rect.localScale != scale) rect.localScale = scale;
		}

		/// <summary> Brings every canvas up to date: root canvases fit the screen, dirty layouts and graphics rebuild. </summary>
		public static void ForceUpdateCanvases()
		{
			Canvas[] alive;
			lock (canvases)
			{
				canvases.RemoveAll(c => c == null);
				alive = canvases.ToArray();
			}
			update_Canvases(alive);
		}
	}

	/// <summary> Fades, disables and blocks a whole UI branch. </summary>
	public class CanvasGroup : Behaviour, ICanvasRaycastFilter
	{
		private float alphaValue = 1f;
		public float alpha { get => alphaValue; set => alphaValue = Mathf.Clamp01(value); }
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }

		public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => blocksRaycasts;
	}

	/// <summary> What a Graphic handed over for drawing: colour, alpha, cull flag and its vertices. </summary>
	public class CanvasRenderer : Component
	{
		private readonly List<UIVertex> vertices = new List<UIVertex>();
		private Color colorValue = Color.white;
		private float alphaValue = 1f;

		public bool cull { get; set; }
		public Material material { get; private set; }
		public Texture texture { get; private set; }

		public void SetColor(Color color) => colorValue = color;
		public Color GetColor() => colorValue;
		public void SetAlpha(float alpha) => alphaValue = alpha;
		public float GetAlpha() => alphaValue;
		public void SetMaterial(Material material, Texture texture) { this.material = material; this.texture = texture; }
		public void SetTexture(Texture texture) => this.texture = texture;
		public void Clear() => vertices.Clear();

		internal void Set_Vertices(List<UIVertex> newVertices)
		{
			vertices.Clear();
			vertices.AddRange(newVertices);
		}
	}

	public interface ICanvasRaycastFilter
	{
		bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
	}
}
