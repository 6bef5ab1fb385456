/*
 * Shows a modal message window in one of two layouts, either a single okay button or a yes/no
 * pair, and then resizes it to fit the message. The static Show methods ask the WindowManager
 * singleton for a new Window_Popup and pass their arguments to the matching Do_SetWindow overload.
 * The shorter overloads fill in default button labels from the "Localization" file and then call
 * one of the two full overloads. Only the full overloads set button visibility and size the rect.
 * A button press closes the window first and then runs the callback that was stored for that
 * button.
 */
using System;
using MiriNor;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
	public class Window_Popup : Window
	{
		#region STATICS

		/// <summary>
		/// Localization file and keys used for the default button labels when the caller gives
		/// none.
		/// </summary>
		private const string defaultFile = "Localization";

		private const string defaultYes = "[YES]";
		private const string defaultNo = "[NO]";
		private const string defaultOkay = "[OK]";

		#endregion

		[Header("Popup"), SerializeField]
		private TextMeshProUGUI text;
		[SerializeField] private RectTransform textRectT, thisRectT;
		[SerializeField] private LocalizationText messageText;

		[SerializeField] private MH_Button yesButton;
		[SerializeField] private LocalizationText yesText;

		[SerializeField] private MH_Button noButton;
		[SerializeField] private LocalizationText noText;

		[SerializeField] private MH_Button okayButton;
		[SerializeField] private LocalizationText okayText;

		[SerializeField, Space]
		private string testText;

		/// <summary>
		/// Message height is clamped to the range minHeight to maxHeight, and the window is then
		/// made heightPadding taller than the message to leave room for the buttons.
		/// </summary>
		private const float heightPadding = 150.0f;
		private const float minHeight = 100.0f;
		private const float maxHeight = 900.0f;

		/// <summary>
		/// The okay button is wired to on_Yes, so onYesButton also holds the okay callback in the
		/// single-button layout.
		/// </summary>
		private Action onYesButton, onNoButton;

		// ##################
		// PUBLIC
		// ##################

		protected override void Awake()
		{
			base.Awake();

			yesButton.onInteracted.AddListener(on_Yes);
			noButton.onInteracted.AddListener(on_No);

			// The okay button shares the yes handler because the single-button setup stores its
			// callback in onYesButton.
			okayButton.onInteracted.AddListener(on_Yes);
		}

		public void Do_SetWindowNoButtons(LocString message)
		{
			Do_SetWindow(message);
			// The okay layout is fully set up first and only then is its button hidden, which
			// leaves a message with no button at all.
			okayButton.gameObject.SetActive(false);
		}

		public void Do_SetWindow(string text)
		{
			// Sets up the okay layout with a null LocString, then writes the raw string straight
			// into the message's TextMeshProUGUI. This order is needed because the LocString call
			// would otherwise overwrite the text.
			Do_SetWindow(LocString.Null);

			messageText.GetComponent<TextMeshProUGUI>().text = text;
		}

		public void Do_SetWindow(LocString message)
		{
			Do_SetWindow(message, null);
		}

		public void Do_SetWindow(LocString message, Action onOkayButton)
		{
			Do_SetWindow(message, new LocString(defaultFile, defaultOkay), onOkayButton);
		}

		public void Do_SetWindow(LocString message, LocString okayButtonText, Action onOkayButton)
		{
			messageText.Do_SetText(message);

			// Replaces any callback left over from an earlier setup. A null callback makes the
			// okay press only close the window.
			onYesButton = onOkayButton;

			okayButton.gameObject.SetActive(true);
			okayText.Do_SetText(okayButtonText);

			yesButton.gameObject.SetActive(false);
			noButton.gameObject.SetActive(false);

			// Runs last so the size is measured after the message text has been set.
			do_BuildRect();
		}

		public void Do_SetWindow(LocString message, Action onYesButton, Action onNoButton)
		{
			Do_SetWindow(message, new LocString(defaultFile, defaultYes), onYesButton, new LocString(defaultFile, defaultNo), onNoButton);
		}

		public void Do_SetWindow(LocString message, LocString yesButtonText, Action onYesButton, LocString noButtonText, Action onNoButton)
		{
			messageText.Do_SetText(message);

			// Both callbacks are overwritten, so a yes/no setup never keeps callbacks from an
			// earlier okay setup.
			this.onYesButton = onYesButton;
			this.onNoButton = onNoButton;

			yesButton.gameObject.SetActive(true);
			yesText.Do_SetText(yesButtonText);

			noButton.gameObject.SetActive(true);
			noText.Do_SetText(noButtonText);

			okayButton.gameObject.SetActive(false);

			do_BuildRect();
		}

		// ##################
		// TEST
		// ##################

		[Button("Test")]
		protected void do_Test()
		{
			Do_SetWindow(LocString.SKIP(testText.Replace("/r", "")));
		}

		// ##################
		// PRIVATE
		// ##################

		private void do_BuildRect()
		{
			// Reads the preferred height of the text component. Example: a preferred height of 40
			// clamps to 100, giving a window height of 250, while 1200 clamps to 900, giving 1050.
			// Only the y size changes and both widths are kept.
			float height = text.preferredHeight;

			height = Mathf.Clamp(height, minHeight, maxHeight);

			textRectT.sizeDelta = new Vector2(textRectT.sizeDelta.x, height);
			thisRectT.sizeDelta = new Vector2(thisRectT.sizeDelta.x, height + heightPadding);
		}

		private void on_Yes()
		{
			// Closes before invoking, so the callback runs after this popup has been dismissed.
			do_Close();

			onYesButton?.Invoke();
		}

		private void on_No()
		{
			do_Close();

			onNoButton?.Invoke();
		}

		// ##################
		// STATIC
		// ##################

		public static Window_Popup Show(LocString message, bool destroyCurrentWindow = false)
		{
			var win = Singleton<WindowManager>.Instance.Do_AddWindow<Window_Popup>(destroyCurrentWindow);
			// The null callback selects the okay-only overload, so the okay button just closes the
			// window.
			win.Do_SetWindow(message, null);

			return win;
		}

		public static Window_Popup Show(LocString message, Action onOkayButton, bool destroyCurrentWindow = false)
		{
			var win = Singleton<WindowManager>.Instance.Do_AddWindow<Window_Popup>(destroyCurrentWindow);
			win.Do_SetWindow(message, onOkayButton);

			return win;
		}


		public static Window_Popup Show(LocString message, Action onYesButton, Action onNoButton, bool destroyCurrentWindow = false)
		{
			var win = Singleton<WindowManager>.Instance.Do_AddWindow<Window_Popup>(destroyCurrentWindow);
			win.Do_SetWindow(message, onYesButton, onNoButton);

			return win;
		}

		public static Window_Popup Show(LocString message, LocString yesButtonText, Action onYesButton, LocString noButtonText, Action onNoButton, bool destroyCurrentWindow = false)
		{
			var win = Singleton<WindowManager>.Instance.Do_AddWindow<Window_Popup>(destroyCurrentWindow);
			win.Do_SetWindow(message, yesButtonText, onYesButton, noButtonText, onNoButton);

			return win;
		}
	}
}
