// Stand-in for Unity's uGUI Graphic family: Graphic/MaskableGraphic keep colour, material and raycast settings; a rebuild
// (at the end of a frame in which they were marked dirty, or on Canvas.ForceUpdateCanvases) runs the project's OnPopulateMesh
// and mesh effects and hands the vertices to the CanvasRenderer. CrossFadeColor/Alpha tween the CanvasRenderer on the game clock.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}
}

namespace UnityEngine.UI
{
	public enum CanvasUpdate
	{
		Prelayout = 0,
		Layout = 1,
		PostLayout = 2,
		PreRender = 3,
		LatePreRender = 4,
		MaxUpdateValue = 5
	}

	public interface ICanvasElement
	{
		void Rebuild(CanvasUpdate executing);
		Transform transform { get; }
		void LayoutComplete();
		void GraphicUpdateComplete();
		bool IsDestroyed();
	}

	/// <summary> Dirty layouts and graphics, rebuilt at the end of the frame (Unity does it just before the canvases render). </summary>
	public static class CanvasUpdateRegistry
	{
		private static readonly List<RectTransform> layoutQueue = new List<RectTransform>();
		private static readonly List<ICanvasElement> graphicQueue = new List<ICanvasElement>();
		private static int scheduledFrame = -1;
		private static bool updating;
		private static bool rebuildingLayout;
		private static bool rebuildingGraphics;

		/// <summary> Queues a graphic rebuild (ignored while graphics are being rebuilt, as in Unity). </summary>
		public static void RegisterCanvasElementForGraphicRebuild(ICanvasElement element)
		{
			// Unity also logs an error when a graphic is queued during the graphic rebuild, while
			// this stub drops it without a message.
			if (rebuildingGraphics)
				return;
			if (!graphicQueue.Contains(element))
				graphicQueue.Add(element);
			schedule();
		}

		/// <summary> Queues a layout rebuild (ignored while layouts are being rebuilt, as in Unity). </summary>
		internal static void RegisterLayoutRebuild(RectTransform root)
		{
			if (rebuildingLayout)
				return;
			if (!layoutQueue.Contains(root))
				layoutQueue.Add(root);
			schedule();
		}

		internal static void Clear()
		{
			layoutQueue.Clear();
			graphicQueue.Clear();
			scheduledFrame = -1;
			updating = rebuildingLayout = rebuildingGraphics = false;
		}

		private static void schedule()
		{
			if (scheduledFrame == Time.frameCount)
				return;
			scheduledFrame = Time.frameCount;
			Loop.Wait(Loop.Phase.EndOfFrame, null, Do_PerformUpdate);
		}

