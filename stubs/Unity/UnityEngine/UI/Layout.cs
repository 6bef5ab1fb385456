// Stand-in for Unity's uGUI auto layout: layout groups (horizontal, vertical, grid), ContentSizeFitter,
// AspectRatioFitter and LayoutRebuilder. A rebuild places children simply: preferred sizes add up along the axis with
// padding and spacing, childAlignment places what is left over, force-expand shares it out; nothing is cached.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public interface ILayoutElement
	{
		void CalculateLayoutInputHorizontal();
		void CalculateLayoutInputVertical();
		float minWidth { get; }
		float preferredWidth { get; }
		float flexibleWidth { get; }
		float minHeight { get; }
		float preferredHeight { get; }
		float flexibleHeight { get; }
		int layoutPriority { get; }
	}

	public interface ILayoutController
	{
		void SetLayoutHorizontal();
		void SetLayoutVertical();
	}

	public interface ILayoutGroup : ILayoutController { }
	public interface ILayoutSelfController : ILayoutController { }

	public interface ILayoutIgnorer
	{
		bool ignoreLayout { get; }
	}

	public static class LayoutUtility
	{
		public static float GetMinSize(RectTransform rect, int axis) => axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect);
		public static float GetPreferredSize(RectTransform rect, int axis) => axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);
		public static float GetFlexibleSize(RectTransform rect, int axis) => axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect);

		public static float GetMinWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.minWidth, 0f);
		public static float GetMinHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.minHeight, 0f);
		public static float GetPreferredWidth(RectTransform rect) => Mathf.Max(GetLayoutProperty(rect, e => e.minWidth, 0f), GetLayoutProperty(rect, e => e.preferredWidth, 0f));
		public static float GetPreferredHeight(RectTransform rect) => Mathf.Max(GetLayoutProperty(rect, e => e.minHeight, 0f), GetLayoutProperty(rect, e => e.preferredHeight, 0f));
		public static float GetFlexibleWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleWidth, 0f);
		public static float GetFlexibleHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleHeight, 0f);

		/// <summary> The value of the highest-priority enabled layout element that sets it (negative means "not set"); the largest on a tie. </summary>
		public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
		{
			if (rect == null)
				return 0f;
			float value = defaultValue;
			int priority = int.MinValue;
			foreach (ILayoutElement element in rect.GetComponents<ILayoutElement>())
			{
				if (element is Behaviour behaviour && !behaviour.isActiveAndEnabled)
					continue;
				float v = property(element);
				if (v < 0f)
					continue;
				if (element.layoutPriority > priority)
				{
					priority = element.layoutPriority;
					value = v;
				}
				else if (element.layoutPriority == priority && v > value)
					value = v;
			}
			return value;
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
	{
		[SerializeField] protected RectOffset m_Padding = new RectOffset();
		[SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

		public RectOffset padding { get => m_Padding; set { m_Padding = value; SetDirty(); } }
		public TextAnchor childAlignment { get => m_ChildAlignment; set { m_ChildAlignment = value; SetDirty(); } }

		protected RectTransform rectTransform => transform as RectTransform;

		/// <summary> Active children that take part in the layout. </summary>
		protected List<RectTransform> rectChildren
		{
			get
			{
				List<RectTransform> list = new List<RectTransform>();
				foreach (Transform child in transform)
				{
					if (!(child is RectTransform rect) || !child.gameObject.activeInHierarchy)
						continue;
					bool ignored = false;
					foreach (ILayoutIgnorer ignorer in child.GetComponents<ILayoutIgnorer>())
						if (ignorer.ignoreLayout && (!(ignorer is Behaviour b) || b.isActiveAndEnabled))
							ignored = true;
					if (!ignored)
						list.Add(rect);
				}
				return list;
			}
		}

		public virtual void CalculateLayoutInputHorizontal() { }
		public abstract void CalculateLayoutInputVertical();
		public abstract void SetLayoutHorizontal();
		public abstract void SetLayoutVertical();

		public virtual float minWidth => get_TotalMin(0);
		public virtual float preferredWidth => get_TotalPreferred(0);
		public virtual float flexibleWidth => get_TotalFlexible(0);
		public virtual float minHeight => get_TotalMin(1);
		public virtual float preferredHeight => get_TotalPreferred(1);
		public virtual float flexibleHeight => get_TotalFlexible(1);
		public virtual int layoutPriority => 0;

		protected abstract float get_TotalMin(int axis);
		protected abstract float get_TotalPreferred(int axis);
		protected virtual float get_TotalFlexible(int axis) => 0f;

		protected float GetAlignmentOnAxis(int axis) => axis == 0 ? ((int)childAlignment % 3) * 0.5f : ((int)childAlignment / 3) * 0.5f;

		protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
		{
			float requiredSpace = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
			float availableSpace = rectTransform.rect.size[axis];
			float surplusSpace = availableSpace - requiredSpace;
			return (axis == 0 ? padding.left : padding.top) + surplusSpace * GetAlignmentOnAxis(axis);
		}

		/// <summary>
		/// Unity's layout groups pass the child's scale factor and position by size × pivot ×
		/// scale. Here scale plays no part in placement, so a scaled child sits as if its scale
		/// were 1, though get_Scale still changes the totals and the step to the next child.
		/// </summary>
		protected void SetChildAlongAxis(RectTransform rect, int axis, float pos)
		{
			if (rect == null)
				return;
			rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, rect.rect.size[axis]);
		}

		protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
		{
			if (rect == null)
				return;
			rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, size);
		}

		protected void SetDirty()
		{
			if (IsActive())
				LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
		}

		/// <summary>
		/// Unity's LayoutGroup also marks the layout for rebuild in OnDisable and when animation
		/// properties change. This stub has no OnDisable.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();
			SetDirty();
		}

		protected override void OnRectTransformDimensionsChange()
		{
			base.OnRectTransformDimensionsChange();
			SetDirty();
		}

		protected virtual void OnTransformChildrenChanged() => SetDirty();

		private int? laidOutChildren;

		/// <summary> Children added, removed, shown or hidden since the last frame mark the layout dirty (Unity hears of these through
		/// its transform and activation messages). </summary>
		protected virtual void LateUpdate()
		{
			HashCode signature = new HashCode();
			foreach (Transform child in transform)
			{
				signature.Add(System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(child));
				signature.Add(child.gameObject.activeSelf);
			}
			int children = signature.ToHashCode();
			if (children == laidOutChildren)
				return;
			laidOutChildren = children;
			SetDirty();
		}
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		/// <summary>
		/// Unlike Unity, the child control, force-expand, scale and reverse settings have no public
		/// properties here, so only their serialized values set them.
		/// </summary>
		[SerializeField] protected float m_Spacing;
		[SerializeField] protected bool m_ChildForceExpandWidth = true;
		[SerializeField] protected bool m_ChildForceExpandHeight = true;
		[SerializeField] protected bool m_ChildControlWidth = true;
		[SerializeField] protected bool m_ChildControlHeight = true;
		[SerializeField] protected bool m_ChildScaleWidth;
		[SerializeField] protected bool m_ChildScaleHeight;
		[SerializeField] protected bool m_ReverseArrangement;

		public float spacing { get => m_Spacing; set { m_Spacing = value; SetDirty(); } }

		protected abstract bool isVertical { get; }

		public override void CalculateLayoutInputVertical() { }
		public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, isVertical);
		public override void SetLayoutVertical() => SetChildrenAlongAxis(1, isVertical);

		private void get_ChildSizes(RectTransform child, int axis, bool controlSize, bool childForceExpand, out float min, out float preferred, out float flexible)
		{
			if (!controlSize)
			{
				min = child.sizeDelta[axis];
				preferred = min;
				flexible = 0f;
			}
			else
			{
				min = LayoutUtility.GetMinSize(child, axis);
				preferred = LayoutUtility.GetPreferredSize(child, axis);
				flexible = LayoutUtility.GetFlexibleSize(child, axis);
			}
			if (childForceExpand)
				flexible = Mathf.Max(flexible, 1f);
		}

		private float get_Scale(RectTransform child, int axis) => (axis == 0 ? m_ChildScaleWidth : m_ChildScaleHeight) ? child.localScale[axis] : 1f;

		private void get_Totals(int axis, bool vertical, out float totalMin, out float totalPreferred, out float totalFlexible)
		{
			float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
			bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
			bool childForceExpand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
			totalMin = combinedPadding;
			totalPreferred = combinedPadding;
			totalFlexible = 0f;
			bool alongOtherAxis = vertical ^ (axis == 1);
			List<RectTransform> children = rectChildren;
			for (int i = 0; i < children.Count; i++)
			{
				get_ChildSizes(children[i], axis, controlSize, childForceExpand, out float min, out float preferred, out float flexible);
				float scale = get_Scale(children[i], axis);
				if (alongOtherAxis)
				{
					totalMin = Mathf.Max(min * scale + combinedPadding, totalMin);
					totalPreferred = Mathf.Max(preferred * scale + combinedPadding, totalPreferred);
					totalFlexible = Mathf.Max(flexible, totalFlexible);
				}
				else
				{
					totalMin += min * scale + spacing;
					totalPreferred += preferred * scale + spacing;
					totalFlexible += flexible;
				}
			}
			if (!alongOtherAxis && children.Count > 0)
			{
				totalMin -= spacing;
				totalPreferred -= spacing;
			}
			totalPreferred = Mathf.Max(totalMin, totalPreferred);
		}

		protected override float get_TotalMin(int axis) { get_Totals(axis, isVertical, out float min, out _, out _); return min; }
		protected override float get_TotalPreferred(int axis) { get_Totals(axis, isVertical, out _, out float preferred, out _); return preferred; }
		protected override float get_TotalFlexible(int axis) { get_Totals(axis, isVertical, out _, out _, out float flexible); return flexible; }

		protected void SetChildrenAlongAxis(int axis, bool vertical)
		{
			float size = rectTransform.rect.size[axis];
			bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
			bool childForceExpand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
			float alignmentOnAxis = GetAlignmentOnAxis(axis);
			bool alongOtherAxis = vertical ^ (axis == 1);
			List<RectTransform> children = rectChildren;
			if (m_ReverseArrangement)
				children.Reverse();

			if (alongOtherAxis)
			{
				float innerSize = size - (axis == 0 ? padding.horizontal : padding.vertical);
				foreach (RectTransform child in children)
				{
					get_ChildSizes(child, axis, controlSize, childForceExpand, out float min, out float preferred, out float flexible);
					float scale = get_Scale(child, axis);
					float requiredSpace = Mathf.Clamp(innerSize, min, flexible > 0f ? size : preferred);
					float startOffset = GetStartOffset(axis, requiredSpace * scale);
					if (controlSize)
						SetChildAlongAxis(child, axis, startOffset, requiredSpace);
					else
						SetChildAlongAxis(child, axis, startOffset + (requiredSpace - child.sizeDelta[axis]) * alignmentOnAxis);
				}
				return;
			}

			get_Totals(axis, vertical, out float totalMin, out float totalPreferred, out float totalFlexible);
			float pos = axis == 0 ? padding.left : padding.top;
			float itemFlexibleMultiplier = 0f;
			float surplusSpace = size - totalPreferred;
			if (surplusSpace > 0f)
			{
				if (totalFlexible == 0f)
					pos = GetStartOffset(axis, totalPreferred - (axis == 0 ? padding.horizontal : padding.vertical));
				else
					itemFlexibleMultiplier = surplusSpace / totalFlexible;
			}
			float minMaxLerp = totalMin == totalPreferred ? 1f : Mathf.Clamp01((size - totalMin) / (totalPreferred - totalMin));
			foreach (RectTransform child in children)
			{
				get_ChildSizes(child, axis, controlSize, childForceExpand, out float min, out float preferred, out float flexible);
				float scale = get_Scale(child, axis);
				float childSize = Mathf.Lerp(min, preferred, minMaxLerp) + flexible * itemFlexibleMultiplier;
				if (controlSize)
					SetChildAlongAxis(child, axis, pos, childSize);
				else
					SetChildAlongAxis(child, axis, pos + (childSize - child.sizeDelta[axis]) * alignmentOnAxis);
				pos += childSize * scale + spacing;
			}
		}
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		protected override bool isVertical => false;
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		protected override bool isVertical => true;
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
		public enum Axis { Horizontal = 0, Vertical = 1 }
		public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

		[SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;
		[SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
		[SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
		[SerializeField] protected Vector2 m_Spacing = Vector2.zero;
		[SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
		[SerializeField] protected int m_ConstraintCount = 2;

		public Corner startCorner { get => m_StartCorner; set { m_StartCorner = value; SetDirty(); } }
		public Axis startAxis { get => m_StartAxis; set { m_StartAxis = value; SetDirty(); } }
		public Vector2 cellSize { get => m_CellSize; set { m_CellSize = value; SetDirty(); } }
		public Vector2 spacing { get => m_Spacing; set { m_Spacing = value; SetDirty(); } }

		public override void CalculateLayoutInputVertical() { }

		private void get_Counts(out int columns, out int rows)
		{
			int count = rectChildren.Count;
			if (m_Constraint == Constraint.FixedColumnCount)
			{
				columns = m_ConstraintCount;
				rows = Mathf.CeilToInt(count / (float)columns - 0.001f);
			}
			else if (m_Constraint == Constraint.FixedRowCount)
			{
				rows = m_ConstraintCount;
				columns = Mathf.CeilToInt(count / (float)rows - 0.001f);
			}
			else
			{
				float width = rectTransform.rect.width;
				columns = Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
				rows = Mathf.CeilToInt(count / (float)columns - 0.001f);
			}
			columns = Mathf.Max(1, columns);
			rows = Mathf.Max(1, rows);
		}

		/// <summary>
		/// Unity's grid gives a Flexible constraint a minimum width of one column and a preferred
		/// width of ceil(√n) columns. Here both come from how many cells fit the current width. For
		/// example, 5 cells of 100 in a 250-wide rect with no padding or spacing give 2 columns and
		/// a width of 200, where Unity gives a minimum of 100 and a preferred width of 300.
		/// </summary>
		protected override float get_TotalMin(int axis) => get_TotalPreferred(axis);

		protected override float get_TotalPreferred(int axis)
		{
			get_Counts(out int columns, out int rows);
			if (axis == 0)
				return padding.horizontal + (cellSize.x + spacing.x) * columns - spacing.x;
			return padding.vertical + (cellSize.y + spacing.y) * rows - spacing.y;
		}

		public override void SetLayoutHorizontal() => set_CellsAlongAxis(0);
		public override void SetLayoutVertical() => set_CellsAlongAxis(1);

		private void set_CellsAlongAxis(int axis)
		{
			List<RectTransform> children = rectChildren;
			if (axis == 0)
			{
				foreach (RectTransform child in children)
				{
					child.anchorMin = Vector2.up;
					child.anchorMax = Vector2.up;
					child.sizeDelta = cellSize;
				}
				return;
			}
			float width = rectTransform.rect.size.x;
			float height = rectTransform.rect.size.y;
			int cellCountX, cellCountY;
			if (m_Constraint == Constraint.FixedColumnCount)
			{
				cellCountX = m_ConstraintCount;
				cellCountY = children.Count > cellCountX ? children.Count / cellCountX + (children.Count % cellCountX > 0 ? 1 : 0) : 1;
			}
			else if (m_Constraint == Constraint.FixedRowCount)
			{
				cellCountY = m_ConstraintCount;
				cellCountX = children.Count > cellCountY ? children.Count / cellCountY + (children.Count % cellCountY > 0 ? 1 : 0) : 1;
			}
			else
			{
				cellCountX = cellSize.x + spacing.x <= 0 ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
				cellCountY = cellSize.y + spacing.y <= 0 ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt((height - padding.vertical + spacing.y + 0.001f) / (cellSize.y + spacing.y)));
			}
			int cornerX = (int)startCorner % 2;
			int cornerY = (int)startCorner / 2;
			int cellsPerMainAxis, actualCellCountX, actualCellCountY;
			if (startAxis == Axis.Horizontal)
			{
				cellsPerMainAxis = cellCountX;
				actualCellCountX = Mathf.Clamp(cellCountX, 1, Mathf.Max(1, children.Count));
				actualCellCountY = Mathf.Clamp(cellCountY, 1, Mathf.CeilToInt(children.Count / (float)cellsPerMainAxis));
			}
			else
			{
				cellsPerMainAxis = cellCountY;
				actualCellCountY = Mathf.Clamp(cellCountY, 1, Mathf.Max(1, children.Count));
				actualCellCountX = Mathf.Clamp(cellCountX, 1, Mathf.CeilToInt(children.Count / (float)cellsPerMainAxis));
			}
			Vector2 requiredSpace = new Vector2(actualCellCountX * cellSize.x + (actualCellCountX - 1) * spacing.x, actualCellCountY * cellSize.y + (actualCellCountY - 1) * spacing.y);
			Vector2 startOffset = new Vector2(GetStartOffset(0, requiredSpace.x), GetStartOffset(1, requiredSpace.y));
			for (int i = 0; i < children.Count; i++)
			{
				int positionX, positionY;
				if (startAxis == Axis.Horizontal)
				{
					positionX = i % cellsPerMainAxis;
					positionY = i / cellsPerMainAxis;
				}
				else
				{
					positionX = i / cellsPerMainAxis;
					positionY = i % cellsPerMainAxis;
				}
				if (cornerX == 1)
					positionX = actualCellCountX - 1 - positionX;
				if (cornerY == 1)
					positionY = actualCellCountY - 1 - positionY;
				SetChildAlongAxis(children[i], 0, startOffset.x + (cellSize.x + spacing.x) * positionX, cellSize.x);
				SetChildAlongAxis(children[i], 1, startOffset.y + (cellSize.y + spacing.y) * positionY, cellSize.y);
			}
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
	{
		public enum FitMode
		{
			Unconstrained = 0,
			MinSize = 1,
			PreferredSize = 2
		}

		/// <summary>
		/// Unity exposes horizontalFit and verticalFit as properties that mark the layout dirty,
		/// and also marks it in OnDisable and on size changes. Here the modes are only serialized,
		/// and only OnEnable marks the layout.
		/// </summary>
		[SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
		[SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

		public virtual void SetLayoutHorizontal() => handle_SelfFittingAlongAxis(0);
		public virtual void SetLayoutVertical() => handle_SelfFittingAlongAxis(1);

		private void handle_SelfFittingAlongAxis(int axis)
		{
			FitMode fitting = axis == 0 ? m_HorizontalFit : m_VerticalFit;
			if (fitting == FitMode.Unconstrained)
				return;
			RectTransform rect = transform as RectTransform;
			float size = fitting == FitMode.MinSize ? LayoutUtility.GetMinSize(rect, axis) : LayoutUtility.GetPreferredSize(rect, axis);
			rect.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
		}

		protected void SetDirty()
		{
			if (IsActive())
				LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetDirty();
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class AspectRatioFitter : UIBehaviour, ILayoutSelfController
	{
		public enum AspectMode
		{
			None,
			WidthControlsHeight,
			HeightControlsWidth,
			FitInParent,
			EnvelopeParent
		}

		[SerializeField] private AspectMode m_AspectMode = AspectMode.None;
		/// <summary>
		/// Unlike Unity, there is no public aspectMode property, so only the serialized value
		/// chooses the mode.
		/// </summary>
		[SerializeField] private float m_AspectRatio = 1f;

		public float aspectRatio { get => m_AspectRatio; set { m_AspectRatio = Mathf.Clamp(value, 0.001f, 1000f); Do_UpdateRect(); } }

		public virtual void SetLayoutHorizontal() { }
		/// <summary>
		/// Unity's AspectRatioFitter leaves both SetLayout methods empty and updates from OnEnable,
		/// from size and parent changes and from its setters. This stub resizes the rect on every
		/// vertical layout pass instead.
		/// </summary>
		public virtual void SetLayoutVertical() => Do_UpdateRect();

		protected override void OnEnable()
		{
			base.OnEnable();
			Do_UpdateRect();
		}

		/// <summary> Sizes the rect to the aspect ratio as the mode says. </summary>
		public void Do_UpdateRect()
		{
			if (!(transform is RectTransform rect))
				return;
			switch (m_AspectMode)
			{
				case AspectMode.HeightControlsWidth:
					rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rect.rect.height * m_AspectRatio);
					break;
				case AspectMode.WidthControlsHeight:
					rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rect.rect.width / m_AspectRatio);
					break;
				case AspectMode.FitInParent:
				case AspectMode.EnvelopeParent:
					RectTransform parent = rect.parent as RectTransform;
					if (parent == null)
						break;
					Vector2 parentSize = parent.rect.size;
					Vector2 size = Vector2.zero;
					if ((parentSize.y * m_AspectRatio < parentSize.x) ^ (m_AspectMode == AspectMode.FitInParent))
						size.y = parentSize.x / m_AspectRatio;
					else
						size.x = parentSize.y * m_AspectRatio;
					size.y = size.y == 0f ? parentSize.y : size.y;
					size.x = size.x == 0f ? parentSize.x : size.x;
					rect.anchorMin = Vector2.zero;
					rect.anchorMax = Vector2.one;
					rect.anchoredPosition = Vector2.zero;
					rect.sizeDelta = size - parentSize;
					break;
			}
		}
	}

	public static class LayoutRebuilder
	{
		/// <summary> Rebuilds the layout of rect and everything under it now: horizontal pass, then vertical pass, parents before children. </summary>
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
			if (layoutRoot == null)
				return;
			// Unity runs CalculateLayoutInputHorizontal, and later Vertical, on every enabled
			// layout element, children before parents, ahead of each pass. The Calculate methods
			// are never called here, and groups compute their totals from live getters instead.
			perform_LayoutControl(layoutRoot, c => c.SetLayoutHorizontal());
			perform_LayoutControl(layoutRoot, c => c.SetLayoutVertical());
		}

		private static void perform_LayoutControl(RectTransform rect, Action<ILayoutController> action)
		{
			// Unity walks into the children of a rect only when that rect has an enabled layout
			// controller, while this stub recurses through every active child.
			if (rect == null || !rect.gameObject.activeInHierarchy)
				return;
			ILayoutController[] controllers = rect.GetComponents<ILayoutController>();
			foreach (ILayoutController controller in controllers)
				if (controller is ILayoutSelfController && (!(controller is Behaviour b) || b.isActiveAndEnabled))
					action(controller);
			foreach (ILayoutController controller in controllers)
				if (!(controller is ILayoutSelfController) && (!(controller is Behaviour b) || b.isActiveAndEnabled))
					action(controller);
			foreach (Transform child in rect)
				perform_LayoutControl(child as RectTransform, action);
		}

		/// <summary> Queues the top-most layout group above rect for a rebuild at the end of the frame. </summary>
		public static void MarkLayoutForRebuild(RectTransform rect)
		{
			if (rect == null)
				return;
			RectTransform layoutRoot = rect;
			for (RectTransform parent = rect.parent as RectTransform; parent != null; parent = parent.parent as RectTransform)
			{
				bool isGroup = false;
				foreach (ILayoutGroup group in parent.GetComponents<ILayoutGroup>())
					if (!(group is Behaviour b) || b.isActiveAndEnabled)
						isGroup = true;
				if (!isGroup)
					break;
				layoutRoot = parent;
			}
			// Unity queues nothing when no layout group was found above and rect itself has no
			// enabled layout controller, but this stub always registers the root.
			CanvasUpdateRegistry.RegisterLayoutRebuild(layoutRoot);
		}
	}
}
