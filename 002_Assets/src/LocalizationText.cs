/*
 * Keeps a TextMeshPro label in step with the localization tables. It refreshes its text in Awake
 * and again whenever LocalizationManager raises onLocalizationLoaded, and it unsubscribes in
 * OnDestroy. The public setters change the stored locString and redraw at once.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class LocalizationText : MonoBehaviour
    {
        [SerializeField]
        private LocString locString;

        private TextMeshProUGUI _text;

        /// <summary>
        /// Looks up the component on first use and caches it, so the setters work even when called
        /// before Awake.
        /// </summary>
        private TextMeshProUGUI text
        {
            get
            {
                if (_text == null)
                {
                    _text = GetComponent<TextMeshProUGUI>();
                    if (_text == null)
                    {
                        Debug.LogError("No Text component found: " + gameObject.name);
                    }
                }
                return _text;
            }
        }

        public string LocalizationFileName
        {
            get
            {
                return locString.localizationFileName;
            }
        }
        public string Key
        {
            get
            {
                return locString.key;
            }
        }
        public string[] Parameters
        {
            get
            {
                return locString.parameters;
            }
        }

        void Awake()
        {
            LocalizationManager.onLocalizationLoaded.AddListener(do_SetText);
            do_SetText();
        }

        void OnDestroy()
        {
            LocalizationManager.onLocalizationLoaded.RemoveListener(do_SetText);
        }

        /// <summary>
        /// Copies the incoming values field by field into this component's own locString.
        /// </summary>
        public void Do_SetText(LocString locString)
        {
            this.locString.skipLoc = locString.skipLoc;
            this.locString.localizationFileName = locString.localizationFileName;
            this.locString.key = locString.key;
            this.locString.parameters = locString.parameters;
            do_SetText();
        }

        public void Do_SetParameter(string parameter, int parameterIndex)
        {
            // An index past the end of the array, or a null array, is ignored, and the text is not
            // redrawn.
            if (locString.parameters == null || parameterIndex >= locString.parameters.Length)
            {
                return;
            }
            locString.parameters[parameterIndex] = parameter;
            do_SetText();
        }

        public void Do_SetParameter(string parameter)
        {
            locString.parameters = new string[] { parameter };
            do_SetText();
        }

        /// <summary>
        /// Setting skipLoc makes later reload events show this text as given instead of treating it
        /// as a key.
        /// </summary>
        public void Do_SetRegularText(string text)
        {
            locString.skipLoc = true;
            locString.key = text;
            this.text.text = text;
        }

        public void Do_SetColor(Color color)
        {
            text.color = color;
        }

        /// <summary>
        /// Checks run in order: before any load the label is cleared, skipLoc shows the key
        /// verbatim, and an empty key leaves the label alone.
        /// </summary>
        void do_SetText()
        {
            if (!LocalizationManager.isLocalizationLoaded)
            {
                text.text = string.Empty;
                return;
            }
            else if (locString.skipLoc)
            {
                text.text = locString.key;
                return;
            }
            else if (string.IsNullOrEmpty(locString.key))
            {
                return;
            }
            var result = locString.Get_String();
            // An empty lookup result, such as a missing key, keeps whatever text the label showed
            // before.
            if (string.IsNullOrEmpty(result))
            {
                return;
            }
            text.text = result;
        }
    }
}
