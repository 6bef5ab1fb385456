/*
 * Round button that shows its number and calls its click action on a click. It swaps its
 * background between the default, hover and selected colors. When selected, it tweens the
 * background 10 units taller above and below over 0.2 s. Initialize must run first, since it
 * stores the click action and takes the Image that the colors go to. SetSelected always sets the
 * color at once but animates only while the object is active.
 */
using System;
using MiriNor;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SELTAVEL.PortfolioApp
{
    [RequireComponent(typeof(Image))]
    public class PortfolioRoundsBarButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private TextMeshProUGUI text;
        [SerializeField] public Color defaultColor;
        [SerializeField] private Image background;
        [SerializeField] private Color selectedColor;
        [SerializeField] private Color hoverColor;
        
        private Action onClick;
        private bool isSelected;
        
        private Coroutine heightCoroutine;
        
        public void Initialize(Action clickAction)
        {
            // Replaces the serialized background with this object's own Image, which
            // RequireComponent guarantees.
            background = GetComponent<Image>();
            onClick = clickAction;
            background.color = defaultColor;
        }
        
        public void SetIndexText(int index)
        {
            text.text = $"Ronde {index}";
        }

        public void SetSelected(bool selected)
        {
            background.color = selected ? selectedColor : defaultColor;
            isSelected = selected;

            // Stop any currently running animation to prevent conflicts
            if (heightCoroutine != null)
                Coroutines.StopCoroutine(heightCoroutine);

            // If the background or its parent is not active when SetSelected is called
            // So for example if maximised portfolio is called before it has shown itself
            if (background == null || !gameObject.activeInHierarchy)
                return;

            // Capture the current offsets as the starting point for the animation
            float startTopOffset = background.rectTransform.offsetMax.y;
            float startBottomOffset = background.rectTransform.offsetMin.y;

            // Determine the target offsets based on whether the button should be selected
            float targetTopOffset = selected ? 10f : 0f;
            // When selected, the top edge extends 10 above and the bottom edge 10 below the
            // anchored rect; when deselected, both return to 0.
            float targetBottomOffset = selected ? -10f : 0f;

            // Start a lerp coroutine that interpolates between the current and target offsets
            heightCoroutine = Coroutines.PlayCoroutine(
                Coroutines.FloatLerp(new Coroutines.FloatChange(
                    (t) =>
                    {
                        // Checked on every step because the object can be disabled, or its Image
                        // lost, while the tween is still running.
                        if (background == null || !gameObject.activeInHierarchy)
                            return;
                        // The start is the offset at call time, so a tween interrupted midway
                        // continues from where it stopped instead of jumping.
                        float newTopOffset = Mathf.Lerp(startTopOffset, targetTopOffset, t);
                        float newBottomOffset = Mathf.Lerp(startBottomOffset, targetBottomOffset, t);
                        
                        var min = background.rectTransform.offsetMin;
                        var max = background.rectTransform.offsetMax;

                        min.y = newBottomOffset;
                        max.y = newTopOffset;
                        
                        background.rectTransform.offsetMin = min;
                        background.rectTransform.offsetMax = max;
                    }),
                    0f,
                    1f,
                    0.2f,
                    EaseType.EaseOutQuad)
            );
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            onClick.Invoke();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Hover colors are ignored while the button is selected, so exit never overwrites the
            // selected color.
            if (isSelected)
                return;
            
            background.color = hoverColor;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (isSelected)
                return;
            
            background.color = defaultColor;
        }

        void OnDestroy()
        {
            // Stops the tween so that its callback no longer runs for a destroyed button.
            if(heightCoroutine != null)
                Coroutines.StopCoroutine(heightCoroutine);
        }
    }
}
