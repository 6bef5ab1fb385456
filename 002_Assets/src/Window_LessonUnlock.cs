/*
 * Window with a title, a description, one badge out of a set and a continue button that closes it.
 * Sizing runs in order: the description box takes the text height, the layout is rebuilt, then the
 * window takes the layout height.
 */
using MiriNor;
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_LessonUnlock : Window
    {
        [Header("Lesson unlock")]
        [SerializeField] private LocalizationText titleText;
        [SerializeField] private LocalizationText descriptionText;
        [SerializeField] private TextMeshProUGUI descriptionTextTmp;
        [SerializeField] private RectTransform descriptionTextRectT;
        [SerializeField] private SimpleLayout layout;
        [SerializeField] private RectTransform windowRectT;
        [SerializeField] private GameObject[] badges;
        [SerializeField] private MH_Button continueButton;

        private bool isContinuePressed;

        // ================================================================================================================

        protected override void Awake()
        {
            base.Awake();
            continueButton.onInteracted.AddListener(on_ContinueButton);
        }

        // ================================================================================================================

        private void do_SetBadge(string badgeKey)
        {
            bool hit = false;

            foreach (var badge in badges)
            {
                // Only the first badge whose GameObject name equals the key is shown. Every other
                // badge, including later ones with the same name, is hidden, and no match hides
                // them all.
                if (!hit && badge.name == badgeKey)
                {
                    badge.SetActive(true);
                    hit = true;
                }
                else
                {
                    badge.SetActive(false);
                }
            }
        }

        private void do_BuildLayout()
        {
            // Adds 32 to the text's preferred height here and 100 to the layout height below; the
            // layout is rebuilt in between so the window reads its new height.
            descriptionTextRectT.sizeDelta = new Vector2(descriptionTextRectT.sizeDelta.x, descriptionTextTmp.preferredHeight + 32);
            layout.BuildLayout();
            windowRectT.sizeDelta = new Vector2(windowRectT.sizeDelta.x, layout.RectTransform.sizeDelta.y + 100);
        }

        // ================================================================================================================

        private void on_ContinueButton()
        {
            isContinuePressed = true;
            // Input is disabled before closing so further presses are ignored.
            continueButton.Do_SetInputEnabled(false, false);

            do_Close();
        }
    }
}
