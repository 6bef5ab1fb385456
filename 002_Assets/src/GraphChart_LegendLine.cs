/*
 * Draws a grid line that spans the full width or height of its parent at a given offset, thickness
 * and color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class GraphChart_LegendLine : MonoBehaviour
    {
        [SerializeField] private RectTransform thisRectT;
        [SerializeField] private Image image;

        public void Do_SetHorizontal(float position, float thickness, Color color)
        {
            // The anchors stretch along the bottom edge and the offsets are zeroed first, making
            // the line as wide as the parent; height and y come after, since setting offsets
            // overwrites them.
            thisRectT.anchorMin = Vector2.zero;
            thisRectT.anchorMax = Vector2.right;
            thisRectT.offsetMin = Vector2.zero;
            thisRectT.offsetMax = Vector2.zero;
            thisRectT.sizeDelta = new Vector2(thisRectT.sizeDelta.x, thickness);
            thisRectT.anchoredPosition = new Vector2(thisRectT.anchoredPosition.x, position);

            image.color = color;
        }

        public void Do_SetVertical(float position, float thickness, Color color)
        {
            // Mirrors the horizontal case along the left edge: full parent height, thickness as
            // width and the position as x.
            thisRectT.anchorMin = Vector2.zero;
            thisRectT.anchorMax = Vector2.up;
            thisRectT.offsetMin = Vector2.zero;
            thisRectT.offsetMax = Vector2.zero;
            thisRectT.sizeDelta = new Vector2(thickness, thisRectT.sizeDelta.y);
            thisRectT.anchoredPosition = new Vector2(position, thisRectT.anchoredPosition.y);

            image.color = color;
        }
    }
}
