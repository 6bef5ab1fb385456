/*
 * Shows a screenshot in a frame and keeps it, with its name and an optional DataCraftFile, for
 * callers to read back. Pressing the button invokes the callback given to the latest
 * Do_SetScreenshot.
 */
using Telrevia.DataCraft.Lib;
using Telrevia.DataCraft.Lib.Models;
using MiriNor;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL.PortfolioApp
{
    public class ScreenshotArea : MonoBehaviour
    {
        [SerializeField] private RawImage frameImage;
        [SerializeField] private MH_Button button;
        private Action onPressed;

        public Texture2D screenshot { get; private set; }
        public string screenshotName { get; private set; }
        public DataCraftFile dataCraftFile { get; private set; }

        private void Awake()
        {
            // Subscribed once, so the target callback can be swapped later without re-subscribing.
            button.onInteracted.AddListener(on_ButtonPressed);
        }

        public void Do_SetScreenshot(Texture2D screenshot, string screenshotName, Action onPressed)
        {
            // Screenshots set through this overload carry no DataCraftFile.
            Do_SetScreenshot(screenshot, screenshotName, null, onPressed);
        }

        public void Do_SetScreenshot(Texture2D screenshot, string screenshotName, DataCraftFile dataCraftFile, Action onPressed)
        {
            this.screenshot = screenshot;
            this.screenshotName = screenshotName;
            this.dataCraftFile = dataCraftFile;
            this.onPressed = onPressed;

            frameImage.texture = screenshot;
        }

        private void on_ButtonPressed()
        {
            // Nothing happens until a callback has been set.
            onPressed?.Invoke();
        }
    }
}
