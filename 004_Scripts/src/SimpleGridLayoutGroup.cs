/*
 * Arranges children in a grid of equal cells where each axis's count, cell size and total length
 * are set in the inspector or derived from one another. BuildLayout rejects conflicting settings,
 * then GetGridSize works out cell size, layout size and grid dimensions, the rect is resized on
 * the axes chosen by the fit flags, and each child is anchored at the alignment point and offset
 * into its cell via GetGridPosition and GetLayoutPosition. Children outside the grid are skipped
 * or deactivated.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.UI.GridLayoutGroup;

namespace MiriNor
{
    public class SimpleGridLayoutGroup : SimpleAlignedLayout
    {
        public enum OutOfRangeBehaviour
        {
            IgnoreObjects,
            DisableObjects
        }
        
        [Header("Simple Grid Layout Group")]
        public Vector2 spacing = Vector2.zero;
        public OutOfRangeBehaviour outOfRangeBehaviour = OutOfRangeBehaviour.DisableObjects;
        public Corner startCorner;
        public Axis startAxis;
        
        
        /// <summary>
        /// Manual derives the length from child size and count; AutoSize keeps length and count and
        /// stretches the child size; AutoCount counts how many cells fit on the start axis;
        /// AutoAspect copies the other axis's child size for square cells.
        /// </summary>
        public enum SizeSetting
        {
            Manual,
            AutoSize,
            AutoCount,
            AutoAspect
        }
        
        // Width options
        public SizeSetting widthSetting = SizeSetting.AutoSize;
        
        [ShowIf(nameof(UseColumnCount))]
        public int columnCount = 5;
        
        [ShowIf(nameof(UseChildWidth))]
        public float childWidth = 100f;

        /// <summary>
        /// The child-size predicates only hide inspector fields; GetGridSize reads childWidth and
        /// childHeight whenever useSizeFromFirstChild is false.
        /// </summary>
        bool UseColumnCount() => widthSetting == SizeSetting.AutoSize || widthSetting == SizeSetting.Manual;
        bool UseChildWidth() => useSizeFromFirstChild == false && (widthSetting == SizeSetting.AutoCount || widthSetting == SizeSetting.Manual);
        
        // Height options
        public SizeSetting heightSetting = SizeSetting.AutoAspect;
        
        [ShowIf(nameof(UseRowCount))]
        public int rowCount = 5;
        
        [ShowIf(nameof(UseChildHeight))]
        public float childHeight = 100f;

        bool UseRowCount() => heightSetting == SizeSetting.AutoSize || heightSetting == SizeSetting.Manual;
        bool UseChildHeight() => useSizeFromFirstChild == false && (heightSetting == SizeSetting.AutoCount || heightSetting == SizeSetting.Manual);
        
        
        /// <summary>
        /// When true, the first child's current rect size becomes the starting cell size for every
        /// child.
        /// </summary>
        [Space]
        public bool useSizeFromFirstChild = false;
        /// <summary>
        /// A fit flag writes the computed layout size to the RectTransform on that axis; otherwise
        /// the current size is kept.
        /// </summary>
        public bool fitLayoutWidth = false;
        public bool fitLayoutHeight = true;
        
        

        [ContextMenu("Build Layout")]
        [Button("Build Layout")]
        public override void BuildLayout()
        {
            // These checks return before the base build, so rejected settings leave the layout and
            // children untouched.
            if (widthSetting == SizeSetting.AutoAspect && heightSetting == SizeSetting.AutoAspect)
            {
                Debug.LogError("You cannot use AutoAspect for both axes");
                return;
            }
            
            if (widthSetting == SizeSetting.AutoAspect && startAxis == Axis.Horizontal)
            {
                Debug.LogError("The start axis cannot be on auto aspect");
                return;
            }
            if (heightSetting == SizeSetting.AutoAspect && startAxis == Axis.Vertical)
            {
                Debug.LogError("The start axis cannot be on auto aspect");
                return;
            }
            
            
            base.BuildLayout();
            
            if (childCount == 0)
            {
                SetNoChildrenSize();
                return;
            }
            
            GetGridSize(childCount, out Vector2 childSize, out Vector2 layoutSize, out Vector2Int gridSize);
            
            // With a fit flag off, the rect keeps its size but children are still offset using the
            // computed layoutSize.
            RectTransform.sizeDelta = new Vector2(fitLayoutWidth ? layoutSize.x : RectTransform.sizeDelta.x, fitLayoutHeight ? layoutSize.y : RectTransform.sizeDelta.y);
            
            Vector2 anchor = AlignmentAnchor(childAlignment);

            for (int i = 0; i < childCount; i++)
            {
                var gridPosition = GetGridPosition(i, gridSize, out bool outOfBounds);

                if (outOfBounds)
                {
                    if (outOfRangeBehaviour == OutOfRangeBehaviour.DisableObjects)
                    {
                        children[i].gameObject.SetActive(false);
                    }
                    continue;
                }
                
                // Sharing one anchor point makes anchoredPosition measured from the alignment
                // point.
                var layoutPosition = GetLayoutPosition(gridPosition, childSize, layoutSize, children[i].pivot);
                children[i].anchorMin = anchor;
                children[i].anchorMax = anchor;
                children[i].sizeDelta = childSize;
                children[i].anchoredPosition = layoutPosition;
            }

            children.Clear();
        }
        
        /// <summary>
        /// Unlike the base version, only axes with their fit flag set shrink to the padding.
        /// </summary>
        protected override void SetNoChildrenSize()
        {
            RectTransform.sizeDelta = new Vector2(fitLayoutWidth ? padding.left + padding.right : RectTransform.sizeDelta.x, fitLayoutHeight ? padding.top + padding.bottom : RectTransform.sizeDelta.y);
        }
        
        
        /// <summary>
        /// Seeds the start axis's count, then sizes the start axis before the other so each derived
        /// count divides by one already set; AutoAspect runs last because it needs the other axis's
        /// final child size. Always returns true.
        /// </summary>
        private bool GetGridSize(int childCount, out Vector2 outChildSize, out Vector2 outLayoutSize, out Vector2Int outGridSize)
        {
            Vector2 childSize = useSizeFromFirstChild ? children[0].rect.size : new Vector2(childWidth, childHeight);
            Vector2 layoutSize = RectTransform.rect.size;

            Vector2Int gridSize = default;
            
            
            void SetHorizontalValues()
            {
                switch (widthSetting)
                {
                    case SizeSetting.Manual:
                        gridSize.x = startAxis == Axis.Horizontal ? columnCount : Mathf.CeilToInt(childCount / (float)gridSize.y);
                        // e.g. 3 columns of 100, spacing 10, padding 5 each side: 5+5+300+20 =
                        // 330.
                        layoutSize.x = padding.left + padding.right + gridSize.x * childSize.x + spacing.x * Mathf.Max(gridSize.x - 1, 0);
                        break;
                        
                    case SizeSetting.AutoSize:
                        // Adding spacing once lets N cells share N-1 gaps; e.g. width 330, padding
                        // 10 total, spacing 10, 3 columns: (330-10+10)/3-10 = 100.
                        childSize.x = (layoutSize.x - padding.left - padding.right + spacing.x) / gridSize.x - spacing.x;
                        break;
                        
                    case SizeSetting.AutoCount:
                        // On the start axis: floor((length - padding + spacing)/(cell + spacing)),
                        // e.g. 330/110 = 3; otherwise children divided by the other axis's count,
                        // rounded up.
                        gridSize.x = startAxis == Axis.Horizontal ? Mathf.FloorToInt((layoutSize.x - padding.left - padding.right + spacing.x) / (childSize.x + spacing.x)) : Mathf.CeilToInt(childCount / (float)gridSize.y);
                        layoutSize.x = padding.left + padding.right + gridSize.x * childSize.x + (gridSize.x - 1) * spacing.x;
                        break;
                }
            }
            void SetVerticalValues()
            {
                switch (heightSetting)
                {
                    case SizeSetting.Manual:
                        gridSize.y = startAxis == Axis.Vertical ? rowCount : Mathf.CeilToInt(childCount / (float)gridSize.x);
                        layoutSize.y = padding.bottom + padding.top + gridSize.y * childSize.y + spacing.y * Mathf.Max(gridSize.y - 1, 0);
                        break;
                        
                    case SizeSetting.AutoSize:
                        childSize.y = (layoutSize.y - padding.bottom - padding.top + spacing.y) / gridSize.y - spacing.y;
                        
                        break;
                        
                    case SizeSetting.AutoCount:
                        gridSize.y = startAxis == Axis.Vertical ? Mathf.FloorToInt((layoutSize.y - padding.bottom - padding.top + spacing.y) / (childSize.y + spacing.y)) : Mathf.CeilToInt(childCount / (float)gridSize.x);
                        layoutSize.y = padding.bottom + padding.top + gridSize.y * childSize.y + (gridSize.y - 1) * spacing.y;
                        break;
                }
            }
            void SetAutoAspectValues()
            {
                if (widthSetting == SizeSetting.AutoAspect)
                {
                    // The count holds every child, e.g. 7 children in 2 rows need 4 columns.
                    childSize.x = childSize.y;
                    gridSize.x = Mathf.CeilToInt(childCount / (float)gridSize.y);
                    layoutSize.x = padding.left + padding.right + gridSize.x * childSize.x + spacing.x * Mathf.Max(gridSize.x - 1, 0);
                }
                if (heightSetting == SizeSetting.AutoAspect)
                {
                    childSize.y = childSize.x;
                    gridSize.y = Mathf.CeilToInt(childCount / (float)gridSize.x);
                    layoutSize.y = padding.top + padding.bottom + gridSize.y * childSize.y + spacing.y * Mathf.Max(gridSize.y - 1, 0);
                }
            }
            
            // columnCount is only a seed that SetHorizontalValues may replace; rows come from
            // rowCount or from children divided by columns, rounded up.
            if (startAxis == Axis.Horizontal && widthSetting != SizeSetting.AutoAspect)
            {
                gridSize.x = columnCount;
                gridSize.y = UseRowCount() ? rowCount : Mathf.CeilToInt(childCount / (float)gridSize.x);

                SetHorizontalValues();
                SetVerticalValues();
                SetAutoAspectValues();
            }
            else
            {
                gridSize.y = rowCount;
                gridSize.x = UseColumnCount() ? columnCount : Mathf.CeilToInt(childCount / (float)gridSize.y);

                SetVerticalValues();
                SetHorizontalValues();
                SetAutoAspectValues();
            }
            
            outChildSize = childSize;
            outLayoutSize = layoutSize;
            outGridSize = gridSize;
            return true;
        }

        /// <summary>
        /// Converts a fill index to column and row from the lower left, then mirrors for the start
        /// corner; e.g. 4 columns, 2 rows, horizontal, index 5: row 1, column 1, and an upper-left
        /// start mirrors the row to 0.
        /// </summary>
        private Vector2Int GetGridPosition(int index, Vector2Int gridSize, out bool outOfBounds)
        {
            Vector2Int gridPosition = default;
            
            if (startAxis == Axis.Horizontal)
            {
                gridPosition.y = Mathf.FloorToInt(index / (float)gridSize.x);
                gridPosition.x = index - gridPosition.y * gridSize.x;
            }
            else
            {
                gridPosition.x = Mathf.FloorToInt(index / (float)gridSize.y);
                gridPosition.y = index - gridPosition.x * gridSize.y;
            }
            
            if (startCorner == Corner.UpperRight || startCorner == Corner.LowerRight)
            {
                gridPosition.x = (gridSize.x - 1) - gridPosition.x;
            }
            if (startCorner == Corner.UpperLeft || startCorner == Corner.UpperRight)
            {
                gridPosition.y = (gridSize.y - 1) - gridPosition.y;
            }

            // Past capacity the row overflows, e.g. index 8 in 4x2 gives row 2, or -1 after
            // mirroring, so both bounds are tested.
            outOfBounds = gridPosition.x < 0 || gridPosition.x >= gridSize.x || gridPosition.y < 0 || gridPosition.y >= gridSize.y;
            return gridPosition;
        }
        /// <summary>
        /// Measures the child's pivot from the layout's lower-left corner, then subtracts all or
        /// half the layout size so the result is relative to the alignment anchor.
        /// </summary>
        private Vector2 GetLayoutPosition(Vector2Int gridPosition, Vector2 childSize, Vector2 layoutSize, Vector2 pivot)
        {
            // e.g. column 2, cell 100, spacing 10, pivot 0.5, left padding 5, centered in width
            // 330: 200+20+50+5-165 = 110.
            Vector2 layoutPosition = gridPosition * childSize + gridPosition * spacing + childSize * pivot;
            layoutPosition.x += padding.left;
            layoutPosition.y += padding.bottom;

            if (childAlignment == TextAnchor.UpperRight || childAlignment == TextAnchor.MiddleRight || childAlignment == TextAnchor.LowerRight)
            {
                layoutPosition.x -= layoutSize.x;
            }
            else if (childAlignment == TextAnchor.UpperCenter || childAlignment == TextAnchor.MiddleCenter || childAlignment == TextAnchor.LowerCenter)
            {
                layoutPosition.x -= layoutSize.x * 0.5f;
            }
            
            if (childAlignment == TextAnchor.UpperLeft || childAlignment == TextAnchor.UpperCenter || childAlignment == TextAnchor.UpperRight)
            {
                layoutPosition.y -= layoutSize.y;
            }
            else if (childAlignment == TextAnchor.MiddleLeft || childAlignment == TextAnchor.MiddleCenter || childAlignment == TextAnchor.MiddleRight)
            {
                    layoutPosition.y -= layoutSize.y * 0.5f;
            }

            return layoutPosition;
        }
    }
}
