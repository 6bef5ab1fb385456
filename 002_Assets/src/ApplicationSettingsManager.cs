/*
 * Holds serializable app settings: a frame-rate value and a full-screen mode stored as its enum
 * name, plus an empty manager component.
 */
using UnityEngine;

namespace SELTAVEL
{
    [System.Serializable]
    public class ApplicationSettings
    {
        public enum FullScreen
        {
            FullScreen,
            Windowed
        }

        public enum Quality
        {
            High, Medium, Low
        }

        [SerializeField] public int targetFramerateSetting;
        /// <summary>
        /// Stored as the enum member's name so the property can map it back by matching the text.
        /// </summary>
        [SerializeField] string fullScreenSettting;
        public FullScreen FullScreenSetting
        {
            // Walks the enum indices 0 to n-1, casts each to FullScreen and compares its name. An
            // unknown, null or empty string falls back to FullScreen.
            get
            {
                var values = System.Enum.GetNames(typeof(FullScreen));
                for (int i = 0; i < values.Length; i++)
                {
                    FullScreen selectionQuality = (FullScreen)i;

                    if (selectionQuality.ToString() == fullScreenSettting)
                    {
                        return selectionQuality;
                    }
                }

                return FullScreen.FullScreen;
            }
            set
            {
                fullScreenSettting = value.ToString();
            }
        }
    }

    public class ApplicationSettingsManager : MonoBehaviour
    {

    }
}