		/// <summary> Rebuilds the queued layouts (roots first) and then the queued graphics. </summary>
		public static void Do_PerformUpdate()
		{
			if (updating)
				return;
			updating = true;
			try
			{
				rebuildingLayout = true;
				RectTransform[] roots = layoutQueue.ToArray();
				layoutQueue.Clear();
				foreach (RectTransform root in roots)
				{
					if (root == null)
						continue;
					try
					{
						// Unity queues ICanvasElements for layout and calls their Rebuild for
						// Prelayout, Layout and PostLayout, then LayoutComplete. Here each queued
						// root goes straight to ForceRebuildLayoutImmediate, and no element's
						// LayoutComplete is called.
						LayoutRebuilder.ForceRebuildLayoutImmediate(root);
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
				rebuildingLayout = false;

				rebuildingGraphics = true;
				ICanvasElement[] elements = graphicQueue.ToArray();
				graphicQueue.Clear();
				foreach (ICanvasElement element in elements)
				{
					if (element == null || element.IsDestroyed())
						continue;
					try
					{
						// Unity calls Rebuild for both PreRender and LatePreRender, but a graphic
						// here only ever sees PreRender.
						element.Rebuild(CanvasUpdate.PreRender);
						element.GraphicUpdateComplete();
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
			finally
			{
				updating = rebuildingLayout = rebuildingGraphics = false;
			}
		}
	}

	[DisallowMultipleComponent]
	[RequireComponent(typeof(RectTransform))]
	[RequireComponent(typeof(CanvasRenderer))]
	public abstract class Graphic : UIBehaviour, ICanvasElement
	{
		private static Material defaultGraphicMaterial;

		[SerializeField] protected Material m_Material;
		[SerializeField] private Color m_Color = Color.white;
		[SerializeField] private bool m_RaycastTarget = true;

		private CanvasRenderer canvasRendererValue;
		private bool verticesDirty = true;
		private bool materialDirty = true;
		[NonSerialized] private Coroutine fadeRoutine;
		private static readonly VertexHelper sharedHelper = new VertexHelper();

		public virtual Material defaultMaterial
		{
			get
			{
				if (defaultGraphicMaterial == null)
					defaultGraphicMaterial = new Material(Shader.Find("UI/Default"));
				return defaultGraphicMaterial;
			}
		}

		public virtual Color color
		{
			get => m_Color;
			set
			{
				if (m_Color == value)
					return;
				m_Color = value;
				SetVerticesDirty();
			}
		}

		public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }

		public virtual Material material
		{
			get => m_Material != null ? m_Material : defaultMaterial;
			set
			{
				if (m_Material == value)
					return;
				m_Material = value;
				SetMaterialDirty();
			}
		}

		public virtual Material materialForRendering => material;
		public virtual Texture mainTexture => null;

		public RectTransform rectTransform => transform as RectTransform;
		public Canvas canvas => GetComponentInParent<Canvas>();

		public CanvasRenderer canvasRenderer
		{
			get
			{
				if (canvasRendererValue == null)
				{
					canvasRendererValue = GetComponent<CanvasRenderer>();
					if (canvasRendererValue == null)
						canvasRendererValue = gameObject.AddComponent<CanvasRenderer>();
				}
				return canvasRendererValue;
			}
		}

		/// <summary> Draw order within its canvas (later is on top); -1 when not drawn. </summary>
		public int depth
		{
			// Unity reads this from the CanvasRenderer's absolute depth, while this stub uses the
			// graphic's index among all Graphics under the root canvas, in hierarchy order.
			get
			{
				if (!isActiveAndEnabled)
					return -1;
				Canvas owner = canvas;
				if (owner == null || !owner.isActiveAndEnabled)
					return -1;
				Graphic[] graphics = owner.rootCanvas.GetComponentsInChildren<Graphic>();
				return Array.IndexOf(graphics, this);
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetAllDirty();
		}

		protected override void OnDisable()
		{
			// Unity's OnDisable also takes the graphic off the rebuild queue and marks its layout
			// for rebuild. Here only the renderer is cleared, and a rebuild already queued is
			// skipped by the IsActive check in Rebuild.
			if (canvasRendererValue != null)
				canvasRendererValue.Clear();
			base.OnDisable();
		}

		protected override void OnRectTransformDimensionsChange()
		{
			base.OnRectTransformDimensionsChange();
			SetVerticesDirty();
		}

		public virtual void SetAllDirty()
		{
			SetLayoutDirty();
			SetVerticesDirty();
			SetMaterialDirty();
		}

		public virtual void SetLayoutDirty()
		{
			if (rectTransform != null && IsActive())
				LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
		}

		public virtual void SetVerticesDirty()
		{
			verticesDirty = true;
			if (IsActive())
				CanvasUpdateRegistry.RegisterCanvasElementForGraphicRebuild(this);
		}

		public virtual void SetMaterialDirty()
		{
			materialDirty = true;
			if (IsActive())
				CanvasUpdateRegistry.RegisterCanvasElementForGraphicRebuild(this);
		}

		public virtual void Rebuild(CanvasUpdate update)
		{
			if (update != CanvasUpdate.PreRender || !IsActive())
				return;
			if (verticesDirty)
				UpdateGeometry();
			if (materialDirty)
				UpdateMaterial();
		}

		public virtual void LayoutComplete() { }
		public virtual void GraphicUpdateComplete() { }

		protected virtual void UpdateMaterial()
		{
			canvasRenderer.SetMaterial(materialForRendering, mainTexture);
			materialDirty = false;
		}

		/// <summary> Fills the mesh (OnPopulateMesh, then every enabled IMeshModifier on this GameObject) and hands it to the CanvasRenderer. </summary>
		protected virtual void UpdateGeometry()
		{
			VertexHelper vh = sharedHelper;
			vh.Clear();
			if (rectTransform != null && rectTransform.rect.width >= 0f && rectTransform.rect.height >= 0f)
				OnPopulateMesh(vh);
			foreach (IMeshModifier modifier in GetComponents<IMeshModifier>())
			{
				if (modifier is Behaviour behaviour && !behaviour.isActiveAndEnabled)
					continue;
				modifier.ModifyMesh(vh);
			}
			List<UIVertex> stream = new List<UIVertex>();
			vh.GetUIVertexStream(stream);
			canvasRenderer.Set_Vertices(stream);
			verticesDirty = false;
		}

		/// <summary> A quad over the rect in the graphic's colour. </summary>
		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			Rect r = GetPixelAdjustedRect();
			Color32 color32 = color;
			vh.Clear();
			vh.AddVert(new Vector3(r.xMin, r.yMin), color32, new Vector2(0f, 0f));
			vh.AddVert(new Vector3(r.xMin, r.yMax), color32, new Vector2(0f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMax), color32, new Vector2(1f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMin), color32, new Vector2(1f, 0f));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}

		public virtual void SetNativeSize() { }

		public Rect GetPixelAdjustedRect()
		{
			Canvas owner = canvas;
			if (owner == null || owner.renderMode == RenderMode.WorldSpace || !owner.pixelPerfect)
				return rectTransform.rect;
			return RectTransformUtility.PixelAdjustRect(rectTransform, owner);
		}

		public Vector2 PixelAdjustPoint(Vector2 point)
		{
			Canvas owner = canvas;
			if (owner == null || owner.renderMode == RenderMode.WorldSpace || !owner.pixelPerfect)
				return point;
			return RectTransformUtility.PixelAdjustPoint(point, transform, owner);
		}

		/// <summary> Whether a raycast at sp may hit this graphic: every raycast filter (masks, canvas groups) up to the root agrees. </summary>
		public virtual bool Raycast(Vector2 sp, Camera eventCamera)
		{
			if (!isActiveAndEnabled)
				return false;
			bool ignoreParentGroups = false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				foreach (Component component in t.GetComponents<Component>())
				{
					// When Unity meets a Canvas that overrides sorting, it still checks the
					// remaining filters on that same object before it stops climbing. This stub
					// returns true at once.
					if (component is Canvas ownCanvas && ownCanvas.overrideSorting)
						return true;
					if (!(component is ICanvasRaycastFilter filter))
						continue;
					if (component is Behaviour behaviour && !behaviour.isActiveAndEnabled)
						continue;
					if (component is CanvasGroup group)
					{
						if (ignoreParentGroups)
							continue;
						if (group.ignoreParentGroups)
							ignoreParentGroups = true;
					}
					if (!filter.IsRaycastLocationValid(sp, eventCamera))
						return false;
				}
			}
			return true;
		}

		/// <summary> Fades the CanvasRenderer's colour (not the graphic's own colour) over duration seconds of game (or unscaled) time. </summary>
		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);

		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
		{
			if (canvasRenderer == null || (!useRGB && !useAlpha))
				return;
			Color start = canvasRenderer.GetColor();
			if (start.Equals(targetColor))
			{
				stop_Fade();
				return;
			}
			Color Lerp(float t)
			{
				Color c = Color.Lerp(start, targetColor, t);
				if (!useAlpha) c.a = start.a;
				if (!useRGB) { c.r = start.r; c.g = start.g; c.b = start.b; }
				return c;
			}
			start_Fade(duration, ignoreTimeScale, t => canvasRenderer.SetColor(Lerp(t)));
		}

		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			float start = canvasRenderer.GetAlpha();
			start_Fade(duration, ignoreTimeScale, t => canvasRenderer.SetAlpha(Mathf.Lerp(start, alpha, t)));
		}

		private void stop_Fade()
		{
			if (fadeRoutine != null)
				StopCoroutine(fadeRoutine);
			fadeRoutine = null;
		}

		private void start_Fade(float duration, bool ignoreTimeScale, Action<float> apply)
		{
			stop_Fade();
			if (duration <= 0f || !gameObject.activeInHierarchy)
			{
				apply(1f);
				return;
			}
			fadeRoutine = StartCoroutine(fade(duration, ignoreTimeScale, apply));
		}

		private IEnumerator fade(float duration, bool ignoreTimeScale, Action<float> apply)
		{
			float elapsed = 0f;
			while (elapsed < duration)
			{
				elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
				apply(Mathf.Clamp01(elapsed / duration));
				yield return null;
			}
			apply(1f);
			fadeRoutine = null;
		}
	}

	/// <summary>
	/// Unity's MaskableGraphic adds masking, stencil materials and RectMask2D clipping, and none of
	/// these exist in this stub.
	/// </summary>
	public abstract class MaskableGraphic : Graphic
	{
	}
}
