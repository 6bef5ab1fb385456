/*
 * Builds and scrolls a horizontal strip of periode columns, each holding lesson cards, and shows a
 * message instead of the strip when there is nothing to list. Do_Build recreates the columns and
 * records, for each lesson id, its card transform and owning column. Do_ScrollToLesson uses those
 * maps to center a card, and every scroll path ends by refreshing the left and right chevrons.
 * Do_BuildTEMP is a separate path that fills a grid with cards for started lessons only, using the
 * serialized controller. The chevrons scroll in fixed pixel steps, which are converted into the
 * ScrollRect's 0–1 horizontal position.
 */
using System.Collections.Generic;
using SELTAVEL.Curriculum;
using MiriNor;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL.PortfolioApp
{
    /// <summary>Lesson picker: a horizontally scrolling strip of periode columns
    /// (<see cref="PeriodeColumnView"/>) with one card per lesson.</summary>
    [SelectionBase]
    public class LessonSelectionView : View
    {
        [BoxGroup("References")]
        [SerializeField][Required] private ScrollRect scrollRect;
        [BoxGroup("References")]
        [SerializeField][Required] private HorizontalLayoutGroup columnsLayout;
        [BoxGroup("References")]
        [SerializeField][Required] private PeriodeColumnView periodeColumnPrefab;
        [BoxGroup("References")]
        [SerializeField][Required] private GameObject legendContainer;
        [BoxGroup("References")]
        [SerializeField][Required] private GameObject messageContainer;
        [BoxGroup("References")]
        [SerializeField][Required] private TextMeshProUGUI messageText;

        [BoxGroup("References")]
        [SerializeField][Required] private MH_ButtonColored scrollLeftButton;
        [BoxGroup("References")]
        [SerializeField][Required] private MH_ButtonColored scrollRightButton;

        /// <summary>
        /// Pixel distance moved per chevron press. It is divided by the current overflow width to
        /// get a normalized step.
        /// </summary>
        [BoxGroup("Properties")]
        [SerializeField] private float scrollStepPixels = 320f;

        [SerializeField] private MH_Interactable portfolioButton;

        [SerializeField] private LessonCardView lessonCardPrefabTEMP;
        [SerializeField] private SimpleGridLayoutGroup lessonCardLayoutTEMP;
        [SerializeField] private LessonsOverviewController overviewControllerTEMP;

        private ContentSizeFitter contentFitter;
        private List<LessonCardView> lessonCards = new List<LessonCardView>();
        /// <summary>
        /// Filled by Do_Build and read by Do_ScrollToLesson. A lesson id that appears twice keeps
        /// the card and column written last.
        /// </summary>
        readonly Dictionary<string, RectTransform> cardsByLesId = new Dictionary<string, RectTransform>();
        readonly Dictionary<string, PeriodeColumnView> columnsByLesId = new Dictionary<string, PeriodeColumnView>();
        /// <summary>
        /// Starts at -1, so it cannot match a real viewport width on the first check.
        /// </summary>
        float fittedViewportWidth = -1f;

        private void Awake()
        {
            scrollLeftButton.onInteracted.RemoveAllListeners();
            scrollLeftButton.onInteracted.AddListener(() =>
            {
                do_Scroll(-scrollStepPixels);
            });

            scrollRightButton.onInteracted.RemoveAllListeners();
            scrollRightButton.onInteracted.AddListener(() =>
            {
                do_Scroll(scrollStepPixels);
            });

            // Refreshes chevrons on any scroll change, including drags and code that sets the
            // normalized position.
            scrollRect.onValueChanged.AddListener((_) => do_UpdateScrollAffordances());

            portfolioButton.onInteracted.AddListener(do_OpenPortfolio);
        }

        private void OnEnable()
        {
        }

        private void LateUpdate()
        {
            // Skips the width check while the ScrollRect has no viewport assigned.
            if (scrollRect.viewport == null)
            {
                return;
            }

            if (!Mathf.Approximately(scrollRect.viewport.rect.width, fittedViewportWidth))
            {
                do_ApplyContentFit();
            }
        }

        public void Do_Build(IReadOnlyList<PeriodeModel> periodes, LessonsOverviewController controller)
        {
            messageContainer.SetActive(false);
            legendContainer.SetActive(true);
            scrollRect.gameObject.SetActive(true);

            // Destroy is deferred to the end of the frame, so the old columns remain children
            // until then.
            foreach (Transform child in columnsLayout.transform)
            {
                Destroy(child.gameObject);
            }
            cardsByLesId.Clear();
            columnsByLesId.Clear();

            // Fetched once and handed to every column.
            string lastStartedLessonId = controller.Get_LastStartedLessonId();
            foreach (PeriodeModel periode in periodes)
            {
                PeriodeColumnView column = Instantiate(periodeColumnPrefab, columnsLayout.transform);
                column.Do_Setup(periode, controller, lastStartedLessonId);

                // Each card's lesson id is mapped to its transform and its column for later
                // scroll-to-lesson lookups.
                foreach (LessonCardView card in column.Cards)
                {
                    cardsByLesId[card.LesId] = (RectTransform)card.transform;
                    columnsByLesId[card.LesId] = column;
                }
            }

            do_ApplyContentFit();
        }

        /// <summary>Temporary grid of cards for the started lessons.</summary>
        public void Do_BuildTEMP(List<LesNode> allLessons, Dictionary<string, List<PortfolioItemNode>> portfolioItemsByLes)
        {
            // Clear existing cards
            foreach (LessonCardView card in lessonCards)
            {
                // Deactivating before Destroy takes the card out of the layout right away, since
                // Destroy only happens at the end of the frame.
                GameObject go = card.gameObject;
                go.SetActive(false);
                Destroy(go);
            }
            lessonCards.Clear();

            bool anyReleased = false;
            foreach (LesNode les in allLessons)
            {
                // Only lessons the controller reports as started get a card.
                if (overviewControllerTEMP.Get_IsStarted(les.AppIdentifier))
                {
                    anyReleased = true;
                    LessonCardView card = Instantiate(lessonCardPrefabTEMP, lessonCardLayoutTEMP.RectTransform);
                    lessonCards.Add(card);
                    card.Do_Setup(null, les, isSelectable: true, isHighlighted: false, controller: overviewControllerTEMP);
                }
            }

            // When no lesson is started, the message replaces the strip and the grid layout is
            // left untouched.
            if (!anyReleased)
            {
                Do_SetMessage("Er zijn nog geen lessen toegewezen.");
                return;
            }

            // Update grid layout attributes to match the count
            lessonCardLayoutTEMP.columnCount = Mathf.Min(lessonCards.Count, 4);
            // Column count is capped at 4: 6 cards give 4 columns, 2 cards give 2.
            lessonCardLayoutTEMP.BuildLayout();
        }

        private void do_ApplyContentFit()
        {
        }

        public void Do_SetMessage(string message)
        {
            messageText.text = message;
            messageContainer.SetActive(true);
            legendContainer.SetActive(false);
            scrollRect.gameObject.SetActive(false);

            // Chevrons are hidden as well, because they would otherwise scroll a hidden strip.
            scrollLeftButton.gameObject.SetActive(false);
            scrollRightButton.gameObject.SetActive(false);
        }

        /// <summary>Scrolls the strip horizontally to bring a specific lesson's card to the
        /// center of the viewport, then refreshes the chevron visibility.</summary>
        public void Do_ScrollToLesson(string lesId)
        {
            if (string.IsNullOrEmpty(lesId))
            {
                return;
            }

            if (!cardsByLesId.TryGetValue(lesId, out RectTransform card))
            {
                return;
            }

            // Forces a canvas update so the rect sizes and positions read below reflect any layout
            // built this frame.
            Canvas.ForceUpdateCanvases();

            if (columnsByLesId.TryGetValue(lesId, out PeriodeColumnView column))
            {
                column.Do_ScrollLessonIntoView(lesId);
            }

            RectTransform contentRoot = scrollRect.content;
            if (contentRoot == null)
            {
                return;
            }

            // Overflow is how much wider the content is than the viewport. At zero or below there
            // is nothing to scroll, so only the chevrons are refreshed.
            float overflowWidth = contentRoot.rect.width - scrollRect.viewport.rect.width;
            if (overflowWidth <= 0f)
            {
                do_UpdateScrollAffordances();
                return;
            }

            Vector2 cardCenterInContent = contentRoot.InverseTransformPoint(
                card.TransformPoint(card.rect.center));
            // Content 2000 wide and viewport 800 give an overflow of 1200. A card center at x =
            // 1000 gives (1000 − 400) / 1200 = 0.5. Clamping pins cards near either end to 0 or 1.
            float centeredNormalizedPosition = (cardCenterInContent.x - (scrollRect.viewport.rect.width * 0.5f)) / overflowWidth;

            scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(centeredNormalizedPosition);
            do_UpdateScrollAffordances();
        }

        private void do_Scroll(float amountPixels)
        {
            RectTransform contentRoot = scrollRect.content;
            if (contentRoot == null)
            {
                return;
            }

            float overflowWidth = contentRoot.rect.width - scrollRect.viewport.rect.width;
            if (overflowWidth <= 0f)
            {
                return;
            }

            // A 320 px step over a 1200 px overflow adds about 0.267 to the normalized position,
            // clamped to 0–1.
            float normalizedDelta = amountPixels / overflowWidth;
            scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(scrollRect.horizontalNormalizedPosition + normalizedDelta);
            do_UpdateScrollAffordances();
        }

        private void do_UpdateScrollAffordances()
        {
            RectTransform contentRoot = scrollRect.content;
            if (contentRoot == null)
            {
                return;
            }

            // Overflows of 1 px or less count as none, so rounding does not show chevrons for
            // content that fits.
            bool hasOverflow = (contentRoot.rect.width - scrollRect.viewport.rect.width) > 1f;
            if (!hasOverflow)
            {
                scrollLeftButton.gameObject.SetActive(false);
                scrollRightButton.gameObject.SetActive(false);
                return;
            }

            float normalized = scrollRect.horizontalNormalizedPosition;
            // The 0.001 and 0.999 tolerances hide each chevron at its end despite float error.
            // Left shows unless the strip is at the start, and right shows unless it is at the
            // end.
            scrollLeftButton.gameObject.SetActive(normalized > 0.001f);
            scrollRightButton.gameObject.SetActive(normalized < 0.999f);
        }

        private void do_OpenPortfolio()
        {
            Application.OpenURL("https://portfolio.learning-platform.example/");
        }
    }
}
