/*
 * Shows one building row in the shed list. Do_SetListing stores the entry and callback and decides
 * whether the row is unlocked. Do_CheckUnlocked then shows the lock overlay and moves locked rows
 * to the end. Do_SetSelected animates a selection circle only on the row whose type id matches.
 */
using System;
using MiriNor;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
	public class Window_Shed_BuildingListing : MonoBehaviour
	{
		/// <summary>
		/// Set once in Do_SetListing. The shed reads it to pick its default selection and
		/// Do_CheckUnlocked reads it for the overlay.
		/// </summary>
		public bool isUnlocked { get; private set; }

		[SerializeField]
		private LocalizationText nameText;
		[SerializeField]
		private RawImage blueprintImage;
		[SerializeField]
		private MH_Button button;

		[SerializeField]
		private RectTransform selectionCircleRectT;
		[SerializeField]
		private Image selectionCircleImage;

		[SerializeField]
		private GameObject lockedObject;

		private BuildingDataEntry dataEntry;
		private Action<BuildingDataEntry> onPressed;

		private Coroutine selectionCircleRoutine;

		// ##################
		// PUBLIC
		// ##################

		private void Awake()
		{
			button.onInteracted.AddListener(on_ButtonPressed);
		}

		public void Do_SetListing(BuildingDataEntry dataEntry, Texture2D blueprint, Action<BuildingDataEntry> onPressed, int shedStage, bool skipUnlockCheck)
		{
			this.dataEntry = dataEntry;
			this.onPressed = onPressed;

			blueprintImage.texture = blueprint;
			nameText.Do_SetText(dataEntry.name);

			//check unlocked:
			isUnlocked = skipUnlockCheck || BuildingDatabase.Get_CanConstructBuilding(dataEntry, shedStage);
		}

		public void Do_CheckUnlocked()
		{
			lockedObject.SetActive(!isUnlocked);

			// Moving locked rows to the last sibling places them after the unlocked rows once the
			// parent layout is built.
			if (!isUnlocked)
				transform.SetAsLastSibling();
		}

		public void Do_SetSelected(string typeID)
		{
			bool isSelected = dataEntry.typeID == typeID;

			// Any running circle animation is stopped first, so rapid reselection never has two
			// fill animations writing to the same image.
			if (selectionCircleRoutine != null)
				StopCoroutine(selectionCircleRoutine);

			selectionCircleRectT.gameObject.SetActive(isSelected);

			if (!isSelected)
				return;

			// The circle gets a random tilt between -30 and 30 degrees. Its fillAmount is then
			// driven by Coroutines.Lerp with an OutBack ease and a random 0.4–0.6 argument.
			selectionCircleRectT.localEulerAngles = new Vector3(0.0f, 0.0f, UnityEngine.Random.Range(-30.0f, 30.0f));
			selectionCircleRoutine = StartCoroutine(Coroutines.Lerp(
				l => selectionCircleImage.fillAmount = l,
				UnityEngine.Random.Range(0.4f, 0.6f),
				EaseType.OutBack));
		}

		// ##################
		// PRIVATE
		// ##################

		private void on_ButtonPressed()
		{
			// Passes the stored entry back to the shed's selection handler. Before Do_SetListing
			// the callback is null and nothing happens.
			onPressed?.Invoke(dataEntry);
		}
	}
}
