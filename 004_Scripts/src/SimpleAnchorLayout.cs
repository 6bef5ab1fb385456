/*
 * Divides the layout's rect into an even grid of anchor cells, one child per cell, so children
 * stretch with the parent rather than having fixed sizes. Column and row counts come from the
 * inspector or are derived from the child count, children fill along the start axis from the start
 * corner, and children beyond the grid's capacity are skipped or deactivated.
 */
using MiriNor;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.UI.GridLayoutGroup;

namespace MiriNor
{
    public class SimpleAnchorLayout : SimpleLayout
    {
        public enum LayoutBehaviour
        {
            FixedColumnAndRowCount,
            AutoColumnCount,
            AutoRowCount
        }
        
        [Header("Simple Anchor Layout")]
        public Corner startCorner;
        public Axis startAxis;
        public LayoutBehaviour layoutBehaviour;

        [ShowIf(nameof(UseColumnCount))]
        public int columnCount;

        [ShowIf(nameof(UseRowCount))]
        public int rowCount;

        public SimpleGridLayoutGroup.OutOfRangeBehaviour outOfRangeBehaviour;
        
        private bool UseColumnCount() => layoutBehaviour == LayoutBehaviour.FixedColumnAndRowCount || layoutBehaviour == LayoutBehaviour.AutoRowCount;
        private bool UseRowCount() => layoutBehaviour == LayoutBehaviour.FixedColumnAndRowCount || layoutBehaviour == LayoutBehaviour.AutoColumnCount;
        
        /// <summary>
        /// Fixed counts are set first so the derived axis can divide by them; e.g. AutoColumnCount
        /// with rowCount 3 and 7 children gives 3 columns (ceil of 7/3) and 3 rows.
        /// </summary>
        private Vector2Int Get_GridSize(int childCount)
        {
            Vector2Int gridSize = Vector2Int.zero;
            
            if (UseColumnCount())
            {
                gridSize.x = columnCount;
            }
            if (UseRowCount())
            {
                gridSize.y = rowCount;
            }
            
            if (!UseColumnCount())
            {
                gridSize.x = Mathf.CeilToInt(childCount / (float)gridSize.y);
            }
            if (!UseRowCount())
            {
                gridSize.y = Mathf.CeilToInt(childCount / (float)gridSize.x);
            }
            
            return gridSize;
        }
        

        [ContextMenu("Build Layout")]
        [Button("Build Layout")]
        public override void BuildLayout()
        {
            base.BuildLayout();
            if (childCount == 0)
            {
                return;
            }
            
            Vector2Int gridSize = Get_GridSize(childCount);

            Vector2Int gridPosition = Vector2Int.zero;
            
            for (int i = 0; i < childCount; i++)
            {
                // Indices at or past columns times rows have no cell.
                if (i >= gridSize.x * gridSize.y)
                {
                    if (outOfRangeBehaviour == SimpleGridLayoutGroup.OutOfRangeBehaviour.DisableObjects)
                    {
                        children[i].gameObject.SetActive(false);
                    }
                    continue;
                }
                
                // Horizontal fills a row before moving to the next; e.g. with 3 columns index 4
                // lands in column 1, row 1.
                if (startAxis == Axis.Horizontal)
                {
                    gridPosition.y = Mathf.FloorToInt(i / (float)gridSize.x);
                    gridPosition.x = i - gridSize.x * gridPosition.y;
                }
                else
                {
                    gridPosition.x = Mathf.FloorToInt(i / (float)gridSize.y);
                    gridPosition.y = i - gridSize.y * gridPosition.x;
                }
            
                // Row 0 sits at anchor y 0, the bottom, so upper or right start corners mirror the
                // cell.
                if (startCorner == Corner.UpperRight || startCorner == Corner.LowerRight)
                {
                    gridPosition.x = (gridSize.x - 1) - gridPosition.x;
                }
                if (startCorner == Corner.UpperLeft || startCorner == Corner.UpperRight)
                {
                    gridPosition.y = (gridSize.y - 1) - gridPosition.y;
                }

                // Cell (x, y) spans x/columns to (x+1)/columns across and the same fractions of
                // rows vertically; zero offsets make the child fill it exactly.
                children[i].anchorMin = new Vector2(gridPosition.x / (float) gridSize.x, gridPosition.y / (float) gridSize.y);
                children[i].anchorMax = new Vector2((gridPosition.x + 1) / (float) gridSize.x, (gridPosition.y + 1) / (float) gridSize.y);
                children[i].offsetMin = Vector2.zero;
                children[i].offsetMax = Vector2.zero;
            }
        }
    }
}
