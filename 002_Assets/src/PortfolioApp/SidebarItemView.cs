/*
 * Drives one clickable sidebar row. It shows an index, a theme and a title, and animates a hover
 * background on pointer enter and exit. When its selected state changes, it animates a selection
 * background together with the status, title and index colours. A click reports the row's sibling
 * index to the parent SidebarView, which then calls SetSelectedState back on the affected rows.
 * The selection and hover animations are kept in two coroutine handles that are stopped before a
 * replacement starts, and RefreshView snaps every graphic to the state the fields describe.
 */
using MiriNor;
using NaughtyAttributes;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace SELTAVEL.PortfolioApp
{
    [SelectionBase]
    public class SidebarItemView : View, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        #region - - - - - - Fields & Properties - - - - - -

        #region > Serialized

        /// <summary>
        /// Read-only in the inspector. When left empty, Start looks it up among the parents, and
        /// clicks are routed through it.
        /// </summary>
        [BoxGroup("References")]
        [SerializeField, ReadOnly] private SidebarView sidebar;
        [BoxGroup("References")]
        [SerializeField, Required] private Image hoverBackgroundImage;
        [BoxGroup("References")]
        [SerializeField, Required] private Image selectedBackgroundImage;
        [BoxGroup("References")]
        [SerializeField, Required] private Image statusImage;
        [BoxGroup("References")]
        [SerializeField, Required] private TextMeshProUGUI indexText;
        [BoxGroup("References")]
        [SerializeField, Required] private Image titleTextContainerImage;
        [BoxGroup("References")]
        [SerializeField, Required] private TextMeshProUGUI themeText;
        [BoxGroup("References")]
        [SerializeField, Required] private TextMeshProUGUI titleText;
        [BoxGroup("References")]
        [SerializeField, Required] private GameObject lockContainer;
        [BoxGroup("References")]
        [SerializeField, Required] private GameObject lockByTeacherContainer;

        [BoxGroup("Colors")]
        [SerializeField, OnValueChanged("UpdateView")] private Color hoverBackgroundColor = Color.white;
        [BoxGroup("Colors")]
        [SerializeField, OnValueChanged("UpdateView")] private Color selectedBackgroundColor = Color.white;
        [BoxGroup("Colors")]
        [SerializeField, OnValueChanged("UpdateView")] private Color statusColor = Color.white;
        [BoxGroup("Colors")]
        [SerializeField, OnValueChanged("UpdateView")] private Color indexTextColor = Color.white;
        [BoxGroup("Colors")]
        [SerializeField, OnValueChanged("UpdateView")] private Color selectedStatusColor = Color.white;
        [BoxGroup("Colors")]
        [SerializeField, OnValueChanged("UpdateView")] private Color titleTextColor = Color.white;
        [BoxGroup("Colors")]
        [SerializeField, OnValueChanged("UpdateView")] private Color selectedTitleTextColor = Color.white;

        /// <summary>
        /// Drives every selected-versus-unselected choice in the properties below and in
        /// RefreshView. Change it through SetSelectedState so that the animation runs.
        /// </summary>
        [BoxGroup("Properties")]
        [SerializeField, OnValueChanged("UpdateView")] private bool selected;
        [BoxGroup("Properties")]
        [SerializeField, OnValueChanged("UpdateView")] private bool locked;
        [BoxGroup("Properties")]
        [SerializeField, OnValueChanged("UpdateView")] private int index;
        [BoxGroup("Properties")]
        [SerializeField, OnValueChanged("UpdateView")] private string theme;
        [BoxGroup("Properties")]
        [SerializeField, OnValueChanged("UpdateView")] private string title;

        [BoxGroup("")]
        [SerializeField] private float hoverAnimationDuration = 0.1f;
        [BoxGroup("")]
        [SerializeField] private float selectedAnimationDuration = 0.15f;

        #endregion

        private Coroutine selectCoroutine;
        private Coroutine hoverCoroutine;
        /// <summary>
        /// Not serialized, unlike locked, so it starts false on each load, and only
        /// SetLockedByTeacherState changes it.
        /// </summary>
        private bool lockedByTeacher;

        /// <summary>
        /// An X scale of 0 squashes the selection background to zero width while keeping its
        /// height, so the selection animation grows it horizontally from nothing.
        /// </summary>
        public Vector3 SelectedBackgroundImageScale => selected
            ? Vector3.one
            : new Vector3(0f, 1f, 1f);

        public Color HoverBackgroundImageColor => hoverBackgroundColor;

        public Color SelectedBackgroundImageColor => selected
            ? selectedBackgroundColor
            : Color.clear;

        public Color StatusImageColor => selected ? selectedStatusColor : statusColor;

        public Color TitleTextColor => selected ? selectedTitleTextColor : titleTextColor;

        /// <summary>
        /// Selected rows reuse the selected title colour for the index rather than a separate
        /// selected index colour.
        /// </summary>
        public Color IndexTextColor => selected ? selectedTitleTextColor : indexTextColor;

        /// <summary>
        /// When true, the selection background is tinted with the status colour instead of
        /// selectedBackgroundColor. Nothing in this class sets it, so callers must.
        /// </summary>
        public bool HasCustomStatusColor { get; set; } = false;

        #endregion

        #region > - - - - - - Base Class Methods - - - - - -

        /// <summary>
        /// Applies the final visuals at once, with no animation. It runs after content or lock
        /// changes and at the end of the selection animation, so values left mid-tween end up
        /// exact.
        /// </summary>
        public override void RefreshView()
        {
            base.RefreshView();

            // Apply selection visuals
            selectedBackgroundImage.rectTransform.localScale = selected
                ? Vector3.one
                : new Vector3(0f, 1f, 1f);
            // This colour ignores selected. An unselected row still gets a colour here but stays
            // invisible because its X scale is 0.
            selectedBackgroundImage.color = HasCustomStatusColor ? statusColor : selectedBackgroundColor;
            statusImage.color = selected ? selectedStatusColor : statusColor;
            indexText.color = selected ? selectedTitleTextColor : indexTextColor;
            titleText.color = selected ? selectedTitleTextColor : titleTextColor;

            // Update text
            indexText.text = index.ToString();
            themeText.text = theme;
            titleText.text = title;
        }

        #endregion

        #region > - - - - - - Public Methods - - - - - -

        public void SetSelectedState(bool isSelected)
        {
            // Returning on an unchanged state keeps repeated calls, such as the sidebar
            // reselecting, from restarting the animation.
            if (selected == isSelected) return;

            // Stop running coroutines
            if (selectCoroutine != null)
            {
                Coroutines.StopCoroutine(selectCoroutine);
            }

            if (hoverCoroutine != null)
            {
                Coroutines.StopCoroutine(hoverCoroutine);
            }

            // Start new select animation
            selected = isSelected;
            // selected is assigned first because the animation's targets come from the properties
            // that read it.
            selectCoroutine = Coroutines.PlayCoroutine(PerformSelectedAnimation());

            // Ensure that the hover graphic is hidden if the item was selected
            if (selected) return;

            // Only deselection reaches this point. Because selected is now false,
            // PerformEnterExitAnimation does not bail out, and it collapses the hover background
            // to clear.
            hoverCoroutine = Coroutines.PlayCoroutine(PerformEnterExitAnimation(false));
        }

        public void SetContent(int contentIndex, string contentTheme, string contentTitle)
        {
            index = contentIndex;
            theme = contentTheme;
            title = contentTitle;

            // Refreshing also snaps the selection visuals, so calling this during a selection
            // animation jumps them to their end state.
            RefreshView();
        }

        public void SetLockedState(bool isLocked)
        {
            // A same-state call returns before the lock container or the view is touched.
            if (locked == isLocked) return;

            locked = isLocked;

            lockContainer.SetActive(locked);

            RefreshView();
        }

        public void SetLockedByTeacherState(bool isLocked)
        {
            if (lockedByTeacher == isLocked) return;

            lockedByTeacher = isLocked;

            lockByTeacherContainer.SetActive(lockedByTeacher);

            RefreshView();
        }

        public void SetStatusColor(StatusViewColorPair statusColorPair)
        {
            // Both colours are stored, not only painted below, so later refreshes and deselections
            // keep them.
            statusColor = statusColorPair.BackgroundColor;
            indexTextColor = statusColorPair.TextColor;

            statusImage.color = statusColorPair.BackgroundColor;
            indexText.color = statusColorPair.TextColor;

            // RefreshView then overrides the status and index colours while the row is selected. A
            // selected row keeps selectedStatusColor and selectedTitleTextColor, and the new pair
            // shows only once the row is deselected.
            RefreshView();
        }

        #endregion

        #region > - - - - - - Private Methods - - - - - -

        /// <summary>
        /// The inspector reference wins, and the parent search only fills an empty one.
        /// OnPointerClick needs it set.
        /// </summary>
        private void Start()
        {
            if (sidebar == null)
            {
                sidebar = GetComponentInParent<SidebarView>();
            }
        }

        private IEnumerator PerformEnterExitAnimation(bool enter)
        {
            // A selected row leaves its hover background untouched, so entering or leaving it does
            // nothing.
            if (selected) yield break;

            Vector3 targetScale = enter
                ? Vector3.one
                : new Vector3(0f, 1f, 1f);
            Color endColor = enter
                ? hoverBackgroundColor
                : Color.clear;

            // Scale and colour are tweened together over hoverAnimationDuration. Enter targets
            // full size and hoverBackgroundColor, while exit targets zero width and full
            // transparency.
            yield return StartCoroutine(
                AnimationUtility.Animate(
                    hoverAnimationDuration,
                    AnimationUtility.LerpScale(hoverBackgroundImage.rectTransform, targetScale),
                    AnimationUtility.LerpColor(hoverBackgroundImage, endColor)
                ));

            yield return null;
        }

        private IEnumerator PerformSelectedAnimation()
        {
            // The five tweens share selectedAnimationDuration. With HasCustomStatusColor, the
            // background's target is the colour statusImage has when this call is built, before
            // its own tween changes it.
            yield return StartCoroutine(
                AnimationUtility.Animate(
                    selectedAnimationDuration,
                    AnimationUtility.LerpScale(selectedBackgroundImage.rectTransform, SelectedBackgroundImageScale),
                    AnimationUtility.LerpColor(selectedBackgroundImage, HasCustomStatusColor ? statusImage.color : SelectedBackgroundImageColor),
                    AnimationUtility.LerpColor(statusImage, StatusImageColor),
                    AnimationUtility.LerpTextColor(titleText, TitleTextColor),
                    AnimationUtility.LerpTextColor(indexText, IndexTextColor)
                ));

            // Pins every graphic to its exact final value once the tweens finish.
            RefreshView();

            yield return null;
        }

        #endregion

        #region > - - - - - - Input Events & Event Handler Methods - - - - - -

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            // Stopping the previous hover handle first means only the latest enter or exit
            // animation is tracked.
            if (hoverCoroutine != null)
            {
                Coroutines.StopCoroutine(hoverCoroutine);
            }

            hoverCoroutine = Coroutines.PlayCoroutine(PerformEnterExitAnimation(true));
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            if (hoverCoroutine != null)
            {
                Coroutines.StopCoroutine(hoverCoroutine);
            }

            hoverCoroutine = Coroutines.PlayCoroutine(PerformEnterExitAnimation(false));
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            // The sibling index is used as the list index, so it matches only while rows sit under
            // the container in the same order as the sidebar's list. A click always passes tab
            // index 0.
            sidebar.SelectItem(gameObject.transform.GetSiblingIndex(), 0);
        }

        #endregion
    }
}
