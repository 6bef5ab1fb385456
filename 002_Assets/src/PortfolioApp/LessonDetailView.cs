/*
 * Fills a lesson detail page from a LessonModel and asks the owning LessonsOverviewController for
 * the lesson's status, status colors and lock state. Do_Show is the entry point: it stores the
 * controller and the lesson id, then runs the header, body, notice and navigation steps in turn.
 * The button handlers registered in Awake read the stored controller and lesson id when pressed,
 * so they act on whichever lesson was shown last. A null model hides the content and shows a
 * notice in its place.
 */
using System.Collections.Generic;
using System.Linq;
using SELTAVEL.Curriculum;
using MiriNor;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL.PortfolioApp
{
    [SelectionBase]
    public class LessonDetailView : View
    {
        [BoxGroup("Navigation")]
        [SerializeField][Required] private MH_ButtonColored backButton;
        [BoxGroup("Navigation")]
        [SerializeField][Required] private MH_ButtonColored previousButton;
        [BoxGroup("Navigation")]
        [SerializeField][Required] private MH_ButtonColored nextButton;
        [BoxGroup("Navigation")]
        [SerializeField][Required] private TextMeshProUGUI navigationLabelText;

        [BoxGroup("Header")]
        [SerializeField][Required] private HorizontalLayoutGroup headerLayout;
        [BoxGroup("Header")]
        [SerializeField][Required] private Pill indexPill;
        [BoxGroup("Header")]
        [SerializeField][Required] private Pill themePill;
        [BoxGroup("Header")]
        [SerializeField][Required] private TextPill statusPill;
        [BoxGroup("Body")]
        [SerializeField][Required] private TextMeshProUGUI titleText;
        [BoxGroup("Body")]
        [SerializeField][Required] private TextMeshProUGUI shortDescriptionText;
        [BoxGroup("Body")]
        [SerializeField][Required] private TextMeshProUGUI descriptionText;
        [BoxGroup("Aside")]
        [SerializeField][Required] private TextMeshProUGUI talentPointsText;
        [BoxGroup("Notice")]
        [SerializeField][Required] private GameObject noticeContainer;
        [BoxGroup("Notice")]
        [SerializeField][Required] private TextMeshProUGUI noticeText;
        [BoxGroup("Phases")]
        [SerializeField][Required] private GameObject contentContainer;
        [BoxGroup("Phases")]
        [SerializeField][Required] private GameObject loadingContainer;

        [SerializeField] private MH_Interactable openPortfolioButton;

        private LessonsOverviewController controller;
        private string lesId;

        private void Awake()
        {
            // Drops listeners added earlier at runtime before this view adds its own handler, and
            // the same is done for the other two navigation buttons.
            backButton.onInteracted.RemoveAllListeners();
            backButton.onInteracted.AddListener(() =>
            {
                // Until Do_Show has supplied a controller, the null-conditional call turns a press
                // into a no-op.
                controller?.Do_GoToPicker();
            });

            previousButton.onInteracted.RemoveAllListeners();
            previousButton.onInteracted.AddListener(() =>
            {
                // Passes the stored lesson id with a direction of -1 for the previous lesson and
                // +1 for the next one.
                controller?.Do_GoToSibling(lesId, -1);
            });

            nextButton.onInteracted.RemoveAllListeners();
            nextButton.onInteracted.AddListener(() =>
            {
                controller?.Do_GoToSibling(lesId, 1);
            });

            openPortfolioButton.onInteracted.AddListener(do_OpenPortfolio);
        }

        public void Do_Show(LessonModel model, LessonsOverviewController overviewController)
        {
            controller = overviewController;

            // A null model gets a notice, hidden content and disabled navigation, with lesId
            // cleared so the navigation buttons carry no stale id.
            if (model == null)
            {
                lesId = null;
                contentContainer.SetActive(false);
                loadingContainer.SetActive(false);

                do_SetNotice("Deze les bestaat niet (meer) in jouw leerlijn.");
                do_SetNavigation(null);
                return;
            }

            // lesId has to be set before the steps below: the header queries the controller by it,
            // and the navigation step searches the periode for it.
            lesId = model.Les.AppIdentifier;
            loadingContainer.SetActive(false);
            contentContainer.SetActive(true);

            do_SetHeader(model);
            do_SetBody(model);
            do_SetNotice(get_NoticeFor(model));
            do_SetNavigation(model);
        }

        private void do_SetHeader(LessonModel model)
        {
            // A negative index hides the pill. An index of 3 shows "Les 3".
            bool hasIndex = model.Les.Index >= 0;
            indexPill.gameObject.SetActive(hasIndex);
            if (hasIndex)
            {
                indexPill.LabelText = $"Les {model.Les.Index}";
            }
            bool hasTheme = !string.IsNullOrEmpty(model.Les.Theme);
            themePill.gameObject.SetActive(hasTheme);
            if (hasTheme)
            {
                themePill.LabelText = model.Les.Theme;
            }
            // Status label and colors come from the controller by lesson id rather than from the
            // model.
            LessonStatus status = controller.Get_Status(lesId);
            StatusViewColorPair colors = controller.Get_StatusColors(lesId);
            statusPill.Do_Setup(controller.Get_StatusLabel(status), null, colors.BackgroundColor, colors.TextColor);

            // Pill visibility and label widths may have changed, so the header layout is queued
            // for a rebuild.
            LayoutRebuilder.MarkLayoutForRebuild((RectTransform)headerLayout.transform);
        }

        private void do_SetBody(LessonModel model)
        {
            titleText.text = model.Les.Title;

            // Empty or null descriptions hide their text objects rather than showing blank space.
            bool hasShortDescription = !string.IsNullOrEmpty(model.Les.ShortDescription);
            shortDescriptionText.gameObject.SetActive(hasShortDescription);
            if (hasShortDescription)
            {
                shortDescriptionText.text = model.Les.ShortDescription;
            }

            bool hasDescription = !string.IsNullOrEmpty(model.Les.Description);
            descriptionText.gameObject.SetActive(hasDescription);
            if (hasDescription)
            {
                descriptionText.text = model.Les.Description;
            }

            talentPointsText.text = model.Les.TalentPoints.ToString();
        }

        /// <summary>
        /// Returns the first matching notice in priority order: no periode, periode not started,
        /// unmet lesson requirements, teacher lock. It returns null when none applies, and
        /// do_SetNotice then hides the notice. A teacher lock is only reported when no requirement
        /// lock applies.
        /// </summary>
        private string get_NoticeFor(LessonModel model)
        {
            if (model.Periode == null)
            {
                return "Deze les hoort niet bij de leerlijn van deze groep.";
            }

            if (!model.PeriodeStarted)
            {
                return "Deze periode is nog niet gestart — je kunt deze les nog niet starten.";
            }

            if (controller.Get_IsLockedByRequirementsStrict(model.Les))
            {
                string notice = "Er zijn nog lessen die je eerst moet afronden.";
                // Required indexes [2, 5] append " Voltooi eerst Les 2, Les 5." to the base text.
                // A null or empty list keeps the base text only.
                List<int> requiredIndexes = model.Lock.RequiredLessonIndexes;
                if (requiredIndexes != null && requiredIndexes.Count > 0)
                {
                    notice += $" Voltooi eerst {string.Join(", ", requiredIndexes.Select(index => $"Les {index}"))}.";
                }

                return notice;
            }

            if (controller.Get_IsLockedByTeacher(model.Les))
            {
                return "Deze les is vergrendeld door de docent.";
            }

            return null;
        }

        private void do_SetNotice(string notice)
        {
            bool hasNotice = !string.IsNullOrEmpty(notice);
            noticeContainer.SetActive(hasNotice);
            if (hasNotice)
            {
                noticeText.text = notice;
            }
        }

        private void do_SetNavigation(LessonModel model)
        {
            // The null-conditional covers both a missing model and a lesson with no periode. In
            // either case the label is cleared and both buttons are disabled.
            if (model?.Periode == null)
            {
                navigationLabelText.text = string.Empty;
                previousButton.Do_SetInputEnabled(false);
                nextButton.Do_SetInputEnabled(false);
                return;
            }

            List<LesNode> lessons = model.Periode.Lessons;
            // Position is found by matching AppIdentifier within the periode's lesson list, not
            // from Les.Index.
            int currentIndex = lessons.FindIndex(lesson => lesson.AppIdentifier == lesId);

            // With 5 lessons and the lesson at position 0, the label reads "<periode> · Les 1 van
            // 5". Previous is disabled and next is enabled; at position 4 next is disabled
            // instead. When the lesson is not found (-1), only the periode label shows and both
            // buttons are disabled.
            navigationLabelText.text = currentIndex == -1
                ? model.Periode.Label
                : $"{model.Periode.Label} · Les {currentIndex + 1} van {lessons.Count}";

            previousButton.Do_SetInputEnabled(currentIndex > 0);
            nextButton.Do_SetInputEnabled(currentIndex != -1 && currentIndex < lessons.Count - 1);
        }

        private void do_OpenPortfolio()
        {
            Application.OpenURL("https://portfolio.learning-platform.example/");
        }
    }
}
