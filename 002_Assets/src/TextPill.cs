/*
 * Label pill that Do_Setup fills with text, an optional icon, optional colors and a click
 * callback, then resizes its own width to fit the text.
 */
using MiriNor;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class TextPill : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private TextMeshProUGUI text;
        [SerializeField]
        private Image background;
        [SerializeField]
        private Image icon;

        System.Action clickAction = null;

        public void Do_Setup(string newText, Sprite icon, Color? backgroundColor, Color? textColor, System.Action clickAction = null)
        {
            this.icon.sprite = icon;
            this.icon.gameObject.SetActive(icon != null);

            Vector4 margin = text.margin;
            // The left margin grows from 20 to 50 when an icon is shown, leaving room for it. The
            // right margin is fixed at 20.
            margin.x = icon != null ? 50f : 20f;
            margin.z = 20f;
            text.margin = margin;

            // Update the text of the TextMeshProUGUI component
            if (text != null)
            {
                text.text = newText;
            }

            if (text != null)
            {
                text.ForceMeshUpdate();
                // Width is the preferred text width plus margin.x and margin.y, clamped to
                // 100..400. For example, 150 plus 50 and 0 gives 200, while a 500-wide text gives
                // 400.
                var preferredWidth = Mathf.Clamp(text.GetPreferredValues(newText).x + (margin.x + margin.y), 100, 400);

                var rect = GetComponent<RectTransform>();
                var size = rect.sizeDelta;
                size.x = preferredWidth;
                rect.sizeDelta = size;
            }
            // A null color leaves the current color in place. A text color also tints the icon.
            if (backgroundColor.HasValue)
            {
                background.color = backgroundColor.Value;
            }
            if (textColor.HasValue)
            {
                text.color = textColor.Value;
                this.icon.color = textColor.Value;
            }

            this.clickAction = clickAction;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            clickAction?.Invoke();
        }
    }
}
