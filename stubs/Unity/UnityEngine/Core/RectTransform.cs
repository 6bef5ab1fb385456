// Stand-in for Unity: RectTransform, its rect computed from the parent's rect, anchors, pivot and offsets.
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public enum Axis { Horizontal = 0, Vertical = 1 }
		public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

		Vector2 anchorMinValue = new Vector2(0.5f, 0.5f), anchorMaxValue = new Vector2(0.5f, 0.5f);
		Vector2 anchoredPos = Vector2.zero, sizeDeltaValue = new Vector2(100f, 100f), pivotValue = new Vector2(0.5f, 0.5f);
		float z;

		Rect parentRect => parentRef is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

		/// <summary>Where the anchors put the pivot in the parent's space.</summary>
		Vector2 anchorReference
		{
			get
			{
				Rect pr = parentRect;
				return new Vector2(pr.x + pr.width * Mathf.LerpUnclamped(anchorMinValue.x, anchorMaxValue.x, pivotValue.x),
					pr.y + pr.height * Mathf.LerpUnclamped(anchorMinValue.y, anchorMaxValue.y, pivotValue.y));
			}
		}

		internal override Vector3 LocalPosition
		{
			get { Vector2 r = anchorReference; return new Vector3(r.x + anchoredPos.x, r.y + anchoredPos.y, z); }
			set { Vector2 r = anchorReference; anchoredPos = new Vector2(value.x - r.x, value.y - r.y); z = value.z; }
		}

		public Vector2 anchoredPosition { get => anchoredPos; set { anchoredPos = value; } }
		public Vector2 sizeDelta { get => sizeDeltaValue; set { if (sizeDeltaValue == value) return; sizeDeltaValue = value; dimensionsChanged(); } }
		public Vector2 anchorMin { get => anchorMinValue; set { if (anchorMinValue == value) return; anchorMinValue = value; dimensionsChanged(); } }
		public Vector2 anchorMax { get => anchorMaxValue; set { if (anchorMaxValue == value) return; anchorMaxValue = value; dimensionsChanged(); } }
		public Vector2 pivot { get => pivotValue; set { pivotValue = value; } }

		public Rect rect
		{
			get
			{
				Rect pr = parentRect;
				float w = pr.width * (anchorMaxValue.x - anchorMinValue.x) + sizeDeltaValue.x;
				float h = pr.height * (anchorMaxValue.y - anchorMinValue.y) + sizeDeltaValue.y;
				return new Rect(-pivotValue.x * w, -pivotValue.y * h, w, h);
			}
		}

		public Vector2 offsetMin
		{
			get => anchoredPos - Vector2.Scale(sizeDeltaValue, pivotValue);
			set
			{
				Vector2 offset = value - offsetMin;
				sizeDeltaValue -= offset;
				anchoredPos += Vector2.Scale(offset, Vector2.one - pivotValue);
				dimensionsChanged();
			}
		}

		public Vector2 offsetMax
		{
			get => anchoredPos + Vector2.Scale(sizeDeltaValue, Vector2.one - pivotValue);
			set
			{
				Vector2 offset = value - offsetMax;
				sizeDeltaValue += offset;
				anchoredPos += Vector2.Scale(offset, pivotValue);
				dimensionsChanged();
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Rect pr = parentRect;
			Vector2 s = sizeDeltaValue;
			if (axis == Axis.Horizontal) s.x = size - pr.width * (anchorMaxValue.x - anchorMinValue.x);
			else s.y = size - pr.height * (anchorMaxValue.y - anchorMinValue.y);
			sizeDelta = s;
		}

		public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
		{
			int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
			bool end = edge == Edge.Top || edge == Edge.Right;
			float anchor = end ? 1f : 0f;
			Vector2 aMin = anchorMinValue, aMax = anchorMaxValue, sd = sizeDeltaValue, ap = anchoredPos;
			aMin[axis] = anchor; aMax[axis] = anchor;
			sd[axis] = size;
			ap[axis] = end ? -inset - size * (1f - pivotValue[axis]) : inset + size * pivotValue[axis];
			anchorMinValue = aMin; anchorMaxValue = aMax; sizeDeltaValue = sd; anchoredPos = ap;
			dimensionsChanged();
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			// A null array or one shorter than four throws here, while Unity logs an error and
			// leaves the array as it is.
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
			fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
			fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
			fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
		}

		/// <summary>Unity's OnRectTransformDimensionsChange for the behaviours of this rect and of the rects below it.</summary>
		void dimensionsChanged() => notifyDimensions(this);

		internal override void onParentChanged() => notifyDimensions(this);

		static void notifyDimensions(Transform t)
		{
			if (t.gameObjectRef is null) return;
			foreach (Component c in t.gameObjectRef.components.ToArray())
				if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed && mb.enabledState) Lifecycle.Call(mb, "OnRectTransformDimensionsChange");
			foreach (Transform child in t.children.ToArray())
				if (child is RectTransform) notifyDimensions(child);
		}

		internal void CopyLayout(RectTransform from)
		{
			anchorMinValue = from.anchorMinValue; anchorMaxValue = from.anchorMaxValue;
			anchoredPos = from.anchoredPos; sizeDeltaValue = from.sizeDeltaValue; pivotValue = from.pivotValue; z = from.z;
		}
	}
}
