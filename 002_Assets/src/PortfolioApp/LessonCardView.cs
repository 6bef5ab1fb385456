/*
 * Shows one lesson as a card. Do_Setup fills its texts, accent colour, lock overlays and highlight
 * from a LessonsOverviewController, then rebuilds the row of ronde dots. The pointer handlers tint
 * the card on hover and pass the lesson id back to the controller's On_LessonCardClicked, but only
 * when setup marked the card as selectable.
 */
using System;
using System.Collections.Generic;
using SELTAVEL.Curriculum;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SELTAVEL.PortfolioApp
{
    [SelectionBase]
    public class LessonCardView : View, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        /// <summary>
        /// Stays null until Do_Setup copies les.AppIdentifier into it.
        /// </summary>
        public string LesId => lesId;

        [BoxGroup("References")][SerializeField][Required] private Image hoverBackgroundImage;
        [BoxGroup("References")][SerializeField][Required] private Image statusStripImage;
        [BoxGroup("References")][SerializeField][Required] private Image highlightImage;
        
        [BoxGroup("References")][SerializeField][Required] private TextMeshProUGUI themeText;
        [BoxGroup("References")][SerializeField][Required] private TextMeshProUGUI titleText;
        [BoxGroup("References")][SerializeField][Required] private GameObject lockContainer;
        [BoxGroup("References")][SerializeField][Required] private GameObject lockByTeacherContainer;
        [BoxGroup("References")][SerializeField][Required] private GameObject periodLocked;
        [BoxGroup("References")][SerializeField][Required] private GameObject highlightContainer;
        [BoxGroup("References")][SerializeField][Required] private HorizontalLayoutGroup rondeLayout;
        [BoxGroup("References")][SerializeField][Required] private RondeDotView rondeDotPrefab;

        [BoxGroup("Colors")][SerializeField] private Color hoverColor = new Color(0f, 0f, 0f, 0.04f);

        private string lesId;
        private bool selectable;
        /// <summary>
        /// Set in Do_Setup. A click before setup finds it null, which the null-conditional invoke
        /// in OnPointerClick tolerates.
        /// </summary>
        private Action<string> onClicked;

        /// <summary>
        /// Can be called again on the same card. Every call overwrites the state and destroys and
        /// recreates the dots.
        /// </summary>
        public void Do_Setup(PeriodeModel periode, LesNode les, bool isSelectable, bool isHighlighted, LessonsOverviewController controller)
        {
            lesId = les.AppIdentifier;
            selectable = isSelectable;
            onClicked = controller.On_LessonCardClicked;

            themeText.text = les.Theme;
            titleText.text = les.Title;

            // A null accent hides the strip and leaves highlightImage with whatever colour it had
            // before.
            Color? statusColor = controller.Get_AccentColor(lesId);
            statusStripImage.enabled = statusColor.HasValue;
            if (statusColor.HasValue)
            {
                statusStripImage.color = statusColor.Value;
                highlightImage.color = statusColor.Value;
            }

            LessonLockState lockState = controller.Get_LockState(lesId);
            // A teacher lock shows its own container in place of the general lock, so at most one
            // of the two is active.
            lockContainer.SetActive(lockState.Locked && !lockState.LockedByTeacher);
            lockByTeacherContainer.SetActive(lockState.LockedByTeacher);
            
            // A null periode counts as started. For example, an unlocked lesson in a periode that
            // has not started still shows periodLocked.
            bool periodStarted = periode == null || periode.Started;
            periodLocked.SetActive(lockState.Locked || !periodStarted);
            highlightContainer.SetActive(isHighlighted);
            
            // Clears any hover tint left from earlier use, because OnPointerExit may not have run
            // before a reused card is set up again.
            hoverBackgroundImage.color = Color.clear;

            do_BuildRondes(controller);
        }

        private void do_BuildRondes(LessonsOverviewController controller)
        {
            // Unity's Destroy takes effect at the end of the frame, so the old dots are still
            // children while the new ones are added.
            foreach (Transform child in rondeLayout.transform)
            {
                Destroy(child.gameObject);
            }

            // Each entry becomes one dot, in sequence order. An empty list leaves the row empty.
            IReadOnlyList<RondeColor> sequence = controller.Get_Rondes(lesId);
            foreach (RondeColor rondeColor in sequence)
            {
                bool isWhiteRonde = rondeColor == RondeColor.White;
                RondeDotView dot = Instantiate(rondeDotPrefab, rondeLayout.transform);
                dot.Do_Setup(controller.Get_RondeColor(rondeColor), isWhiteRonde);
            }
            
            // Asks the layout system to place the freshly instantiated dots.
            LayoutRebuilder.MarkLayoutForRebuild((RectTransform)rondeLayout.transform);
        }
        
        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            if (!selectable)
            {
                return;
            }

            hoverBackgroundImage.color = hoverColor;
        }
        
        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            // Clears the tint even on cards that are not selectable. Those never set it, so the
            // call has no visible effect on them.
            hoverBackgroundImage.color = Color.clear;
        }
        
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            if (!selectable)
            {
                return;
            }

            onClicked?.Invoke(lesId);
        }
    }
}
