// Stand-in for Unity's UnityEngine.EventSystems.EventSystem with its pointer input module folded in:
// each frame the current EventSystem reads Mouse.current and the EnhancedTouch touches, raycasts through the enabled
// raycasters (GraphicRaycaster for UI, PhysicsRaycaster for colliders) and sends enter/exit, down/up/click, drag and scroll.
using System.Collections.Generic;
using UnityEngine.InputSystem;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		private static readonly List<EventSystem> systems = new List<EventSystem>();
		private const int mousePointerId = -1;

		[SerializeField] private GameObject m_FirstSelected;
		[SerializeField] private bool m_sendNavigationEvents = true;
		[SerializeField] private int m_DragThreshold = 10;

		[System.NonSerialized] private GameObject currentSelected;
		[System.NonSerialized] private bool selectionGuard;
		private readonly Dictionary<int, PointerEventData> pointers = new Dictionary<int, PointerEventData>();

		public static EventSystem current
		{
			get
			{
				systems.RemoveAll(s => s == null);
				return systems.Count > 0 ? systems[0] : null;
			}
			// Setting a system that is not in the list puts it at the front anyway, even when it
			// is disabled. Unity only moves a system that is already listed.
			set
			{
				systems.RemoveAll(s => s == null);
				if (value == null)
					return;
				systems.Remove(value);
				systems.Insert(0, value);
			}
		}

		public GameObject currentSelectedGameObject => currentSelected;
		public bool alreadySelecting => selectionGuard;

		protected override void OnEnable()
		{
			base.OnEnable();
			if (!systems.Contains(this))
				systems.Add(this);
		}

		protected override void OnDisable()
		{
			systems.Remove(this);
			base.OnDisable();
		}

		protected override void Start()
		{
			base.Start();
			if (m_FirstSelected != null && currentSelected == null)
				SetSelectedGameObject(m_FirstSelected);
		}

		public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (selectionGuard)
			{
				Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
				return;
			}
			selectionGuard = true;
			if (selected != currentSelected)
			{
				ExecuteEvents.Execute(currentSelected, pointer, ExecuteEvents.deselectHandler);
				currentSelected = selected;
				ExecuteEvents.Execute(currentSelected, pointer, ExecuteEvents.selectHandler);
			}
			selectionGuard = false;
		}

		/// <summary> Raycasts through every enabled raycaster and sorts the hits front to back. </summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			foreach (BaseRaycaster raycaster in BaseRaycaster.GetRaycasters().ToArray())
			{
				if (raycaster != null && raycaster.IsRaycasterActive())
					raycaster.Raycast(eventData, raycastResults);
			}
			raycastResults.Sort(compare_Results);
		}

		private static int compare_Results(RaycastResult lhs, RaycastResult rhs)
		{
			if (lhs.module != rhs.module)
			{
				Camera lhsCamera = lhs.module.eventCamera;
				Camera rhsCamera = rhs.module.eventCamera;
				if (lhsCamera != null && rhsCamera != null && lhsCamera.depth != rhsCamera.depth)
					return rhsCamera.depth.CompareTo(lhsCamera.depth);
				if (lhs.module.sortOrderPriority != rhs.module.sortOrderPriority)
					return rhs.module.sortOrderPriority.CompareTo(lhs.module.sortOrderPriority);
				if (lhs.module.renderOrderPriority != rhs.module.renderOrderPriority)
					return rhs.module.renderOrderPriority.CompareTo(lhs.module.renderOrderPriority);
			}
			if (lhs.sortingLayer != rhs.sortingLayer)
				return rhs.sortingLayer.CompareTo(lhs.sortingLayer);
			if (lhs.sortingOrder != rhs.sortingOrder)
				return rhs.sortingOrder.CompareTo(lhs.sortingOrder);
			if (lhs.depth != rhs.depth && lhs.module != null && rhs.module != null && lhs.module.rootRaycaster == rhs.module.rootRaycaster)
				return rhs.depth.CompareTo(lhs.depth);
			if (lhs.distance != rhs.distance)
				return lhs.distance.CompareTo(rhs.distance);
			return lhs.index.CompareTo(rhs.index);
		}

		protected virtual void Update()
		{
			if (current != this)
				return;
			Mouse mouse = Mouse.current;
			Vector2 mousePosition = mouse.position.ReadValue();
			Vector2 scroll = mouse.scroll.ReadValue();
			// Only the left mouse button is read, and every pointer is sent as InputButton.Left.
			// Unity's pointer input modules also track the right and middle buttons.
			bool pressed = mouse.leftButton.wasPressedThisFrame, released = mouse.leftButton.wasReleasedThisFrame, isDown = mouse.leftButton.isPressed;
			// A mouse that did nothing since the last frame is not raycast again (the UI under a resting pointer is taken as unchanged).
			if (!pointers.TryGetValue(mousePointerId, out PointerEventData last) || last.position != mousePosition || pressed || released || isDown || scroll != Vector2.zero)
				do_ProcessPointer(mousePointerId, mousePosition, pressed, released, isDown, scroll);
			do_SendKeyboardEvents();
			foreach (InputSystem.EnhancedTouch.Touch touch in InputSystem.EnhancedTouch.Touch.activeTouches)
			{
				bool ended = touch.phase == InputSystem.TouchPhase.Ended || touch.phase == InputSystem.TouchPhase.Canceled;
				do_ProcessPointer(touch.touchId, touch.screenPosition, touch.phase == InputSystem.TouchPhase.Began, ended, !ended, Vector2.zero);
				if (ended)
				{
					do_EndTouch(touch.touchId);
				}
			}
		}

		/// <summary> The selected object gets its update each frame; unless it used it, Enter submits and Escape cancels. </summary>
		private void do_SendKeyboardEvents()
		{
			if (currentSelected == null)
				return;
			BaseEventData data = new BaseEventData(this);
			ExecuteEvents.Execute(currentSelected, data, ExecuteEvents.updateSelectedHandler);
			if (data.used || !m_sendNavigationEvents || currentSelected == null)
				return;
			// Only Enter, keypad Enter and Escape are read, and Escape is skipped in a frame where
			// Enter fired. Unity's standalone module checks submit and cancel separately and also
			// sends move events, which this stub never sends.
			Keyboard keyboard = Keyboard.current;
			if (keyboard.enterKey.wasPressedThisFrame || keyboard[Key.NumpadEnter].wasPressedThisFrame)
				ExecuteEvents.Execute(currentSelected, data, ExecuteEvents.submitHandler);
			else if (keyboard.escapeKey.wasPressedThisFrame)
				ExecuteEvents.Execute(currentSelected, data, ExecuteEvents.cancelHandler);
		}

		private void do_ProcessPointer(int pointerId, Vector2 position, bool pressed, bool released, bool isDown, Vector2 scroll)
		{
			if (!pointers.TryGetValue(pointerId, out PointerEventData data))
			{
				data = new PointerEventData(this) { pointerId = pointerId, position = position };
				pointers[pointerId] = data;
			}
			data.Reset();
			data.button = PointerEventData.InputButton.Left;
			data.delta = position - data.position;
			data.position = position;
			data.scrollDelta = scroll;

			List<RaycastResult> results = new List<RaycastResult>();
			RaycastAll(data, results);
			data.pointerCurrentRaycast = results.Count > 0 ? results[0] : default;
			GameObject currentOverGo = data.pointerCurrentRaycast.gameObject;

			if (pressed)
				do_Press(data, currentOverGo);
			do_HandleEnterExit(data, currentOverGo);
			if (isDown && !pressed)
				do_Drag(data);
			if (released)
				do_Release(data, currentOverGo);
			if (!Mathf.Approximately(scroll.sqrMagnitude, 0f))
			{
				GameObject scrollHandler = ExecuteEvents.GetEventHandler<IScrollHandler>(currentOverGo);
				ExecuteEvents.ExecuteHierarchy(scrollHandler, data, ExecuteEvents.scrollHandler);
			}
		}

		private void do_Press(PointerEventData data, GameObject currentOverGo)
		{
			data.eligibleForClick = true;
			data.delta = Vector2.zero;
			data.dragging = false;
			data.useDragThreshold = true;
			data.pressPosition = data.position;
			data.pointerPressRaycast = data.pointerCurrentRaycast;

			GameObject selectHandler = ExecuteEvents.GetEventHandler<ISelectHandler>(currentOverGo);
			if (selectHandler != currentSelected)
				SetSelectedGameObject(null, data);

			GameObject newPressed = ExecuteEvents.ExecuteHierarchy(currentOverGo, data, ExecuteEvents.pointerDownHandler);
			GameObject newClick = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
			if (newPressed == null)
				newPressed = newClick;

			float time = Time.unscaledTime;
			if (newPressed == data.lastPress && time - data.clickTime < 0.3f)
				data.clickCount++;
			else
				data.clickCount = 1;
			data.clickTime = time;

			data.pointerPress = newPressed;
			data.rawPointerPress = currentOverGo;
			data.pointerClick = newClick;
			data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(currentOverGo);
			if (data.pointerDrag != null)
				ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
		}

		private void do_Drag(PointerEventData data)
		{
			// A held pointer gets a drag event every frame it is processed here, whether it moved
			// or not. Unity's pointer modules return early for a pointer that has not moved.
			if (data.pointerDrag == null)
				return;
			if (!data.dragging && (!data.useDragThreshold || (data.pressPosition - data.position).sqrMagnitude >= (float)m_DragThreshold * m_DragThreshold))
			{
				ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
				data.dragging = true;
			}
			if (!data.dragging)
				return;
			if (data.pointerPress != data.pointerDrag)
			{
				ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
				data.eligibleForClick = false;
				data.pointerPress = null;
				data.rawPointerPress = null;
			}
			ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
		}

		private void do_Release(PointerEventData data, GameObject currentOverGo)
		{
			ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
			GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
			if (data.pointerClick != null && data.pointerClick == clickHandler && data.eligibleForClick)
				ExecuteEvents.Execute(data.pointerClick, data, ExecuteEvents.pointerClickHandler);
			if (data.pointerDrag != null && data.dragging)
				ExecuteEvents.ExecuteHierarchy(currentOverGo, data, ExecuteEvents.dropHandler);

			data.eligibleForClick = false;
			data.pointerPress = null;
			data.rawPointerPress = null;
			data.pointerClick = null;
			if (data.pointerDrag != null && data.dragging)
				ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
			data.dragging = false;
			data.pointerDrag = null;
		}

		/// <summary> Sends exit to what the pointer left and enter to what it reached (the whole parent chain, as Unity does). </summary>
		private void do_HandleEnterExit(PointerEventData data, GameObject newEnterTarget)
		{
			if (newEnterTarget == null || data.pointerEnter == null)
			{
				foreach (GameObject hovered in data.hovered.ToArray())
					ExecuteEvents.Execute(hovered, data, ExecuteEvents.pointerExitHandler);
				data.hovered.Clear();
				if (newEnterTarget == null)
				{
					data.pointerEnter = null;
					return;
				}
			}
			if (data.pointerEnter == newEnterTarget)
			{
				if (data.IsPointerMoving())
					foreach (GameObject hovered in data.hovered.ToArray())
						ExecuteEvents.Execute(hovered, data, ExecuteEvents.pointerMoveHandler);
				return;
			}

			Transform commonRoot = null;
			if (data.pointerEnter != null)
			{
				for (Transform t = newEnterTarget.transform; t != null && commonRoot == null; t = t.parent)
					for (Transform o = data.pointerEnter.transform; o != null; o = o.parent)
						if (o == t)
						{
							commonRoot = t;
							break;
						}
				for (Transform t = data.pointerEnter.transform; t != null && t != commonRoot; t = t.parent)
				{
					ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
					data.hovered.Remove(t.gameObject);
				}
			}

			data.pointerEnter = newEnterTarget;
			for (Transform t = newEnterTarget.transform; t != null && t != commonRoot; t = t.parent)
			{
				ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
				data.hovered.Add(t.gameObject);
			}
		}

		/// <summary> Ends a touch pointer: the pointer leaves whatever it was over and is forgotten. </summary>
		private void do_EndTouch(int pointerId)
		{
			if (pointers.TryGetValue(pointerId, out PointerEventData data))
				do_HandleEnterExit(data, null);
			pointers.Remove(pointerId);
		}
	}
}
