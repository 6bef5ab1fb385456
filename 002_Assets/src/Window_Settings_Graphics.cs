/*
 * Lets the player choose the display mode from the graphics settings. Each time the window is
 * shown it reads the current Screen.fullScreenMode into a toggle, a slider and a label. A windowed
 * toggle and a four-step slider then each write a new mode back to Screen.
 */
using MiriNor;
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
	public class Window_Settings_Graphics : Window
	{
		[SerializeField]
		private MH_Toggle windowedToggle;

		[SerializeField]
		private MH_Slider windowedSlider;
		[SerializeField]
		private TextMeshProUGUI windowedText;

		/// <summary>
		/// Unity's FullScreenMode has four values, 0 to 3, so the slider's 0–1 range is scaled by 3
		/// to reach an enum index.
		/// </summary>
		private const float maxOptionIndex = 3.0f;

		protected override void Awake()
		{
			base.Awake();

			windowedToggle.onToggled.AddListener(on_WindowedToggled);
			windowedSlider.onSlideValue.AddListener(on_WindowedSlider);
		}

		public override void Do_ShowWindow(bool delay, bool animateFromUp)
		{
			base.Do_ShowWindow(delay, animateFromUp);

			// The toggle shows as selected only when the current mode is MaximizedWindow.
			windowedToggle.Do_SetSelected(Screen.fullScreenMode == FullScreenMode.MaximizedWindow, true, false);
			windowedToggle.Do_SetInputEnabled(true);

			int index = (int)Screen.fullScreenMode;
			// Example: mode Windowed (3) gives a slider position of 1.0, and FullScreenWindow (1)
			// gives about 0.33.
			windowedSlider.Do_SetNormalizedValue((float)index / maxOptionIndex);
			windowedText.text = Screen.fullScreenMode.ToString();
		}

		private async void on_WindowedToggled(bool isWindowed)
		{
			if (isWindowed)
			{
				windowedText.text = "Windowed";

				Screen.fullScreen = true;
				Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen;

				// Passes through ExclusiveFullScreen and waits five frames before switching to the
				// target mode. Both branches use the same sequence.
				for (int i = 0; i < 5; i++)
					await Awaitable.NextFrameAsync();

				Screen.fullScreen = false;
				Screen.fullScreenMode = FullScreenMode.Windowed;

				var info = Screen.mainWindowDisplayInfo;
				// After switching to windowed, the main window is moved to position (0,0) on its
				// current display.
				await Screen.MoveMainWindowTo(ref info, Vector2Int.zero);
			}
			else
			{
				windowedText.text = "Full screen";

				Screen.fullScreen = true;
				Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen;

				for (int i = 0; i < 5; i++)
					await Awaitable.NextFrameAsync();

				Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
			}
		}

		private void on_WindowedSlider(float value)
		{
			// Example: a slider value of 0.4 gives 1.2, which rounds to 1 (FullScreenWindow), and
			// a value of 0.9 gives 2.7, which rounds to 3 (Windowed).
			Screen.fullScreenMode = (FullScreenMode)Mathf.RoundToInt(value * maxOptionIndex);
			windowedText.text = Screen.fullScreenMode.ToString();
		}
	}
}
