/*
 * Tab header that shows a title and moves between a raised and a lowered position. With
 * ExecuteInEditMode, Awake and inspector edits run RefreshView, so the editor shows the snapped
 * position. At runtime TabGroupView calls SetSelectedState, which animates the move. A click on an
 * enabled tab asks the parent TabGroupView to select the tab at this object's sibling index.
 */
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SELTAVEL
{
    [ExecuteInEditMode]
    public class TabView : PortfolioApp.View, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [BoxGroup("Properties")][OnValueChanged(nameof(RefreshView))][SerializeField] private string title = "Tab";

        [BoxGroup("References")][SerializeField][ReadOnly] private TabGroupView tabGroup;
        [BoxGroup("References")][SerializeField][Required] private TextMeshProUGUI titleText;
        [BoxGroup("References")][SerializeField][Required] private RectTransform rect;
        [BoxGroup("References")][SerializeField][Required] private Image backgroundImage;

        [BoxGroup("Properties")][OnValueChanged(nameof(RefreshView))][SerializeField] private bool selected = false;
        [BoxGroup("Properties")][OnValueChanged(nameof(RefreshView))][SerializeField] private bool disabled = false;

        private Coroutine selectCoroutine = null;
        private Coroutine hoverCoroutine = null;

        // ==========================================================================================
        // OVERRIDES
        // ==========================================================================================

        public override void RefreshView()
        {
            titleText.text = title;

            if (selected)
            {
                // Selected tabs sit at y -8 and others at y -28, the same targets
                // PerformSelectAnimation eases toward.
                rect.anchoredPosition = new Vector2(0, -8);
            }
            else
            {
                rect.anchoredPosition = new Vector2(0, -28);
            }
        }

        public void SetSelectedState(bool isSelected)
        {
            // An unchanged state returns early, so no animation restarts.
            if (selected == isSelected)
                return;

            // Stopping running coroutines keeps two animations from writing the position in the
            // same frame.
            if (hoverCoroutine != null)
                StopCoroutine(hoverCoroutine);
            if (selectCoroutine != null)
                StopCoroutine(selectCoroutine);

            selected = isSelected;

            selectCoroutine = StartCoroutine(PerformSelectAnimation());
        }

        public void SetDisabledState(bool isDisabled)
        {
            if (disabled == isDisabled)
                return;

            disabled = isDisabled;

            // Disabled tabs get a grey background and grey text. Enabling restores a white
            // background and black text, whatever colors were set before.
            backgroundImage.color = isDisabled ? new Color(0.5f, 0.5f, 0.5f, 1.0f) : Color.white;
            titleText.color = isDisabled ? new Color(0.7f, 0.7f, 0.7f, 1.0f) : Color.black;
        }

        // ==========================================================================================

        void Awake()
        {
            RefreshView();
        }

        private void Start()
        {
            // Filled from the nearest TabGroupView up the hierarchy when the serialized reference
            // is empty.
            if (tabGroup == null)
                tabGroup = GetComponentInParent<TabGroupView>();
        }

        System.Collections.IEnumerator PerformSelectAnimation()
        {
            Vector2 startPosition = rect.anchoredPosition;
            Vector2 targetPosition = selected ? new Vector2(0, -8) : new Vector2(0, -28);

            float duration = 0.1f;
            float elapsedTime = 0;
            while (elapsedTime < duration)
            {
                elapsedTime += Time.deltaTime;
                // Elapsed time is clamped to 1 so the last frame lands exactly on target. With
                // 0.04 s frames, raw t runs 0.4, 0.8, 1.0 and the loop ends after three frames.
                float t = Mathf.Clamp01(elapsedTime / duration);
                // EaseInOut maps that linear fraction onto a curve that starts and ends slowly.
                t = AnimationCurve.EaseInOut(0, 0, 1, 1).Evaluate(t);
                rect.anchoredPosition = Vector2.Lerp(startPosition, targetPosition, t);
                yield return null;
            }
        }

        System.Collections.IEnumerator PerformHoverAnimation(bool enter)
        {
            // Same timing as the select animation, but it targets y -14 on enter and y -28 on
            // exit.
            Vector2 startPosition = rectTransform.anchoredPosition;
            Vector2 targetPosition = enter ? new Vector2(0, -14) : new Vector2(0, -28);

            float duration = 0.1f;
            float elapsedTime = 0;
            while (elapsedTime < duration)
            {
                elapsedTime += Time.deltaTime;
                float t = Mathf.Clamp01(elapsedTime / duration);
                t = AnimationCurve.EaseInOut(0, 0, 1, 1).Evaluate(t);
                rectTransform.anchoredPosition = Vector2.Lerp(startPosition, targetPosition, t);
                yield return null;
            }
        }

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            if (disabled)
                return;

            // The sibling index is used as the list index, so TabGroupView's tabs list must follow
            // the tabs' order under their parent.
            tabGroup.SelectTab(gameObject.transform.GetSiblingIndex());
        }
    }
}
