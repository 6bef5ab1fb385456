// Stand-in for Unity's uGUI ScrollRect: the content moves inside the viewport by drag, scroll wheel and inertia on the
// game clock; normalized positions are read from and written to the content's position; onValueChanged reports moves.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[SelectionBase]
	[DisallowMultipleComponent]
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
	{
		public enum MovementType
		{
			Unrestricted,
			Elastic,
			Clamped
		}

		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] private RectTransform m_Content;
		[SerializeField] private bool m_Horizontal = true;
		[SerializeField] private bool m_Vertical = true;
		[SerializeField] private MovementType m_MovementType = MovementType.Elastic;
		[SerializeField] private float m_Elasticity = 0.1f;
		[SerializeField] private bool m_Inertia = true;
		[SerializeField] private float m_DecelerationRate = 0.135f;
		[SerializeField] private float m_ScrollSensitivity = 1f;
		[SerializeField] private RectTransform m_Viewport;
		[SerializeField] private Scrollbar m_HorizontalScrollbar;
		[SerializeField] private Scrollbar m_VerticalScrollbar;
		[SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		[NonSerialized] private Vector2 pointerStartLocalCursor = Vector2.zero;
		[NonSerialized] private Vector2 contentStartPosition = Vector2.zero;
		[NonSerialized] private Vector2 velocityValue;
		[NonSerialized] private bool dragging;
		[NonSerialized] private Vector2 prevPosition = Vector2.zero;

		public RectTransform content { get => m_Content; set => m_Content = value; }
		public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
		public bool vertical { get => m_Vertical; set => m_Vertical = value; }
		public bool inertia { get => m_Inertia; set => m_Inertia = value; }
		public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
		public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

		protected RectTransform viewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

		public Vector2 normalizedPosition
		{
			get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
			set
			{
				SetNormalizedPosition(value.x, 0);
				SetNormalizedPosition(value.y, 1);
			}
		}

		public float horizontalNormalizedPosition { get => get_NormalizedPosition(0); set => SetNormalizedPosition(value, 0); }
		public float verticalNormalizedPosition { get => get_NormalizedPosition(1); set => SetNormalizedPosition(value, 1); }

		/// <summary> The view's rect and the content's rect, both in the view's local space (content at least as big as the view). </summary>
		private void get_Bounds(out Bounds viewBounds, out Bounds contentBounds)
		{
			Rect view = viewRect.rect;
			viewBounds = new Bounds(view.center, view.size);
			if (m_Content == null)
			{
				contentBounds = new Bounds();
				return;
			}
			Vector3[] corners = new Vector3[4];
			m_Content.GetWorldCorners(corners);
			Vector3 first = viewRect.InverseTransformPoint(corners[0]);
			contentBounds = new Bounds(first, Vector3.zero);
			for (int i = 1; i < 4; i++)
				contentBounds.Encapsulate(viewRect.InverseTransformPoint(corners[i]));
			Vector3 size = contentBounds.size;
			Vector3 center = contentBounds.center;
			Vector2 pivot = m_Content.pivot;
			Vector3 excess = viewBounds.size - size;
			if (excess.x > 0f)
			{
				center.x -= excess.x * (pivot.x - 0.5f);
				size.x = viewBounds.size.x;
			}
			if (excess.y > 0f)
			{
				center.y -= excess.y * (pivot.y - 0.5f);
				size.y = viewBounds.size.y;
			}
			contentBounds.size = size;
			contentBounds.center = center;
		}

		private float get_NormalizedPosition(int axis)
		{
			get_Bounds(out Bounds viewBounds, out Bounds contentBounds);
			if (contentBounds.size[axis] <= viewBounds.size[axis] || Mathf.Approximately(contentBounds.size[axis], viewBounds.size[axis]))
				return viewBounds.min[axis] > contentBounds.min[axis] ? 1f : 0f;
			return (viewBounds.min[axis] - contentBounds.min[axis]) / (contentBounds.size[axis] - viewBounds.size[axis]);
		}

		protected virtual void SetNormalizedPosition(float value, int axis)
		{
			if (m_Content == null)
				return;
			get_Bounds(out Bounds viewBounds, out Bounds contentBounds);
			float hiddenLength = contentBounds.size[axis] - viewBounds.size[axis];
			float contentBoundsMinPosition = viewBounds.min[axis] - value * hiddenLength;
			float offset = contentBoundsMinPosition - contentBounds.min[axis];
			if (Mathf.Abs(offset) <= 0.01f)
				return;
			Vector2 delta = Vector2.zero;
			delta[axis] = offset;
			move_Content(delta);
			velocityValue[axis] = 0f;
		}

		/// <summary> Moves the content by a delta given in the view's local space. </summary>
		private void move_Content(Vector2 delta)
		{
			Vector3 worldFrom = viewRect.TransformPoint(Vector3.zero);
			Vector3 worldTo = viewRect.TransformPoint(new Vector3(delta.x, delta.y, 0f));
			Transform parent = m_Content.parent;
			Vector3 localDelta = parent != null ? parent.InverseTransformPoint(worldTo) - parent.InverseTransformPoint(worldFrom) : worldTo - worldFrom;
			m_Content.anchoredPosition += new Vector2(localDelta.x, localDelta.y);
			// In this stub the scrollbars only receive their value here: their size is never set
			// and no listener is added to them, so dragging a linked Scrollbar does not move the
			// content. Unity's ScrollRect sizes its scrollbars to the visible fraction of the
			// content and scrolls when they change.
			update_Scrollbars();
			notify_Changed();
		}

		private void notify_Changed()
		{
			Vector2 position = normalizedPosition;
			if (position == prevPosition)
				return;
			prevPosition = position;
			m_OnValueChanged.Invoke(position);
		}

		private void update_Scrollbars()
		{
			if (m_HorizontalScrollbar != null)
				m_HorizontalScrollbar.SetValueWithoutNotify(horizontalNormalizedPosition);
			if (m_VerticalScrollbar != null)
				m_VerticalScrollbar.SetValueWithoutNotify(verticalNormalizedPosition);
		}

		/// <summary> How far the content is outside the view (what must move back for a clamped or elastic scroll). </summary>
		private Vector2 calculate_Offset(Vector2 delta)
		{
			Vector2 offset = Vector2.zero;
			if (m_MovementType == MovementType.Unrestricted || m_Content == null)
				return offset;
			get_Bounds(out Bounds viewBounds, out Bounds contentBounds);
			Vector2 min = contentBounds.min, max = contentBounds.max;
			if (m_Horizontal)
			{
				min.x += delta.x;
				max.x += delta.x;
				if (min.x > viewBounds.min.x) offset.x = viewBounds.min.x - min.x;
				else if (max.x < viewBounds.max.x) offset.x = viewBounds.max.x - max.x;
			}
			if (m_Vertical)
			{
				min.y += delta.y;
				max.y += delta.y;
				if (max.y < viewBounds.max.y) offset.y = viewBounds.max.y - max.y;
				else if (min.y > viewBounds.min.y) offset.y = viewBounds.min.y - min.y;
			}
			return offset;
		}

		private Vector2 restrict_Axes(Vector2 delta)
		{
			if (!m_Horizontal) delta.x = 0f;
			if (!m_Vertical) delta.y = 0f;
			return delta;
		}

		public virtual void OnScroll(PointerEventData data)
		{
			if (!IsActive() || m_Content == null)
				return;
			Vector2 delta = data.scrollDelta;
			delta.y *= -1f;
			if (m_Vertical && !m_Horizontal)
			{
				if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
					delta.y = delta.x;
				delta.x = 0f;
			}
			if (m_Horizontal && !m_Vertical)
			{
				if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x))
					delta.x = delta.y;
				delta.y = 0f;
			}
			delta = restrict_Axes(delta * m_ScrollSensitivity);
			if (m_MovementType == MovementType.Clamped)
				delta += calculate_Offset(delta);
			move_Content(delta);
		}

		public virtual void OnInitializePotentialDrag(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
				velocityValue = Vector2.zero;
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null)
				return;
			pointerStartLocalCursor = Vector2.zero;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out pointerStartLocalCursor);
			contentStartPosition = m_Content.anchoredPosition;
			dragging = true;
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null)
				return;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out Vector2 localCursor))
				return;
			// An elastic drag here moves the content one to one past the edges, while Unity's
			// ScrollRect damps the overshoot with a rubber-band curve scaled by the view size.
			Vector2 pointerDelta = restrict_Axes(localCursor - pointerStartLocalCursor);
			Vector2 target = contentStartPosition + pointerDelta;
			Vector2 current = m_Content.anchoredPosition;
			Vector2 step = target - current;
			if (m_MovementType == MovementType.Clamped)
				step += calculate_Offset(step);
			if (step.sqrMagnitude > 0f)
			{
				// Velocity is sampled only when a drag event arrives. If the pointer rests and is
				// then released, the last nonzero velocity still flings the content. Unity's
				// ScrollRect resamples the velocity every frame in LateUpdate while dragging, so a
				// resting pointer lets it decay toward zero.
				if (Time.unscaledDeltaTime > 0f)
					velocityValue = Vector2.Lerp(velocityValue, step / Time.unscaledDeltaTime, Time.unscaledDeltaTime * 10f);
				m_Content.anchoredPosition = current + step;
				update_Scrollbars();
				notify_Changed();
			}
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
				dragging = false;
		}

		/// <summary> Inertia and the pull back into bounds while not dragged. </summary>
		protected virtual void LateUpdate()
		{
			if (m_Content == null || dragging)
				return;
			float deltaTime = Time.unscaledDeltaTime;
			Vector2 offset = calculate_Offset(Vector2.zero);
			Vector2 move = Vector2.zero;
			for (int axis = 0; axis < 2; axis++)
			{
				if (m_MovementType == MovementType.Elastic && offset[axis] != 0f)
				{
					float speed = velocityValue[axis];
					// The pull back moves a share of deltaTime / elasticity of the remaining
					// offset each frame and halves the velocity. For example, elasticity 0.1 and a
					// 0.02 s frame move 20% of the offset. Unity's ScrollRect uses
					// Mathf.SmoothDamp with the elasticity as the smooth time instead.
					float smooth = m_Elasticity <= 0f ? 1f : Mathf.Clamp01(deltaTime / m_Elasticity);
					move[axis] = offset[axis] * smooth;
					velocityValue[axis] = speed * 0.5f;
				}
				else if (m_Inertia)
				{
					velocityValue[axis] *= Mathf.Pow(m_DecelerationRate, deltaTime);
					if (Mathf.Abs(velocityValue[axis]) < 1f)
						velocityValue[axis] = 0f;
					move[axis] = velocityValue[axis] * deltaTime;
				}
				else
					velocityValue[axis] = 0f;
			}
			move = restrict_Axes(move);
			if (m_MovementType == MovementType.Clamped)
				move += calculate_Offset(move);
			if (move.sqrMagnitude > 0f)
			{
				m_Content.anchoredPosition += move;
				update_Scrollbars();
			}
			notify_Changed();
		}
	}
}
