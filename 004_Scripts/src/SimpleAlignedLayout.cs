/*
 * Base for layouts that align children to one of nine points inside padding. With no children it
 * sizes the RectTransform to the padding alone, and it maps a TextAnchor to the normalized point
 * that derived layouts use as each child's anchor.
 */
using UnityEngine;


namespace MiriNor
{
    public abstract class SimpleAlignedLayout : SimpleLayout
    {
        [Header("Simple Aligned Layout")]
        public TextAnchor childAlignment = TextAnchor.UpperCenter;
        public RectOffset padding = new RectOffset();
        
        
        protected override void SetNoChildrenSize()
        {
            RectTransform.sizeDelta = new Vector2(padding.left + padding.right, padding.top + padding.bottom);
        }

        /// <summary>
        /// x is 0, 0.5 or 1 for left, center, right and y is 1, 0.5 or 0 for upper, middle, lower;
        /// any other value yields (0, 0).
        /// </summary>
        protected Vector2 AlignmentAnchor(TextAnchor childAlignment)
        {
            switch (childAlignment)
            {
                case TextAnchor.UpperLeft:
                    return new Vector2(0, 1);
                case TextAnchor.UpperCenter:
                    return new Vector2(0.5f, 1);
                case TextAnchor.UpperRight:
                    return new Vector2(1, 1);
                case TextAnchor.MiddleLeft:
                    return new Vector2(0, 0.5f);
                case TextAnchor.MiddleCenter:
                    return new Vector2(0.5f, 0.5f);
                case TextAnchor.MiddleRight:
                    return new Vector2(1, 0.5f);
                case TextAnchor.LowerLeft:
                    return new Vector2(0, 0);
                case TextAnchor.LowerCenter:
                    return new Vector2(0.5f, 0);
                case TextAnchor.LowerRight:
                    return new Vector2(1, 0);
                default:
                    return Vector2.zero;
            }
        }
    }
}
