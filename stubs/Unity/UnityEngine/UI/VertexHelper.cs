// Stand-in for Unity's uGUI mesh building (UIVertex, VertexHelper, BaseMeshEffect) and GraphicRaycaster.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	/// <summary>
	/// This stub carries only uv0 and uv1, while Unity's UIVertex also has uv2 and uv3 channels.
	/// </summary>
	public struct UIVertex
	{
		public Vector3 position;
		public Vector3 normal;
		public Vector4 tangent;
		public Color32 color;
		public Vector4 uv0;
		public Vector4 uv1;

		public static UIVertex simpleVert = new UIVertex
		{
			position = Vector3.zero,
			normal = Vector3.back,
			tangent = new Vector4(1f, 0f, 0f, -1f),
			color = new Color32(255, 255, 255, 255),
			uv0 = Vector4.zero,
			uv1 = Vector4.zero
		};
	}
}

namespace UnityEngine.UI
{
	/// <summary> Vertices and triangles of a UI mesh while it is built. </summary>
	public class VertexHelper : IDisposable
	{
		private readonly List<UIVertex> vertices = new List<UIVertex>();
		private readonly List<int> indices = new List<int>();

		public VertexHelper() { }

		public int currentVertCount => vertices.Count;

		public void Clear()
		{
			vertices.Clear();
			indices.Clear();
		}

		public void Dispose() => Clear();

		public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = vertices[i];
		public void SetUIVertex(UIVertex vertex, int i) => vertices[i] = vertex;

		public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector3 normal, Vector4 tangent)
		{
			vertices.Add(new UIVertex { position = position, color = color, uv0 = uv0, uv1 = uv1, normal = normal, tangent = tangent });
		}

		public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
			=> AddVert(position, color, uv0, Vector4.zero, UIVertex.simpleVert.normal, UIVertex.simpleVert.tangent);

		public void AddVert(UIVertex v) => vertices.Add(v);

		public void AddTriangle(int idx0, int idx1, int idx2)
		{
			indices.Add(idx0);
			indices.Add(idx1);
			indices.Add(idx2);
		}

		/// <summary> One vertex per triangle corner. </summary>
		public void GetUIVertexStream(List<UIVertex> stream)
		{
			stream.Clear();
			foreach (int index in indices)
				stream.Add(vertices[index]);
		}
	}

	public interface IMeshModifier
	{
		void ModifyMesh(VertexHelper verts);
	}

	[ExecuteAlways]
	public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
	{
		private Graphic graphicValue;

		protected Graphic graphic
		{
			get
			{
				if (graphicValue == null)
					graphicValue = GetComponent<Graphic>();
				return graphicValue;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (graphic != null)
				graphic.SetVerticesDirty();
		}

		protected override void OnDisable()
		{
			if (graphic != null)
				graphic.SetVerticesDirty();
			base.OnDisable();
		}

		public abstract void ModifyMesh(VertexHelper vh);
	}

	/// <summary> Finds the Graphics of its Canvas under a screen point: raycastTarget on, drawn, inside the rect, and not
	/// filtered out by a Mask or CanvasGroup (blocksRaycasts) above them; front-most first. </summary>
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : BaseRaycaster
	{
		[SerializeField] private bool m_IgnoreReversedGraphics = true;

		private Canvas canvasValue;
		private Canvas canvas => canvasValue != null ? canvasValue : (canvasValue = GetComponent<Canvas>());

		public override Camera eventCamera => canvas == null ? null : canvas.Get_EventCamera();
		public override int sortOrderPriority => canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? (canvas.overrideSorting ? canvas.sortingOrder : canvas.rootCanvas.sortingOrder) : base.sortOrderPriority;

		/// <summary> The root canvas's raycaster, so hits of nested canvases compare by draw order with the root's. </summary>
		public override BaseRaycaster rootRaycaster
		{
			get
			{
				GraphicRaycaster root = canvas == null ? null : canvas.rootCanvas.GetComponent<GraphicRaycaster>();
				return root != null ? root : this;
			}
		}
		public override int renderOrderPriority => canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.rootCanvas.renderOrder : base.renderOrderPriority;

		/// <summary>
		/// This stub checks no blockingObjects against 2D or 3D physics hits and does not filter
		/// the pointer by display, unlike Unity's GraphicRaycaster, which drops hits behind such
		/// blockers or on another display.
		/// </summary>
		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			Canvas owner = canvas;
			if (owner == null || !owner.isActiveAndEnabled)
				return;
			if (owner.isRootCanvas)
				owner.Do_FitToScreen();
			Camera camera = eventCamera;
			Vector2 screenPoint = eventData.position;
			Graphic[] graphics = owner.GetComponentsInChildren<Graphic>();
			Graphic[] drawOrder = owner.rootCanvas.GetComponentsInChildren<Graphic>();
			List<(Graphic graphic, int depth)> hits = new List<(Graphic, int)>();
			for (int i = 0; i < graphics.Length; i++)
			{
				Graphic graphic = graphics[i];
				if (!graphic.raycastTarget || !graphic.isActiveAndEnabled || graphic.canvasRenderer.cull)
					continue;
				Canvas nearest = graphic.canvas;
				if (nearest == null || !nearest.isActiveAndEnabled)
					continue;
				// a nested canvas with its own raycaster answers for its graphics
				if (nearest != owner && nearest.GetComponent<GraphicRaycaster>() is GraphicRaycaster nestedRaycaster && nestedRaycaster.isActiveAndEnabled)
					continue;
				if (!RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, screenPoint, camera))
					continue;
				if (camera != null && camera.WorldToScreenPoint(graphic.rectTransform.position).z > camera.farClipPlane)
					continue;
				if (!graphic.Raycast(screenPoint, camera))
					continue;
				// Here depth is the graphic's index in hierarchy order under the root canvas, so a
				// child or later sibling sorts in front, whereas Unity uses the CanvasRenderer's
				// absolute draw depth.
				hits.Add((graphic, Array.IndexOf(drawOrder, graphic)));
			}
			hits.Sort((a, b) => b.depth.CompareTo(a.depth));

			foreach ((Graphic graphic, int depth) in hits)
			{
				Transform t = graphic.transform;
				if (m_IgnoreReversedGraphics)
				{
					Vector3 forward = camera == null ? Vector3.forward : camera.transform.rotation * Vector3.forward;
					if (Vector3.Dot(forward, t.rotation * Vector3.forward) <= 0f)
						continue;
				}
				float distance = 0f;
				Vector3 worldPosition;
				if (camera == null || owner.renderMode == RenderMode.ScreenSpaceOverlay)
					RectTransformUtility.ScreenPointToWorldPointInRectangle(graphic.rectTransform, screenPoint, null, out worldPosition);
				else
				{
					RectTransformUtility.ScreenPointToWorldPointInRectangle(graphic.rectTransform, screenPoint, camera, out worldPosition);
					distance = Vector3.Distance(camera.transform.position, worldPosition);
				}
				Canvas sorting = graphic.canvas;
				resultAppendList.Add(new RaycastResult
				{
					gameObject = graphic.gameObject,
					module = this,
					distance = distance,
					screenPosition = screenPoint,
					index = resultAppendList.Count,
					depth = depth,
					sortingLayer = sorting.sortingLayerID,
					sortingOrder = sorting.sortingOrder,
					worldPosition = worldPosition,
					worldNormal = -(t.rotation * Vector3.forward)
				});
			}
		}
	}
}
