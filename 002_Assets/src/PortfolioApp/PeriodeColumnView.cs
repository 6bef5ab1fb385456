/*
 * Fills one period column. Do_Setup writes the label into both texts and shows the locked or
 * unlocked marker depending on whether the period has started. It then replaces all lesson cards
 * with fresh prefab instances and scrolls back to the top. The cards list mirrors the cards
 * created there, and Do_ScrollLessonIntoView searches it to center a lesson by its id.
 */
using System.Collections.Generic;
using System.Linq;
using SELTAVEL.Curriculum;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL.PortfolioApp
{
    /// <summary>
    /// A single column in the periods overview, representing one leerperiode and its lessons.
    ///
    /// <see cref="Do_Setup"/> rebuilds every lesson card from the supplied <see cref="PeriodeModel"/>
    /// and toggles the "locked"/"unlocked" indicator.
    /// </summary>
    [SelectionBase()]
    public class PeriodeColumnView : View
    {
        [BoxGroup("References")]
        [SerializeField]
        [Required]
        private TextMeshProUGUI labelText1;

        [BoxGroup("References")]
        [SerializeField]
        [Required]
        private TextMeshProUGUI labelText2;

        [BoxGroup("References")]
        [SerializeField]
        [Required]
        private GameObject isLockedObject;

        [BoxGroup("References")]
        [SerializeField]
        [Required]
        private GameObject isUnlockedObject;

        [BoxGroup("References")]
        [SerializeField]
        [Required]
        private ScrollRect lessonsScrollRect;

        [BoxGroup("References")]
        [SerializeField]
        [Required]
        private VerticalLayoutGroup lessonsLayout;

        [BoxGroup("References")]
        [SerializeField]
        [Required]
        private LessonCardView lessonCardPrefab;

        /// <summary>
        /// Holds only the cards from the latest Do_Setup. Children destroyed there can linger in
        /// the hierarchy until the end of the frame, so this list, not the layout's children, is
        /// the current set.
        /// </summary>
        private readonly List<LessonCardView> cards = new List<LessonCardView>();

        /// <summary>Active lesson cards inside this column.</summary>
        public IReadOnlyList<LessonCardView> Cards => cards;

        /// <summary>
        /// Initialises the column for one leerperiode and all its lessons.
        /// </summary>
        public void Do_Setup(PeriodeModel periode, LessonsOverviewController controller, string highlightLesId)
        {
            labelText1.text = periode.Label;
            labelText2.text = periode.Label;

            isLockedObject.SetActive(!periode.Started);
            isUnlockedObject.SetActive(periode.Started);

            // Clear previous cards.
            foreach (Transform child in lessonsLayout.transform)
            {
                Destroy(child.gameObject);
            }
            cards.Clear();

            foreach (LesNode lesson in periode.Lessons)
            {
                LessonCardView card = Instantiate(lessonCardPrefab, lessonsLayout.transform);
                // Only a lesson whose AppIdentifier equals highlightLesId is flagged for
                // highlighting.
                card.Do_Setup(periode, lesson, periode.Started, lesson.AppIdentifier == highlightLesId, controller);
                cards.Add(card);
            }

            LayoutRebuilder.MarkLayoutForRebuild((RectTransform)lessonsLayout.transform);
            // A vertical position of 1 is the top, so every setup starts at the first lesson.
            lessonsScrollRect.verticalNormalizedPosition = 1f;
        }

        /// <summary>
        /// Scrolls this column so a specific lesson card is centered.
        /// </summary>
        public bool Do_ScrollLessonIntoView(string lesId)
        {
            LessonCardView targetCard = cards.FirstOrDefault(c => c.LesId == lesId);
            // Returns false only when no card has this id; every other path returns true, even
            // when nothing is scrolled.
            if (targetCard == null)
            {
                return false;
            }

            RectTransform content = lessonsScrollRect.content;
            RectTransform viewport = lessonsScrollRect.viewport;
            if (content == null || viewport == null)
            {
                return true;
            }

            float scrollDistance = content.rect.height - viewport.rect.height;
            // Content no taller than the viewport cannot scroll, so it is pinned at the top.
            if (scrollDistance <= 0f)
            {
                lessonsScrollRect.verticalNormalizedPosition = 1f;
                return true;
            }

            RectTransform cardRect = (RectTransform)targetCard.transform;
            // The card center's distance below the content pivot, minus half the viewport, is how
            // far the content must scroll to center it. Example: content 1000, viewport 400 and a
            // card center at y -500 give 500 - 200 = 300, and 300 / 600 sets the position to 0.5.
            // A card near the top gives a negative value, which is clamped to 0, so the position
            // is 1.
            float scrollOffsetInsideUnscaledViewport = -content.InverseTransformPoint(cardRect.TransformPoint(cardRect.rect.center)).y - (viewport.rect.height * 0.5f);
            lessonsScrollRect.verticalNormalizedPosition = 1f - Mathf.Clamp01(scrollOffsetInsideUnscaledViewport / scrollDistance);
            return true;
        }
    }
}
