/*
 * Runs in-world selection UIs, all closable through SpecialUI's Do_CloseUI. HorseFocus fills a
 * panel from one horse's data and moves the camera to it. The panel closes when a window is added,
 * the camera is dragged away, or a move or bring-inside action runs. Its HorseFocus_Button entries
 * show care timers and refresh every game minute. SubGridSelector and UpgradeSelector hold tokens
 * that pause time while the player picks, and return them on close. HorseFocus_Indicator is a fill
 * bar with a scale bump.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using MiriNor;
using UnityEngine.UI;
using UnityEngine.Events;

namespace SELTAVEL
{
	public class HorseFocus : SpecialUI<HorseFocus>
	{
		[SerializeField] private GameObject focusUI;
		
		[SerializeField] private MH_Button infoButton;
		[SerializeField] private MH_Button closeButton;
		[SerializeField] private MH_Button moveButton;
		[SerializeField] private MH_Button bringInsideButton;
		[SerializeField] private SimpleLayout buttonLayout;
		[SerializeField] private TextMeshProUGUI scheduledPaddockTimeText;
		[SerializeField] private TextMeshProUGUI scheduledRideTimeText;
		
		[Space]
		[SerializeField] private HorseFocus_Button[] careButtons;
		
		private Instance_Horse activeHorse;

		private Vector2 cameraStartPosition;
		/// <summary>
		/// False while the camera travels to a newly focused horse, so that move does not close the
		/// panel; set by the look-at callback in Do_SetFocus.
		/// </summary>
		private bool checkCameraPosition;
		
		/// <summary>
		/// Open state is focusUI's activeSelf; Do_CloseUI and the event handlers test it.
		/// </summary>
		public bool isActive => focusUI.activeSelf;
		
		protected override void Awake()
		{
			base.Awake();

			infoButton.onInteracted.AddListener(on_InfoButton);
			closeButton.onInteracted.AddListener(Do_CloseUI);
			moveButton.onInteracted.AddListener(on_MoveButton);
			bringInsideButton.onInteracted.AddListener(on_BringInsideButton);
		}

		private void OnEnable()
		{
			WindowManager.onWindowAdded.AddListener(on_WindowAdded);
			CameraControls.onPositionChange.AddListener(on_CameraMoved);
			TimeManager.onNewMinuteStep.AddListener(on_MinuteStep);
		}

		private void OnDisable()
		{
			WindowManager.onWindowAdded.RemoveListener(on_WindowAdded);
			CameraControls.onPositionChange.RemoveListener(on_CameraMoved);
			TimeManager.onNewMinuteStep.RemoveListener(on_MinuteStep);
		}

		private void Start()
		{
			// Do_CloseUI returns early when the panel is already hidden, so this only hides a
			// panel left active in the scene.
			Do_CloseUI();
		}
		
		public void Do_SetFocus(Instance_Horse horse)
		{
			activeHorse = horse;
			
			focusUI.SetActive(true);
			do_SetTimeText();
			foreach (HorseFocus_Button button in careButtons) button.Do_SetButton(horse);
			// Bring-inside is shown only for a horse that is outside, and the layout is rebuilt
			// after this so the other buttons are arranged with or without it.
			bringInsideButton.gameObject.SetActive(horse.Get_IsOutside(out _));
			buttonLayout.BuildLayout();
			checkCameraPosition = false;
			// The callback records where the camera settled; on_CameraMoved measures drags from
			// that point.
			Singleton<CameraControls>.Instance.Do_LookAtTransform(activeHorse.transform, 0.9f, 1f, EaseType.easeInOut, CalculateType.Physics, () =>
			{
				checkCameraPosition = true;
				cameraStartPosition = Singleton<CameraControls>.Instance.Get_CameraPosition();
			}, true);
			do_ShowMood();
		}

		public override void Do_CloseUI()
		{
			if (!isActive) return;
			
			focusUI.SetActive(false);
			activeHorse = null;
			checkCameraPosition = false;
		}

		public void On_HorsePressed(Instance_Horse horse)
		{
			// A press on another horse, or any press while closed, refocuses; pressing the focused
			// horse again only replays its head shake and emoji.
			if (!isActive || activeHorse != horse)
			{
				Do_SetFocus(horse);
				return;
			}
			
			do_ShowMood();
		}
		
		private void do_SetTimeText()
		{
			HorseData_Stabled horseData = activeHorse.Get_HorseData();
			GameTime scheduledTime = horseData.Get_ScheduledPaddockTime();
			// "-" is shown for a scheduled time whose Get_IsNull is true.
			scheduledPaddockTimeText.text = scheduledTime.Get_IsNull() ? "-" : scheduledTime.Get_StringClockStyle();

			scheduledTime = horseData.Get_NextScheduledRideTime();
			scheduledRideTimeText.text = scheduledTime.Get_IsNull() ? "-" : scheduledTime.Get_StringClockStyle();
		}

		private void do_ShowMood()
		{
			activeHorse.Animator.Do_HeadShake();
			activeHorse.Emoji.Do_ShowEmoji();
		}
		
		private void on_WindowAdded()
		{
			if (!isActive) return;

			Do_CloseUI();
		}

		private void on_CameraMoved(Vector2 position)
		{
			if (!checkCameraPosition) return;
			// Example: with the start at (0,0), a move to (0.3,0.3), about 0.42 away, keeps the
			// panel open, while (0.4,0.4), about 0.57 away, closes it.
			if (Vector2.Distance(position, cameraStartPosition) < 0.5f) return;
			
			Do_CloseUI();
		}

		private void on_InfoButton()
		{
			Instance_Horse instance = activeHorse;
			Singleton<WindowManager>.Instance.Do_AddWindow<Window_Horse>().Do_SetWindow(instance);
		}
		
		private void on_MoveButton()
		{
			// For a horse already outside, the move button acts as bring-inside; otherwise the
			// horse goes to HorsePlacer for paddock placement and the panel closes.
			if (activeHorse.Get_IsOutside(out _))
			{
				on_BringInsideButton();
				return;
			}
			
			Singleton<HorsePlacer>.Instance.Do_MoveHorseToPaddock(activeHorse);
			Do_CloseUI();
		}

		private void on_BringInsideButton()
		{
			activeHorse.Do_BringInside();
			Do_CloseUI();
		}
		
		private void on_MinuteStep()
		{
			foreach (HorseFocus_Button button in careButtons) button.On_MinuteStep();
		}
	}

	/// <summary>
	/// One care-timer button per HorseCareType, bound to a horse by Do_SetButton and refreshed by
	/// HorseFocus on each game minute.
	/// </summary>
	public class HorseFocus_Button : MonoBehaviour
	{
		[SerializeField] private HorseCareType type;
		[SerializeField] private MH_Button button;
		[SerializeField] private TextMeshProUGUI timeLeftText;
		[SerializeField] private Color[] phaseColors;

		private Instance_Horse horseInstance;
		private HorseData_Stabled horseData;
		private HorseCarePhase carePhase;

		private void Awake()
		{
			button.onInteracted.AddListener(on_ButtonPressed);
		}

		public void Do_SetButton(Instance_Horse horseInstance)
		{
			this.horseInstance = horseInstance;
				
			horseData = horseInstance.Get_HorseData();
			do_SetButton(true);
		}

		public void On_MinuteStep()
		{
			// Minute steps do nothing until Do_SetButton has bound a horse.
			if (horseInstance == null) return;
			
			do_SetButton();
		}

		private void do_SetButton(bool force = false)
		{
			horseData.Get_TimerState(type, out HorseCarePhase phase, out GameTime time);

			do_SetPhase(phase, force);
			do_SetTimer(phase, time);
		}
		
		private void do_SetPhase(HorseCarePhase phase, bool force = false)
		{
			// Colour and input change only when the phase changes, unless forced; binding a horse
			// and a successful care both force it.
			if (!force && phase == carePhase) return;

			carePhase = phase;
			// phaseColors needs one entry per phase value, indexed by the enum's integer.
			Color color = phaseColors[(int)phase];
			button.Do_SetInputEnabled(true);
			button.Do_SetDefaultColor(color);
			// Input stays enabled only when the phase is neither the zero value nor Satisfied.
			button.Do_SetInputEnabled((int)phase != 0 && phase != HorseCarePhase.Satisfied, false);
		}

		private void do_SetTimer(HorseCarePhase phase, GameTime timeSpan)
		{
			// Phase zero shows no timer; every other phase shows the remaining time span.
			if (phase == 0)
			{
				timeLeftText.text = string.Empty;
				return;
			}

			timeLeftText.text = timeSpan.Get_StringTimeSpanStyle();
		}

		private void on_ButtonPressed()
		{
			// The button is redrawn only when Do_PlayerCareForHorse reports success.
			if (horseData.Do_PlayerCareForHorse(type)) do_SetButton(true);
		}
	}

	public class HorseFocus_Indicator : MonoBehaviour
	{
		[SerializeField] private GameObject indicatorObject;
		[SerializeField] private RectTransform indicatorRectT;
		[SerializeField] private Image indicatorImage;
		[SerializeField] private RectTransform bumpAnchor;
		
		[Space]
		[SerializeField] private Color inProgressColor;
		[SerializeField] private Color doneColor;
		
		private Coroutine bumpRoutine;
		
		/// <summary>
		/// The indicator shows only for complete items, full and in the done colour; a running bump
		/// is cancelled first.
		/// </summary>
		public void Do_SetIndicator(bool isComplete)
		{
			do_CancelBump();
			Do_SetVisible(isComplete);
			Do_SetFilled(1f);
			Do_SetColor(true);
		}
		
		public void Do_SetVisible(bool visible)
		{
			indicatorObject.SetActive(visible);
		}

		public void Do_SetFilled(float fillAmount)
		{
			// Moves the right anchor to fillAmount and zeroes the right offset, so the bar's right
			// edge sits at that fraction of the parent's width; e.g. 0.25 ends a quarter of the
			// way across.
			indicatorRectT.anchorMax = new Vector2(fillAmount, indicatorRectT.anchorMax.y);
			indicatorRectT.offsetMax = new Vector2(0f, indicatorRectT.offsetMax.y);
		}

		public void Do_SetColor(bool isDone)
		{
			indicatorImage.color = isDone ? doneColor : inProgressColor;
		}

		public void Do_Bump()
		{
			do_CancelBump();
			// Unity cannot start a coroutine on an inactive object, so the bump is skipped there
			// after the scale is reset.
			if (!gameObject.activeInHierarchy) return;
			
			bumpRoutine = StartCoroutine(Coroutines.ScaleBump(bumpAnchor, 1.1f, 0.3f));
		}

		private void do_CancelBump()
		{
			if (bumpRoutine != null) StopCoroutine(bumpRoutine);
			
			// Resetting the scale keeps a stopped bump from leaving the anchor mid-animation.
			bumpAnchor.localScale = Vector3.one;
		}
	}

	/// <summary>
	/// Singleton base that gives each of these selection UIs a Do_CloseUI.
	/// </summary>
	public abstract class SpecialUI<T> : Singleton<T> where T : MonoBehaviour
	{
		public abstract void Do_CloseUI();
	}

	public class SubGridSelector : SpecialUI<SubGridSelector>
	{
		[SerializeField] private MH_Button cancelButton;
		
		private ActionToken showCashToken;
		private ActionToken showMortgageToken;
		private ActionToken freezeTimeToken;
		private Action finishedCallback;

		protected override void Awake()
		{
			base.Awake();
			cancelButton.onInteracted.AddListener(on_CancelButton);
			
			gameObject.SetActive(false);
		}
		
		public void Do_StartSelector(Action finishedCallback)
		{
			this.finishedCallback = finishedCallback;
			
			gameObject.SetActive(true);
			Singleton<GridManager>.Instance.Do_StartSubGridSelector();
			// These tokens keep the cash and mortgage displays shown and time paused until
			// on_CancelButton returns them.
			Singleton<ResourceUI>.Instance.showCashTokens.Do_RefreshToken(ref showCashToken);
			Singleton<ResourceUI>.Instance.showMortgageTokens.Do_RefreshToken(ref showMortgageToken);
			Singleton<TimeManager>.Instance.pauseTokenKeeper.Do_RefreshToken(ref freezeTimeToken);
		}

		public override void Do_CloseUI()
		{
			// Closing goes through the cancel path, so finishedCallback also runs when the UI is
			// closed from outside.
			on_CancelButton();
		}

		/// <summary>
		/// NaughtyAttributes inspector button that starts the selector with no callback.
		/// </summary>
		[Button]
		private void do_StartSelector()
		{
			Do_StartSelector(null);
		}
		
		private void on_CancelButton()
		{
			gameObject.SetActive(false);
			Singleton<GridManager>.Instance.Do_HideSubGridSelector();
			ActionToken.Do_Return(ref showCashToken);
			ActionToken.Do_Return(ref showMortgageToken);
			ActionToken.Do_Return(ref freezeTimeToken);
			finishedCallback?.Invoke();
		}
	}

	public class UpgradeSelector : SpecialUI<UpgradeSelector>
	{
		[SerializeField] private MH_Interactable cancelButton;
		
		/// <summary>
		/// Filled with one hijack per grid object during a selection; all are returned and the list
		/// cleared in do_StopSelector.
		/// </summary>
		private List<HijackObject> hijackObjects = new List<HijackObject>();
		private ActionTokenGroup disableCharacterCollidersToken = new ActionTokenGroup();
		
		private Action<Instance_Building> onSelect;
		private Action onCancel;
		private string[] selectableTypeIDs;
		
		private ActionToken stopTimeToken;

		protected override void Awake()
		{
			base.Awake();
			cancelButton.onInteracted.AddListener(on_CancelButton);
			
			gameObject.SetActive(false);
		}

		public void Do_StartSelector(Action<Instance_Building> onSelect, Action onCancel, params string[] selectableTypeIDs)
		{
			this.onSelect = onSelect;
			this.onCancel = onCancel;
			// Passing no type IDs gives an empty array, which leaves no building selectable.
			this.selectableTypeIDs = selectableTypeIDs;
			
			do_StartSelector();
		}
		
		public override void Do_CloseUI()
		{
			on_CancelButton();
		}

		private bool get_IsSelectable(string typeID)
		{
			foreach (string selectableTypeID in selectableTypeIDs)
			{
				if (typeID == selectableTypeID) return true;
			}
			
			return false;
		}
		
		private void do_StartSelector()
		{
			gameObject.SetActive(true);
			CharacterModel.Do_DisableColliders(ref disableCharacterCollidersToken);
			Singleton<TimeManager>.Instance.pauseTokenKeeper.Do_RefreshToken(ref stopTimeToken);

			List<GridArea> selectableAreas = new List<GridArea>();
			List<GridArea> unselectableAreas = new List<GridArea>();
			
			int count = TrackInstances<GridObject>.Get_InstanceCount();
			// Every tracked grid object has its input hijacked, so a click on any of them reaches
			// on_GridObjectSelected; gridObject is declared inside the loop, so each lambda keeps
			// its own object.
			for (int i = 0; i < count; i++)
			{
				GridObject gridObject = TrackInstances<GridObject>.Get_Instance(i);
				IEnumerable<GridArea> areas = gridObject.Movement.Get_GridAreas();
				var hijackObject = new HijackObject(() => on_GridObjectSelected(gridObject));
				hijackObjects.Add(hijackObject);
				gridObject.Do_HijackInput(hijackObject.tokenGroup);
				
				if (gridObject is Instance_Building building)
				{
					// A building is green only when BuildTimeLeft is -1 and its TypeID is listed;
					// other buildings are red, and non-buildings are hijacked but marked neither
					// way.
					if (building.BuildTimeLeft == -1 && get_IsSelectable(building.TypeID))
					{
						selectableAreas.AddRange(areas);
					}
					else
					{
						unselectableAreas.AddRange(areas);
					}
				}
			}

			Singleton<GridManager>.Instance.Do_ShowGrid();
			Singleton<GridManager>.Instance.Do_ShowGridSquares(GridSquare.SquareState.Green, selectableAreas.ToArray());
			Singleton<GridManager>.Instance.Do_ShowGridSquares(GridSquare.SquareState.Red, unselectableAreas.ToArray());
		}

		private void do_StopSelector()
		{
			gameObject.SetActive(false);
			disableCharacterCollidersToken.Do_Return();
			ActionToken.Do_Return(ref stopTimeToken);
			Singleton<GridManager>.Instance.Do_HideGrid();
			for (int i = 0; i < hijackObjects.Count; i++) hijackObjects[i].tokenGroup.Do_Return();
			hijackObjects.Clear();
		}

		private void on_CancelButton()
		{
			// onCancel runs before teardown, while time is still paused.
			onCancel?.Invoke();
			do_StopSelector();
		}

		private void on_GridObjectSelected(GridObject gridObject)
		{
			// Non-buildings get an error popup, with a separate message for OvergrownGrass, and
			// the selector stays open.
			if (gridObject is not Instance_Building building)
			{
				if (gridObject is OvergrownGrass)
				{
					Window_Popup.Show(new LocString("Localization_SpecialUI", "[SUI_UPGRADE_ERROR_GRASS]"));
					return;
				}
				
				Window_Popup.Show(new LocString("Localization_SpecialUI", "[SUI_UPGRADE_ERROR_TYPE]"));
				return;
			}

			// This is the same test as in do_StartSelector, so buildings shown red are rejected
			// with the type error.
			if (building.BuildTimeLeft != -1 || !get_IsSelectable(building.TypeID))
			{
				Window_Popup.Show(new LocString("Localization_SpecialUI", "[SUI_UPGRADE_ERROR_TYPE]"));
				return;
			}
			
			// A successful pick runs onSelect before teardown and never calls onCancel.
			onSelect?.Invoke(building);
			do_StopSelector();
		}
	}
}
