/*
 * Shows a portfolio item's evidence: a notes field and up to four screenshot tiles in a layout,
 * followed by an add button. Finishing a notes edit raises savePortfolioItem. To add a screenshot,
 * on_AddScreenshot closes all windows, captures the picture, caches it and reopens the computer's
 * Portfolio program. Do_AddNewScreenshot then asks for a name, uploads a PNG and adds a tile once
 * the upload succeeds. isEditable decides whether the add button, the action buttons and the notes
 * field can be used; Do_SetIsEditable changes it.
 */
using System.Collections.Generic;
using System.Linq;
using Telrevia.DataCraft.Api.Models;
using Telrevia.DataCraft.Lib;
using Telrevia.DataCraft.Lib.Models;
using Telrevia.DataCraft.Unity;
using Telrevia.Unity.Auth;
using MiriNor;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SELTAVEL.PortfolioApp {
	public class BewijslastView : View {
		//--------------------------------------------------------------------------------

		[BoxGroup("References")]
		[SerializeField]
		[Required]
		public PortfolioRoundsBar RoundsBar;

		[BoxGroup("References")]
		[SerializeField]
		[Required]
		TMP_InputField NotesTextField;

		[BoxGroup("References")]
		[SerializeField]
		[Required]
		MH_Button SaveButton;

		[BoxGroup("References")]
		[SerializeField]
		[Required]
		MH_Button TurnInButton;

		[BoxGroup("References")]
		[SerializeField]
		[Required]
		MH_Button EditNotesButton;

		[SerializeField] PortfolioController portfolioController;

		/// <summary>
		/// Raised on every end of a notes edit; its listeners are wired in the inspector.
		/// </summary>
		[SerializeField] UnityEvent savePortfolioItem = new UnityEvent();

		[SerializeField] PortfolioPopup_EditScreenshot popupEditScreenshot;

		[SerializeField] MH_Button addScreenshotButton;

		[SerializeField] ScreenshotArea screenshotAreaPrefab;
		[SerializeField] SimpleLayout screenshotLayout;

		/// <summary>
		/// Tiles in the order they were added; the add button uses its count to stop at four.
		/// </summary>
		List<ScreenshotArea> screenshotAreas = new List<ScreenshotArea>();

		bool isEditable = true;

		//--------------------------------------------------------------------------------

		void Awake() {
			NotesTextField.interactable = Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor;
			// onEndEdit passes the text, but on_EndEdit ignores it and saves the whole item each
			// time, even if the text did not change.
			NotesTextField.onEndEdit.AddListener(on_EndEdit);
			addScreenshotButton.onInteracted.AddListener(on_AddScreenshot);
		}

		public void ClearAllScreenshotAreas() {
			foreach (var screenshotArea in screenshotAreas) {
				// Destroy only takes effect at the end of the frame, so the tile is deactivated
				// first to hide it at once.
				var component = screenshotArea as Component;
				component.gameObject.SetActive(false);
				Destroy(component.gameObject);
			}
			screenshotAreas.Clear();
			addScreenshotButton.gameObject.SetActive(true);
			screenshotLayout.BuildLayout();
		}

		public void ToggleEditTextfield() {
			// While the view is not editable, the toggle does nothing.
			if (!isEditable) {
				return;
			}
			NotesTextField.interactable = !NotesTextField.interactable;
		}

		public string Get_Note() {
			return NotesTextField.text;
		}

		//--------------------------------------------------------------------------------

		public void Do_Initialize() {
			NotesTextField.interactable = Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor; // NotesTextField kan alleen input hebben als het platform PC is.
			popupEditScreenshot.gameObject.SetActive(false);
			addScreenshotButton.gameObject.SetActive(isEditable);
			screenshotLayout.BuildLayout();
		}

		public void Do_SetIsEditable(bool isEditable) {
			this.isEditable = isEditable;
			addScreenshotButton.gameObject.SetActive(isEditable);
			addScreenshotButton.transform.gameObject.SetActive(isEditable);
			screenshotLayout.BuildLayout();
			SaveButton.Do_SetInputEnabled(isEditable);
			TurnInButton.Do_SetInputEnabled(isEditable);
			EditNotesButton.Do_SetInputEnabled(isEditable);
			NotesTextField.interactable = isEditable;
		}

		public void Do_SetNote(string note) {
			NotesTextField.text = note;
		}

		public void Do_AddScreenshot(Texture2D screenshot, string screenshotName) {
			Do_AddScreenshot(screenshot, screenshotName, null);
		}

		public void Do_AddScreenshot(Texture2D screenshot, string screenshotName, DataCraftFile dataCraftFile) {
			var screenshotArea = Instantiate(screenshotAreaPrefab, screenshotLayout.RectTransform);
			screenshotAreas.Add(screenshotArea);

			// The callback captures this exact tile, so pressing it opens the edit popup for that
			// screenshot.
			screenshotArea.Do_SetScreenshot(screenshot, screenshotName, dataCraftFile, () => on_ScreenshotPressed(screenshotArea));

			// Moves the add button to the end so it always follows the newest tile.
			addScreenshotButton.transform.SetAsLastSibling();
			// With 3 tiles and the view editable the button stays visible; at 4 tiles, or when not
			// editable, it is hidden.
			addScreenshotButton.gameObject.SetActive(screenshotAreas.Count < 4 && isEditable);
			screenshotLayout.BuildLayout();
		}

		/// <summary>
		/// Opens the naming popup with an empty name and waits one frame at a time until it is
		/// confirmed or cancelled. It returns true on confirm and false on cancel. The upload
		/// starts on confirm but is not awaited, so the tile appears later from the upload's
		/// success callback.
		/// </summary>
		public async Awaitable<bool> Do_AddNewScreenshot(PortfolioItemNode portfolioItemNode, Texture2D screenshot) {
			bool isPopupDone = false;
			bool hasSavedScreenshot = false;

			// The first callback confirms with the entered name; the second cancels.
			popupEditScreenshot.Do_SetPopup(screenshot, string.Empty, (screenshotName) => {
				var data = screenshot.EncodeToPNG();
				// A name such as "Grafiek" is stored as "Grafiek.png" in the item's
				// "BewijsBestanden" list. The new tile is linked to the last entry of that list
				// after the upload.
				portfolioItemNode.UploadNewFileInList("BewijsBestanden", data, $"{screenshotName}.png", () => { Debug.Log("Screenshot uploaded!"); Do_AddScreenshot(screenshot, screenshotName, portfolioItemNode.BewijsBestanden.Last()); }, (error) => Debug.LogError(error), (progress) => { });
				isPopupDone = true;
				hasSavedScreenshot = true;
			}, () => {
				isPopupDone = true;
				hasSavedScreenshot = false;
			});

			// Polls once per frame, because the popup reports only through callbacks.
			while (!isPopupDone) {
				await Awaitable.NextFrameAsync();
			}

			return hasSavedScreenshot;
		}

		//--------------------------------------------------------------------------------

		void on_EndEdit(string text) {
			savePortfolioItem.Invoke();
		}

		void on_AddScreenshot() {
			void on_ScreenshotTaken(Texture2D screenshot) {
				// Stores the capture under the key "portfolio_pic" before the Portfolio program is
				// reopened.
				ImageCache.Do_CacheImage("portfolio_pic", screenshot);
				Window_Computer.Do_OpenComputer(ComputerProgram.Portfolio);
			}

			// Windows are closed first and the capture is taken only afterwards; reopening happens
			// in the capture callback.
			Singleton<WindowManager>.Instance.Do_CloseAll();
			Singleton<ScreenshotCamera>.Instance.Do_TakePortfolioScreenshot(on_ScreenshotTaken);
		}

		void on_ScreenshotPressed(ScreenshotArea screenshotArea) {
			void on_NameEntered(string screenshotName) {
				Debug.LogError("Ehm.. hoe pas ik de naam aan?");
			}

			// Only tiles backed by an uploaded DataCraftFile can be deleted. The server delete is
			// awaited before the tile leaves the list and is destroyed, and then the add button is
			// shown again if there is room.
			async void on_DeleteScreenshot() {
				if (screenshotArea.dataCraftFile == null) {
					return;
				}
				await portfolioController.Do_DeleteScreenshot(screenshotArea.dataCraftFile);
				screenshotAreas.Remove(screenshotArea);
				screenshotArea.gameObject.SetActive(false);
				Destroy(screenshotArea.gameObject);
				addScreenshotButton.gameObject.SetActive(screenshotAreas.Count < 4 && isEditable);
				screenshotLayout.BuildLayout();
			}

			// The popup opens with the current name. Its second callback, which
			// Do_AddNewScreenshot treats as cancel, deletes the screenshot here.
			popupEditScreenshot.Do_SetPopup(screenshotArea.screenshot, screenshotArea.screenshotName, on_NameEntered, on_DeleteScreenshot);
		}
	}
}
