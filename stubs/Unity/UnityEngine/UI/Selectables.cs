// Stand-in for Unity's uGUI controls: Selectable (interactable, colour tint on pointer states), Button (onClick on a
// left click when interactable), Toggle and ToggleGroup, Slider (value clamped to min/max, whole numbers, pointer drag)
// and Scrollbar. Canvas groups above a control can make it non-interactable.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock : IEquatable<ColorBlock>
	{
		[SerializeField] private Color m_NormalColor;
		[SerializeField] private Color m_HighlightedColor;
		[SerializeField] private Color m_PressedColor;
		[SerializeField] private Color m_SelectedColor;
		[SerializeField] private Color m_DisabledColor;
		[SerializeField] private float m_ColorMultiplier;
		[SerializeField] private float m_FadeDuration;

		public Color normalColor { get => m_NormalColor; set => m_NormalColor = value; }
		public Color highlightedColor { get => m_HighlightedColor; set => m_HighlightedColor = value; }
		public Color pressedColor { get => m_PressedColor; set => m_PressedColor = value; }
		public Color selectedColor { get => m_SelectedColor; set => m_SelectedColor = value; }
		public Color disabledColor { get => m_DisabledColor; set => m_DisabledColor = value; }
		public float colorMultiplier { get => m_ColorMultiplier; set => m_ColorMultiplier = value; }
		public float fadeDuration { get => m_FadeDuration; set => m_FadeDuration = value; }

		public static ColorBlock defaultColorBlock => new ColorBlock
		{
			m_NormalColor = new Color32(255, 255, 255, 255),
			m_HighlightedColor = new Color32(245, 245, 245, 255),
			m_PressedColor = new Color32(200, 200, 200, 255),
			m_SelectedColor = new Color32(245, 245, 245, 255),
			m_DisabledColor = new Color32(200, 200, 200, 128),
			m_ColorMultiplier = 1f,
			m_FadeDuration = 0.1f
		};

		public bool Equals(ColorBlock other) => normalColor == other.normalColor && highlightedColor == other.highlightedColor && pressedColor == other.pressedColor && selectedColor == other.selectedColor && disabledColor == other.disabledColor && colorMultiplier == other.colorMultiplier && fadeDuration == other.fadeDuration;
		public override bool Equals(object obj) => obj is ColorBlock other && Equals(other);
		public override int GetHashCode() => HashCode.Combine(m_NormalColor, m_PressedColor, m_ColorMultiplier);
	}

	[Serializable]
	public struct Navigation
	{
		[Flags]
		public enum Mode
		{
			None = 0,
			Horizontal = 1,
			Vertical = 2,
			Automatic = 3,
			Explicit = 4
		}

		[SerializeField] private Mode m_Mode;
		public Mode mode { get => m_Mode; set => m_Mode = value; }
		public static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic };
	}

	/// <summary>
	/// This stub's Selectable handles no move events, so arrow keys and a gamepad do not move the
	/// selection between controls, unlike Unity's Selectable, which also implements IMoveHandler.
	/// Here the navigation mode only decides whether a left press selects the object.
	/// </summary>
	[DisallowMultipleComponent]
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		public enum Transition
		{
			None,
			ColorTint,
			SpriteSwap,
			Animation
		}

		protected enum SelectionState
		{
			Normal,
			Highlighted,
			Pressed,
			Selected,
			Disabled
		}

		[SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
		[SerializeField] private Transition m_Transition = Transition.ColorTint;
		[SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
		[SerializeField] private bool m_Interactable = true;
		[SerializeField] private Graphic m_TargetGraphic;

		[NonSerialized] private bool isPointerInside;
		[NonSerialized] private bool isPointerDown;
		[NonSerialized] private bool hasSelection;

		public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
		public ColorBlock colors { get => m_Colors; set { m_Colors = value; on_SetProperty(); } }
		public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }

		/// <summary> Called by the stand-in on a blank placeholder: as the editor's UI menu makes it, with an Image as its target graphic. </summary>
		private void SetUpBlank() { if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>() ?? gameObject.AddComponent<Image>(); }

		public bool interactable
		{
			get => m_Interactable;
			set
			{
				if (m_Interactable == value)
					return;
				m_Interactable = value;
				if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
					EventSystem.current.SetSelectedGameObject(null);
				on_SetProperty();
			}
		}

		/// <summary> Interactable, and no CanvasGroup above it says otherwise. </summary>
		public virtual bool IsInteractable()
		{
			if (!m_Interactable)
				return false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				bool stop = false;
				foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
				{
					if (!group.enabled)
						continue;
					if (!group.interactable)
						return false;
					if (group.ignoreParentGroups)
						stop = true;
				}
				if (stop)
					break;
			}
			return true;
		}

		protected SelectionState currentSelectionState
		{
			get
			{
				if (!IsInteractable())
					return SelectionState.Disabled;
				if (isPointerDown)
					return SelectionState.Pressed;
				if (hasSelection)
					return SelectionState.Selected;
				if (isPointerInside)
					return SelectionState.Highlighted;
				return SelectionState.Normal;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			if (m_TargetGraphic == null)
				m_TargetGraphic = GetComponent<Graphic>();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
				hasSelection = true;
			isPointerDown = false;
			DoStateTransition(currentSelectionState, true);
		}

		protected override void OnDisable()
		{
			isPointerInside = false;
			isPointerDown = false;
			hasSelection = false;
			DoStateTransition(currentSelectionState, true);
			base.OnDisable();
		}

		private void on_SetProperty() => DoStateTransition(currentSelectionState, false);

		protected virtual void DoStateTransition(SelectionState state, bool instant)
		{
			// Only ColorTint is carried out. SpriteSwap and Animation do nothing in this stub,
			// while Unity swaps the sprite or sets animator triggers for them.
			if (m_Transition != Transition.ColorTint || m_TargetGraphic == null)
				return;
			Color tint;
			switch (state)
			{
				case SelectionState.Highlighted: tint = m_Colors.highlightedColor; break;
				case SelectionState.Pressed: tint = m_Colors.pressedColor; break;
				case SelectionState.Selected: tint = m_Colors.selectedColor; break;
				case SelectionState.Disabled: tint = m_Colors.disabledColor; break;
				default: tint = m_Colors.normalColor; break;
			}
			m_TargetGraphic.CrossFadeColor(tint * m_Colors.colorMultiplier, instant ? 0f : m_Colors.fadeDuration, true, true);
		}

		protected bool IsPressed() => IsActive() && isPointerDown;

		public virtual void Select()
		{
			if (EventSystem.current == null || EventSystem.current.alreadySelecting)
				return;
			EventSystem.current.SetSelectedGameObject(gameObject);
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
			isPointerDown = true;
			DoStateTransition(currentSelectionState, false);
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			isPointerDown = false;
			DoStateTransition(currentSelectionState, false);
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			isPointerInside = true;
			DoStateTransition(currentSelectionState, false);
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
			isPointerInside = false;
			DoStateTransition(currentSelectionState, false);
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
			hasSelection = true;
			DoStateTransition(currentSelectionState, false);
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
			hasSelection = false;
			DoStateTransition(currentSelectionState, false);
		}
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

		private void press()
		{
			if (!IsActive() || !IsInteractable())
				return;
			m_OnClick.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			press();
		}

		/// <summary>
		/// Submit only invokes onClick here, while Unity's Button also shows the pressed state
		/// briefly and then fades back.
		/// </summary>
		public virtual void OnSubmit(BaseEventData eventData) => press();
	}

	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		public enum ToggleTransition
		{
			None,
			Fade
		}

		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		public ToggleTransition toggleTransition = ToggleTransition.Fade;
		public Graphic graphic;
		[SerializeField] private ToggleGroup m_Group;
		public ToggleEvent onValueChanged = new ToggleEvent();
		[SerializeField] private bool m_IsOn;

		public ToggleGroup group
		{
			get => m_Group;
			set
			{
				set_ToggleGroup(value, true);
				play_Effect(true);
			}
		}

		public bool isOn
		{
			get => m_IsOn;
			set => set_IsOn(value, true);
		}

		public void SetIsOnWithoutNotify(bool value) => set_IsOn(value, false);

		protected override void OnEnable()
		{
			base.OnEnable();
			set_ToggleGroup(m_Group, false);
			play_Effect(true);
		}

		protected override void OnDisable()
		{
			set_ToggleGroup(null, false);
			base.OnDisable();
		}

		private void set_ToggleGroup(ToggleGroup newGroup, bool setMemberValue)
		{
			if (m_Group != null)
				m_Group.UnregisterToggle(this);
			if (setMemberValue)
				m_Group = newGroup;
			if (newGroup != null && IsActive())
				newGroup.RegisterToggle(this);
			if (newGroup != null && m_IsOn && IsActive())
				newGroup.NotifyToggleOn(this);
		}

		private void set_IsOn(bool value, bool sendCallback)
		{
			if (m_IsOn == value)
				return;
			m_IsOn = value;
			if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
			{
				if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
				{
					m_IsOn = true;
					m_Group.NotifyToggleOn(this, sendCallback);
				}
			}
			play_Effect(toggleTransition == ToggleTransition.None);
			if (sendCallback)
				onValueChanged.Invoke(m_IsOn);
		}

		private void play_Effect(bool instant)
		{
			if (graphic == null)
				return;
			graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, instant ? 0f : 0.1f, true);
		}

		private void internal_Toggle()
		{
			if (!IsActive() || !IsInteractable())
				return;
			isOn = !isOn;
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			internal_Toggle();
		}

		public virtual void OnSubmit(BaseEventData eventData) => internal_Toggle();
	}

	[DisallowMultipleComponent]
	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] private bool m_AllowSwitchOff;
		[NonSerialized] protected List<Toggle> m_Toggles = new List<Toggle>();

		public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }

		protected override void Start()
		{
			base.Start();
			EnsureValidState();
		}

		public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
		{
			if (!m_Toggles.Contains(toggle))
				throw new ArgumentException($"Toggle {toggle} is not part of ToggleGroup {this}");
			foreach (Toggle other in m_Toggles.ToArray())
			{
				if (other == toggle)
					continue;
				if (sendCallback)
					other.isOn = false;
				else
					other.SetIsOnWithoutNotify(false);
			}
		}

		public void UnregisterToggle(Toggle toggle) => m_Toggles.Remove(toggle);

		public void RegisterToggle(Toggle toggle)
		{
			if (!m_Toggles.Contains(toggle))
				m_Toggles.Add(toggle);
		}

		public void EnsureValidState()
		{
			if (!allowSwitchOff && !AnyTogglesOn() && m_Toggles.Count != 0)
				m_Toggles[0].isOn = true;
			Toggle first = null;
			foreach (Toggle toggle in ActiveToggles())
			{
				if (first == null)
				{
					first = toggle;
					continue;
				}
				toggle.isOn = false;
			}
		}

		public bool AnyTogglesOn() => m_Toggles.Find(t => t.isOn) != null;

		public IEnumerable<Toggle> ActiveToggles() => m_Toggles.FindAll(t => t.isOn);
	}

	public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
	{
		public enum Direction
		{
			LeftToRight,
			RightToLeft,
			BottomToTop,
			TopToBottom
		}

		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField] private RectTransform m_FillRect;
		[SerializeField] private RectTransform m_HandleRect;
		[SerializeField] private Direction m_Direction = Direction.LeftToRight;
		[SerializeField] private float m_MinValue;
		[SerializeField] private float m_MaxValue = 1f;
		[SerializeField] private bool m_WholeNumbers;
		[SerializeField] protected float m_Value;
		[SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

		private Vector2 offset = Vector2.zero;

		public Direction direction { get => m_Direction; set { m_Direction = value; update_Visuals(); } }
		public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

		public float minValue
		{
			get => m_MinValue;
			set
			{
				if (m_MinValue == value)
					return;
				m_MinValue = value;
				Set(m_Value);
				update_Visuals();
			}
		}

		public float maxValue
		{
			get => m_MaxValue;
			set
			{
				if (m_MaxValue == value)
					return;
				m_MaxValue = value;
				Set(m_Value);
				update_Visuals();
			}
		}

		public bool wholeNumbers
		{
			get => m_WholeNumbers;
			set
			{
				if (m_WholeNumbers == value)
					return;
				m_WholeNumbers = value;
				Set(m_Value);
				update_Visuals();
			}
		}

		public virtual float value
		{
			get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
			set => Set(value);
		}

		public float normalizedValue
		{
			get => Mathf.Approximately(minValue, maxValue) ? 0f : Mathf.InverseLerp(minValue, maxValue, value);
			set => this.value = Mathf.Lerp(minValue, maxValue, value);
		}

		public virtual void SetValueWithoutNotify(float input) => Set(input, false);

		private float clamp_Value(float input)
		{
			float newValue = Mathf.Clamp(input, minValue, maxValue);
			if (m_WholeNumbers)
				newValue = Mathf.Round(newValue);
			return newValue;
		}

		protected virtual void Set(float input, bool sendCallback = true)
		{
			float newValue = clamp_Value(input);
			if (m_Value == newValue)
				return;
			m_Value = newValue;
			update_Visuals();
			if (sendCallback)
				m_OnValueChanged.Invoke(newValue);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			Set(m_Value, false);
			update_Visuals();
		}

		private int axis => m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1;
		private bool reverseValue => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;

		/// <summary> The fill reaches, and the handle sits at, the normalized value along the slider's axis. </summary>
		private void update_Visuals()
		{
			float n = normalizedValue;
			// Filled images get no fillAmount in this stub: the fill is always resized through its
			// anchors, so value 0.25 on LeftToRight gives anchorMax.x 0.25. Unity's Slider sets
			// fillAmount instead when the fill is an Image of type Filled.
			if (m_FillRect != null)
			{
				Vector2 anchorMin = Vector2.zero, anchorMax = Vector2.one;
				if (reverseValue)
					anchorMin[axis] = 1f - n;
				else
					anchorMax[axis] = n;
				m_FillRect.anchorMin = anchorMin;
				m_FillRect.anchorMax = anchorMax;
			}
			if (m_HandleRect != null)
			{
				Vector2 anchorMin = Vector2.zero, anchorMax = Vector2.one;
				anchorMin[axis] = anchorMax[axis] = reverseValue ? 1f - n : n;
				m_HandleRect.anchorMin = anchorMin;
				m_HandleRect.anchorMax = anchorMax;
			}
		}

		private RectTransform get_ClickRect()
		{
			if (m_HandleRect != null && m_HandleRect.parent is RectTransform handleContainer)
				return handleContainer;
			if (m_FillRect != null && m_FillRect.parent is RectTransform fillContainer)
				return fillContainer;
			// Falling back to the slider's own rect is stub behaviour. Unity's Slider ignores the
			// drag when neither the handle nor the fill has a parent RectTransform.
			return transform as RectTransform;
		}

		private void update_Drag(PointerEventData eventData, Camera cam)
		{
			RectTransform clickRect = get_ClickRect();
			if (clickRect == null || clickRect.rect.size[axis] <= 0f)
				return;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(clickRect, eventData.position, cam, out Vector2 localCursor))
				return;
			localCursor -= clickRect.rect.position;
			float val = Mathf.Clamp01((localCursor - offset)[axis] / clickRect.rect.size[axis]);
			normalizedValue = reverseValue ? 1f - val : val;
		}

		private bool may_Drag(PointerEventData eventData) => IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left;

		public override void OnPointerDown(PointerEventData eventData)
		{
			if (!may_Drag(eventData))
				return;
			base.OnPointerDown(eventData);
			offset = Vector2.zero;
			if (m_HandleRect != null && RectTransformUtility.RectangleContainsScreenPoint(m_HandleRect, eventData.position, eventData.enterEventCamera))
			{
				if (RectTransformUtility.ScreenPointToLocalPointInRectangle(m_HandleRect, eventData.position, eventData.pressEventCamera, out Vector2 localMousePos))
					offset = localMousePos;
			}
			else
				update_Drag(eventData, eventData.pressEventCamera);
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!may_Drag(eventData))
				return;
			update_Drag(eventData, eventData.pressEventCamera);
		}

		public virtual void OnInitializePotentialDrag(PointerEventData eventData) => eventData.useDragThreshold = false;
	}

	/// <summary>
	/// A press on the track outside the handle does nothing in this stub, since Scrollbar has no
	/// pointer-down override. Unity's Scrollbar keeps stepping the value toward the pressed point
	/// while the press is held.
	/// </summary>
	public class Scrollbar : Selectable, IBeginDragHandler, IDragHandler, IInitializePotentialDragHandler
	{
		public enum Direction
		{
			LeftToRight,
			RightToLeft,
			BottomToTop,
			TopToBottom
		}

		[Serializable]
		public class ScrollEvent : UnityEvent<float> { }

		[SerializeField] private RectTransform m_HandleRect;
		[SerializeField] private Direction m_Direction = Direction.LeftToRight;
		[Range(0f, 1f)] [SerializeField] private float m_Value;
		[Range(0f, 1f)] [SerializeField] private float m_Size = 0.2f;
		[Range(0, 11)] [SerializeField] private int m_NumberOfSteps;
		[SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();

		private Vector2 offset = Vector2.zero;

		public Direction direction { get => m_Direction; set { m_Direction = value; update_Visuals(); } }
		public float size { get => m_Size; set { m_Size = Mathf.Clamp01(value); update_Visuals(); } }
		public ScrollEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

		public float value
		{
			get
			{
				float v = m_Value;
				if (m_NumberOfSteps > 1)
					v = Mathf.Round(v * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
				return v;
			}
			set => Set(value);
		}

		public virtual void SetValueWithoutNotify(float input) => Set(input, false);

		private void Set(float input, bool sendCallback = true)
		{
			float currentValue = m_Value;
			m_Value = Mathf.Clamp01(input);
			if (currentValue == value)
				return;
			update_Visuals();
			if (sendCallback)
				m_OnValueChanged.Invoke(value);
		}

		private int axis => m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1;
		private bool reverseValue => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;

		private void update_Visuals()
		{
			if (m_HandleRect == null)
				return;
			Vector2 anchorMin = Vector2.zero, anchorMax = Vector2.one;
			float movement = Mathf.Clamp01(value) * (1f - size);
			if (reverseValue)
			{
				anchorMin[axis] = 1f - movement - size;
				anchorMax[axis] = 1f - movement;
			}
			else
			{
				anchorMin[axis] = movement;
				anchorMax[axis] = movement + size;
			}
			m_HandleRect.anchorMin = anchorMin;
			m_HandleRect.anchorMax = anchorMax;
		}

		private void update_Drag(PointerEventData eventData)
		{
			RectTransform container = m_HandleRect != null ? m_HandleRect.parent as RectTransform : transform as RectTransform;
			if (container == null)
				return;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(container, eventData.position, eventData.pressEventCamera, out Vector2 localCursor))
				return;
			Vector2 handleCorner = localCursor - offset - container.rect.position - (m_HandleRect != null ? m_HandleRect.rect.size - m_HandleRect.sizeDelta : Vector2.zero) * 0.5f;
			float parentSize = container.rect.size[axis];
			float remainingSize = parentSize * (1f - size);
			if (remainingSize <= 0f)
				return;
			float v = handleCorner[axis] / remainingSize;
			Set(reverseValue ? 1f - v : v);
		}

		private bool may_Drag(PointerEventData eventData) => IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left;

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (!may_Drag(eventData) || m_HandleRect == null)
				return;
			offset = Vector2.zero;
			if (RectTransformUtility.RectangleContainsScreenPoint(m_HandleRect, eventData.pointerPressRaycast.screenPosition, eventData.enterEventCamera)
				&& RectTransformUtility.ScreenPointToLocalPointInRectangle(m_HandleRect, eventData.pointerPressRaycast.screenPosition, eventData.pressEventCamera, out Vector2 localMousePos))
				offset = localMousePos - m_HandleRect.rect.center;
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!may_Drag(eventData))
				return;
			update_Drag(eventData);
		}

		public virtual void OnInitializePotentialDrag(PointerEventData eventData) => eventData.useDragThreshold = false;
	}
}
