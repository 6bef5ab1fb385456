/*
 * UI for lifting a horse and setting it down in a stable box or paddock. Each public entry point
 * first cancels any placement in progress, then sets the required area type, labels and buttons.
 * do_Start records the horse's transform, enters placing mode (colliders disabled, time paused)
 * and moves the camera to the horse. Only when the camera arrives does do_StartPlacing enable
 * input and run routine_PickPlace, which rechecks the target every frame. on_Place or on_Cancel
 * leaves placing mode, clears both stored callbacks and invokes exactly one.
 */
using System;
using System.Collections;
using MiriNor;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
	public class HorsePlacer : SpecialUI<HorsePlacer>
	{
		[SerializeField] private MH_Button cancelButton;
		[SerializeField] private MH_Button placeButton;
		[SerializeField] private LocalizationText placeButtonText;

		private LocString placeText => new LocString("Localization_SpecialUI", "[SUI_HORSEPLACER_PLACE]");
		/// <summary>
		/// The price is formatted by FinanceManager and inserted into the localized buy label.
		/// </summary>
		private LocString buyText(int price) => new LocString("Localization_SpecialUI", "[SUI_HORSEPLACER_BUY]", FinanceManager.Do_FormatMoney(price, true));

		[SerializeField] private HoldButton rotateClockwiseButton;
		[SerializeField] private HoldButton rotateCounterClockwiseButton;

		[SerializeField] private Transform canPlacePoint;
		[SerializeField] private HorsePlacerIndicator canPlaceIndicator;
		[SerializeField] private Transform horseAirAnchor;
		[SerializeField]
		private GameObject stableText;
		[SerializeField]
		private GameObject paddockText;

		private Type placeType;
        private Action onCancel;
		private Action onPlace;

		private Instance_Horse horseToPlace;
		private Transform startParent;
		private Vector3 startPosition;
		private Vector3 startScale;
		private Vector3 startEuler;

		private ActionToken stopTimeToken;

		private Coroutine placeRoutine;
		private Coroutine moveHorseRoutine;

		private bool canPlace;

		private ActionTokenGroup disableGridCollidersToken = new ActionTokenGroup();
		private ActionTokenGroup disableCharacterCollidersToken = new ActionTokenGroup();
		private ActionTokenGroup disableHorseCollidersToken = new ActionTokenGroup();

		protected override void Awake()
		{
			base.Awake();
			cancelButton.onInteracted.AddListener(on_Cancel);
			placeButton.onInteracted.AddListener(on_Place);
			rotateClockwiseButton.onHoldButton.AddListener(on_RotateClockwise);
			rotateCounterClockwiseButton.onHoldButton.AddListener(on_RotateCounterClockwise);
			cancelButton.Do_SetDefaultColor();

			// The panel and the placement point stay hidden until a placement starts.
			do_SetIsObjectEnabled(false);
            canPlacePoint.gameObject.SetActive(false);
		}

		public void Do_BuyHorse(Instance_Horse horse, int price, Action onCancelled, Action onBought, bool forceToPlace)
		{
			// Cancelling first restores any horse already being placed and fires its cancel
			// callback before the new callbacks replace it.
			on_Cancel();
			placeType = typeof(HorseArea_Stable);
			stableText.SetActive(true);
			paddockText.SetActive(false);
			// A price of 0 shows the plain place label instead of the buy label.
			placeButtonText.Do_SetText(price == 0 ? placeText : buyText(price));
			cancelButton.gameObject.SetActive(!forceToPlace);
			do_Start(horse, onCancelled, onBought);
		}

		public void Do_MoveHorseToBox(Instance_Horse horse, Action onCancel = null, Action onPlace = null)
		{
			on_Cancel();
			placeType = typeof(HorseArea_Stable);
			stableText.SetActive(true);
			paddockText.SetActive(false);
			placeButtonText.Do_SetText(placeText);
			cancelButton.gameObject.SetActive(true);
			do_Start(horse, onCancel, onPlace);
		}

		public void Do_MoveHorseToPaddock(Instance_Horse horse, Action onCancel = null, Action onPlace = null)
		{
			on_Cancel();
			placeType = typeof(HorseArea_Outside);
			stableText.SetActive(false);
			paddockText.SetActive(true);
			placeButtonText.Do_SetText(placeText);
			cancelButton.gameObject.SetActive(true);
			do_Start(horse, onCancel, onPlace);
		}

		public override void Do_CloseUI()
		{
            on_Cancel();
		}

		private void do_Start(Instance_Horse horse, Action onCancel, Action onPlace)
		{
            this.onCancel = onCancel;
			this.onPlace = onPlace;
			horseToPlace = horse;

			// The horse is taken out of any paddock before it is lifted.
			horseToPlace.Do_RemoveOutside();

			// These saved local values are exactly what on_Cancel restores.
			startParent = horse.transform.parent;
			startPosition = horse.transform.localPosition;
			startScale = horse.transform.localScale;
			startEuler = horse.transform.localEulerAngles;

			// The horse's animator keeps playing while the pause token stops game time.
			horse.Animator.Do_SetListenToPause(false);

			do_SetPlacingMode(true);

			// All controls stay disabled while the camera travels; do_StartPlacing enables them on
			// arrival.
			placeButton.Do_SetInputEnabled(false);
			cancelButton.Do_SetInputEnabled(false);
			rotateClockwiseButton.gameObject.SetActive(false);
			rotateCounterClockwiseButton.gameObject.SetActive(false);

			CameraControls.Instance.Do_LookAtTransform(horse.transform, reachedTransformCallback: do_StartPlacing);
		}

		private bool get_CanPlace()
		{
			// Placement requires all three: the point lies over a HorseArea, that area accepts the
			// horse at the indicator position, and the area's exact type equals placeType (null
			// allows any type).
			bool canPlace = HorseArea.Get_OverlappingArea(canPlacePoint.transform.position, out HorseArea area)
				&& area.Get_CanPlace(horseToPlace, canPlaceIndicator.transform.position)
				&& (placeType == null || area.GetType() == placeType);

			// The button is only updated when its input state actually differs.
			if (placeButton.Get_IsInputEnabled() != canPlace)
			{
				placeButton.Do_SetInputEnabled(canPlace);
			}
			
			return canPlace;
		}

		private void do_SetIsObjectEnabled(bool isEnabled)
		{
			gameObject.SetActive(isEnabled);
		}
		
		private void do_SetCanPlace(bool canPlace)
		{
			this.canPlace = canPlace;
			canPlaceIndicator.Do_SetCanPlace(canPlace);
		}

		private void do_SetPlacingMode(bool isPlacing)
		{
			// Stops coroutines left over from a previous session before the state switches.
			if(placeRoutine != null) StopCoroutine(placeRoutine);
			if(moveHorseRoutine != null) StopCoroutine(moveHorseRoutine);
			
			do_SetIsObjectEnabled(isPlacing);
			canPlacePoint.gameObject.SetActive(false);

			if (isPlacing)
			{
				GridObject.Do_DisableColliders(ref disableGridCollidersToken);
				CharacterModel.Do_DisableColliders(ref disableCharacterCollidersToken);
				Instance_Horse.Do_DisableColliders(ref disableHorseCollidersToken);
				// Takes a pause token from the time manager; the else branch returns it together
				// with the collider token groups.
				TimeManager.Instance.pauseTokenKeeper.Do_RefreshToken(ref stopTimeToken);
			}
			else
			{
				disableGridCollidersToken?.Do_Return();
				disableCharacterCollidersToken?.Do_Return();
				disableHorseCollidersToken?.Do_Return();
				ActionToken.Do_Return(ref stopTimeToken);
			}
		}

		private void do_StartPlacing()
		{
			if (WallState.state == WallState.Value.FullUp)
			{
				WallState.Do_SetWallState(WallState.Value.Hybrid, true);
			}

			placeButton.Do_SetInputEnabled(true);
			cancelButton.Do_SetInputEnabled(true);
			rotateClockwiseButton.gameObject.SetActive(true);
			rotateCounterClockwiseButton.gameObject.SetActive(true);
			canPlacePoint.gameObject.SetActive(true);
			
			placeRoutine = StartCoroutine(routine_PickPlace());

			// The horse is reparented to the air anchor keeping its world pose. Its local position
			// is then eased to zero over 0.5 seconds, so it ends exactly on the anchor.
			horseToPlace.transform.SetParent(horseAirAnchor, true);
			horseToPlace.Animator.Do_StartFlying();
			moveHorseRoutine = StartCoroutine(Coroutines.LocalPositionLerp(
				horseToPlace.transform,
				horseToPlace.transform.localPosition,
				Vector3.zero,
				animationDuration: 0.5f,
				easeType: EaseType.easeOutSine));
		}

		private void on_RotateClockwise()
		{
			// The horse turns 180 degrees per second while the button is held; at 60 frames per
			// second that is 3 degrees per frame.
			horseToPlace.transform.localEulerAngles += new Vector3(0, 180 * Time.deltaTime, 0);
		}

		private void on_RotateCounterClockwise()
		{
			horseToPlace.transform.localEulerAngles -= new Vector3(0, 180 * Time.deltaTime, 0);
		}

		private void on_Cancel()
		{
			// Placing mode is left even when no horse is held, so tokens and coroutines are always
			// released.
			do_SetPlacingMode(false);

			if(horseToPlace == null) return;
			
			horseToPlace.Animator.Do_SetListenToPause(true);
			horseToPlace.Animator.Do_SetIdle();
			
			horseToPlace.transform.SetParent(startParent, false);
			horseToPlace.transform.localPosition = startPosition;
			horseToPlace.transform.localScale = startScale;
			horseToPlace.transform.localEulerAngles = startEuler;

			horseToPlace = null;
			// The fields are cleared before the callback runs. A callback that starts a new
			// placement therefore keeps its newly stored horse and callbacks.
			var cachedOnCancel = onCancel;
			onCancel = null;
			onPlace = null;
			cachedOnCancel?.Invoke();
		}

		private void on_Place()
		{
			// Only re-checks that an area lies under the point; the place button is enabled only
			// after get_CanPlace passed.
			if(!HorseArea.Get_OverlappingArea(canPlacePoint.position, out var area)) return;

			placeButton.Do_SetInputEnabled(false);
			cancelButton.Do_SetInputEnabled(false);
			rotateClockwiseButton.gameObject.SetActive(false);
			rotateCounterClockwiseButton.gameObject.SetActive(false);
			
			if (area is HorseArea_Stable stableArea)
			{
				horseToPlace.Do_SetStableArea(stableArea, false);
			}
			else if (area is HorseArea_Outside outsideArea)
			{
				horseToPlace.Do_PlaceOutside(outsideArea);
			}
			
			// The held world pose is captured before Do_PlaceHorse moves the horse, so the
			// animation runs from the air to the placed pose.
			Vector3 startPosition = horseToPlace.transform.position;
			float startAngle = horseToPlace.transform.eulerAngles.y;
			area.Do_PlaceHorse(horseToPlace, canPlaceIndicator.transform.position);
			horseToPlace.Animator.Do_StartFlying();
			if(moveHorseRoutine != null) StopCoroutine(moveHorseRoutine);
			do_SetPlacingMode(false);

			// Started through Coroutines.PlayCoroutine because do_SetPlacingMode(false) has just
			// deactivated this GameObject, and Unity cannot start coroutines on an inactive
			// object.
			Coroutines.PlayCoroutine(routine_PlaceAnimation(horseToPlace, startPosition, horseToPlace.transform.position, startAngle, horseToPlace.transform.eulerAngles.y));
			
			horseToPlace = null;
			var cachedOnPlace = onPlace;
			onCancel = null;
			onPlace = null;
			cachedOnPlace?.Invoke();
		}

		private IEnumerator routine_PickPlace()
		{
			do_SetCanPlace(false);
			while (true)
			{
				// The placement point follows the camera position every frame.
				canPlacePoint.position = CameraControls.Instance.transform.position;
				
				bool canPlace = get_CanPlace();
				if (canPlace != this.canPlace)
				{
					do_SetCanPlace(canPlace);
				}
				
				yield return null;
			}
		}

		private IEnumerator routine_PlaceAnimation(Instance_Horse horse, Vector3 startPosition, Vector3 endPosition, float startAngle, float endAngle)
		{
			// Position and yaw are eased together over 0.5 seconds. LerpAngle takes the short way,
			// so 350 to 10 degrees passes through 0. On completion the animator listens to pause
			// again and returns to idle.
			return Coroutines.Lerp(length =>
			{
				horse.transform.position = Vector3.Lerp(startPosition, endPosition, length);
				horse.transform.eulerAngles = new Vector3(0, Mathf.LerpAngle(startAngle, endAngle, length), 0);
			}, 0.5f, EaseType.easeOutSine, onComplete: () =>
			{
				horse.Animator.Do_SetListenToPause(true);
				horse.Animator.Do_SetIdle();
			});
		}
	}
}
