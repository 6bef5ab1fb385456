/*
 * Fills a lesson detail panel. SetLessonContent copies the theme, title, subtitle and body strings
 * into their text components and clears the XP pill's label. Two further methods relabel the
 * start-lesson button and switch its input on or off.
 */
using MiriNor;
using TMPro;
using UnityEngine;
using NaughtyAttributes;

namespace SELTAVEL.PortfolioApp
{
    public class LessonContentView : View
    {
        [SerializeField] private GameObject TEST;

        [BoxGroup("References")]
        [SerializeField, Required] private TextMeshProUGUI theme;
        [BoxGroup("References")]
        [SerializeField, Required] private TextMeshProUGUI title;
        [BoxGroup("References")]
        [SerializeField, Required] private TextMeshProUGUI subtitle;
        [BoxGroup("References")] 
        [SerializeField, Required] private Pill xpPill;
        [BoxGroup("References")]
        [SerializeField, Required] public Pill requiredLessonPill;
        [BoxGroup("References")]
        [SerializeField, Required] private TextMeshProUGUI content;
        [BoxGroup("References")]
        [SerializeField, Required] private MH_Button startLessonButton;

        public void SetLessonContent(string themeText, string titleText, string subtitleText, int xp, string contentText)
        {
            theme.text = themeText;
            title.text = titleText;
            subtitle.text = subtitleText;
            xpPill.LabelText = string.Empty;
            content.text = contentText;
        }

        public void SetLessonStartButtonText(string buttonText)
        {
            // Writes to the first TextMeshProUGUI found on the button or in its children, so the
            // label must be the first text component in the button's hierarchy.
            startLessonButton.GetComponentInChildren<TextMeshProUGUI>().text = buttonText;
        }

        public void SetLessonStartButtonActive(bool isActive)
        {
            startLessonButton.Do_SetInputEnabled(isActive);
        }
    }
}
