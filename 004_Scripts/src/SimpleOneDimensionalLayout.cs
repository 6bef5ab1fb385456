/*
 * Places children along one axis after SimpleLayout.BuildLayout has collected them. A first pass
 * works out each child's size and the content box. The layout then resizes itself on Auto axes. A
 * second pass sets each child from the top-left corner, offset by padding, alignment and the
 * running position.
 */
using UnityEngine;

namespace MiriNor
{
    /// <summary>
    /// Places the children in one row (horizontal) or one column (vertical).
    /// Auto: the layout takes the size of its children; LayoutSizeDividedByNumberOfChildren: the children share the layout's size.
    /// </summary>
    public abstract class SimpleOneDimensionalLayout : SimpleAlignedLayout
    {
        public enum SizeSetting
        {
            Auto,
            LayoutSizeDividedByNumberOfChildren
        }

        [Header("Simple One Dimensional Layout")]
        public float spacing = 0f;
        public SizeSetting widthSetting = SizeSetting.Auto;
        public SizeSetting heightSetting = SizeSetting.Auto;

        protected abstract bool IsHorizontal { get; }

        public override void BuildLayout()
        {
            base.BuildLayout();

            if (childCount == 0)
            {
                SetNoChildrenSize();
                return;
            }

            bool horizontal = IsHorizontal;
            // N children have N-1 gaps; three children with spacing 10 give 20.
            float totalSpacing = spacing * (childCount - 1);
            Vector2 inner = new Vector2(RectTransform.rect.width - padding.left - padding.right, RectTransform.rect.height - padding.top - padding.bottom);
            Vector2[] sizes = new Vector2[childCount];
            Vector2 content = Vector2.zero;

            for (int i = 0; i < childCount; i++)
            {
                Vector2 size = children[i].rect.size;
                // Shared size splits the main axis evenly after the gaps: inner 320, three
                // children and spacing 10 give (320-20)/3 = 100 each. On the cross axis each child
                // fills the inner size.
                if (widthSetting == SizeSetting.LayoutSizeDividedByNumberOfChildren)
                    size.x = horizontal ? (inner.x - totalSpacing) / childCount : inner.x;
                if (heightSetting == SizeSetting.LayoutSizeDividedByNumberOfChildren)
                    size.y = horizontal ? inner.y : (inner.y - totalSpacing) / childCount;

                sizes[i] = size;
                content = horizontal
                    ? new Vector2(content.x + size.x, Mathf.Max(content.y, size.y))
                    : new Vector2(Mathf.Max(content.x, size.x), content.y + size.y);
            }

            if (horizontal) content.x += totalSpacing;
            else content.y += totalSpacing;

            Vector2 layoutSize = RectTransform.sizeDelta;
            // Auto resizes the layout to content plus padding and sets inner to content, leaving
            // no free main-axis space for alignment.
            if (widthSetting == SizeSetting.Auto)
            {
                layoutSize.x = content.x + padding.left + padding.right;
                inner.x = content.x;
            }
            if (heightSetting == SizeSetting.Auto)
            {
                layoutSize.y = content.y + padding.top + padding.bottom;
                inner.y = content.y;
            }
            RectTransform.sizeDelta = layoutSize;

            Vector2 anchor = AlignmentAnchor(childAlignment);
            float along = 0f;
            for (int i = 0; i < childCount; i++)
            {
                // The main axis uses the total content size and the cross axis uses this child's
                // own size, so the row moves as a block while each child aligns within the row's
                // thickness.
                Vector2 free = inner - (horizontal ? new Vector2(content.x, sizes[i].y) : new Vector2(sizes[i].x, content.y));
                float left = padding.left + free.x * anchor.x + (horizontal ? along : 0f);
                float top = padding.top + free.y * (1f - anchor.y) + (horizontal ? 0f : along);

                // Top-left anchors make anchoredPosition an offset from that corner, with y
                // negative going down.
                children[i].anchorMin = new Vector2(0f, 1f);
                children[i].anchorMax = new Vector2(0f, 1f);
                children[i].sizeDelta = sizes[i];
                // Adds pivot offsets so the child's top-left lands at (left, top) whatever its
                // pivot.
                children[i].anchoredPosition = new Vector2(left + sizes[i].x * children[i].pivot.x, -top - sizes[i].y * (1f - children[i].pivot.y));

                along += (horizontal ? sizes[i].x : sizes[i].y) + spacing;
            }

            // Drops the collected references; the next BuildLayout refills them.
            children.Clear();
        }
    }
}
