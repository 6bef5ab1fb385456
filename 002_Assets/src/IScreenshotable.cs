/*
 * Contract for objects that supply a ScreenshotOption.
 */
using UnityEngine;

namespace SELTAVEL
{
    public interface IScreenshotable
    {
        // Screenhot option
        public ScreenshotOption Get_ScreenshotOption();
    }
}
