/*
 * Owns the placement grid: a main area centered on gridSquareParent's origin, plus purchasable
 * sub-grids whose unlocked indices are saved. Grid is rebuilt from the main area and every
 * unlocked sub-grid when data loads or land is bought. At those points the fence and trees are
 * refreshed, and after a purchase pathfinding is reinitialized. It converts between world, local
 * and grid coordinates at one unit per tile, and adds forbidden areas to a GridMask. It also shows
 * the grid with a pulsing color and pooled GridSquare overlays. The sub-grid selector sells land,
 * splitting each price between mortgage and cash.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiriNor;
using NaughtyAttributes;
using System.Linq;

namespace SELTAVEL
{
    public class GridManager : Singleton<GridManager>
    {
        /// <summary>
        /// Key under which ReadWriteUtility stores this object in a save file.
        /// </summary>
        private const string dataKey = "gridmanager";
        public const float tileSize = 1f;
        public const float halfTile = 0.5f;

        #region VARIABLES

        [SerializeField]
        private Vector2Int gridSize;
        [SerializeField]
        private Renderer gridRenderer;

        [SerializeField]
        private GridSquare gridSquarePrefab;
        [SerializeField]
        private Transform gridSquareParent;

        [SerializeField]
        private GridAreaTransform[] forbiddenAreas;

        [SerializeField]
        private GridSubPlane[] subGrids;
        [SerializeField]
        private Material subPlaneMaterial;

        private GridArea mainGridArea;
        public Grid Grid { get; private set; }
        /// <summary>
        /// Number of saved unlocked indices.
        /// </summary>
        public int UnlockedSubGrids => unlockedSubGrids.length;

        /// <summary>
        /// Faint and stronger ends of the pulse, alpha 0.05 and 0.2.
        /// </summary>
        private readonly Color colorA = new Color(1, 1, 1, 0.05f);
        private readonly Color colorB = new Color(1, 1, 1, 0.2f);

        private List<GridSquare> gridSquares = new();
        /// <summary>
        /// Stores indices into subGrids rather than objects, so the order of subGrids decides which
        /// land a saved index unlocks.
        /// </summary>
        private SavableList_Int unlockedSubGrids = new SavableList_Int("unlocked_subgrids");

        #endregion

        #region UNITY_CALLS
        /// <summary>
        /// Grid starts from the main area alone; unlocked sub-grids are added only when Do_ReadData
        /// runs. Hiding also deactivates this GameObject.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            mainGridArea = get_MainGridArea();
            Grid = new Grid(mainGridArea);

            Do_HideGrid();
        }
        #endregion

        #region READ/WRITE
        /// <summary>
        /// The order matters: data is read first to fill unlockedSubGrids, then pushed into each
        /// sub-grid, because get_UnlockedGridAreas asks each sub-grid's IsUnlocked.
        /// </summary>
        public void Do_ReadData(SaveFile saveFile)
        {
            ReadWriteUtility.Do_ReadData(dataKey, this, saveFile);
            do_SetSubGrids();
            IEnumerable<GridArea> unlockedGridAreas = get_UnlockedGridAreas();
            Grid = new Grid(unlockedGridAreas);
            Singleton<EnvironmentManager>.Instance.Do_RebuildFence(unlockedGridAreas);
            Singleton<EnvironmentManager>.Instance.Do_CheckAreTreesInsideGrid();
        }

        public void Do_WriteData(SaveFile saveFile)
        {
            ReadWriteUtility.Do_WriteData(dataKey, this, saveFile);
        }
        #endregion

        #region GETTERS

        public Transform Get_ZeroPoint()
        {
            return gridSquareParent;
        }

        /// <summary>
        /// Adds the original cost of each unlocked sub-grid; the main area adds nothing.
        /// </summary>
        public int Get_TotalValue()
        {
            int total = 0;
            foreach(var subGrid in subGrids)
            {
                if(subGrid.IsUnlocked)
                    total += subGrid.Get_OriginalCost();
            }
            return total;
        }

        /// <summary>
        /// Checks the main area first, then only unlocked sub-grids; a locked sub-grid never
        /// counts, even when it contains the point.
        /// </summary>
        public bool Get_IsPointWithinGrid(Vector2Int gridPoint)
        {
            if(mainGridArea.Get_IsPointWithinThisArea(gridPoint))
            {
                return true;
            }

            foreach(var subGrid in subGrids)
            {
                if (!subGrid.IsUnlocked)
                    continue;
                if (subGrid.Get_GridArea().Get_IsPointWithinThisArea(gridPoint))
                {
                    return true;
                }
            }

            return false;
        }

        public Vector2Int Get_WorldPositionToGridPosition(Vector3 worldPosition)
        {
            Vector3 localPosition = gridSquareParent.InverseTransformPoint(worldPosition);
            return Get_LocalPositionToGridPosition(localPosition);
        }

        public Vector2Int Get_LocalPositionToGridPosition(Vector3 localPosition)
        {
            // Uses floor, not truncation, so local x = -0.3 maps to column -1 rather than 0.
            return new Vector2Int(Mathf.FloorToInt(localPosition.x / tileSize), Mathf.FloorToInt(localPosition.z / tileSize));
        }

        /// <summary>
        /// Grid (2,-1) gives local (2,0,-1), or (2.5,0,-0.5) with middleOfTile, before it is moved
        /// into world space by gridSquareParent.
        /// </summary>
        public Vector3 Get_GridPositionToWorldPosition(Vector2Int gridPosition, bool middleOfTile)
        {
            Vector3 localPosition = new Vector3(gridPosition.x * tileSize, 0, gridPosition.y * tileSize);
            if (middleOfTile)
            {
                localPosition.x += halfTile;
                localPosition.z += halfTile;
            }
            return gridSquareParent.TransformPoint(localPosition);
        }
        #endregion

        #region GRID_FUNCTIONS

        /// <summary>
        /// Writes each forbidden area into the mask using that area's own blocking permission.
        /// </summary>
        public void Do_UpdateGridMask(GridMask gridMask)
        {
            foreach(var gridAreaTransform in forbiddenAreas)
            {
                gridMask.Do_AddGridAreaTransform(gridAreaTransform);
            }
        }
        #endregion

        #region GRIDSQUARES

        [NaughtyAttributes.Button("Show", EButtonEnableMode.Always)]
        public void Do_ShowGrid()
        {
            // Activated first, because Unity cannot start a coroutine on an inactive GameObject;
            // deactivating it in Do_HideGrid stops the animation.
            gameObject.SetActive(true);
            StartCoroutine(routine_Animation());
        }

        [NaughtyAttributes.Button("Hide", EButtonEnableMode.Always)]
        public void Do_HideGrid()
        {
            Do_HideGridSquares();
            Recycler.Store(ref gridSquares);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// One pooled square per area, all in the same state. Squares accumulate in gridSquares
        /// until Do_HideGridSquares stores them back.
        /// </summary>
        public void Do_ShowGridSquares(GridSquare.SquareState areaState, params GridArea[] gridAreas)
        {
            foreach(GridArea area in gridAreas)
            {
                GridSquare gridSquare = Recycler.Retrieve(gridSquarePrefab, gridSquareParent);
                gridSquares.Add(gridSquare);
                gridSquare.Do_SetGridArea(area);
                gridSquare.Do_SetState(areaState);
            }
        }

        /// <summary>
        /// Returns an unconfigured pooled square; the caller sets its area and state.
        /// </summary>
        public GridSquare Do_AddGridSquare()
        {
            GridSquare gridSquare = Recycler.Retrieve(gridSquarePrefab, gridSquareParent);
            gridSquares.Add(gridSquare);
            return gridSquare;
        }

        public void Do_HideGridSquares()
        {
            Recycler.Store(ref gridSquares);
        }

        #endregion

        #region SUBGRID

        /// <summary>
        /// Hides the selectors of sub-grids that are already unlocked or that report they cannot be
        /// unlocked, and makes the rest clickable. Clicking opens the mortgage slider with the
        /// price.
        /// </summary>
        public void Do_StartSubGridSelector()
        {
            Do_ShowGrid();
            foreach(var subGrid in subGrids)
            {
                if(subGrid.IsUnlocked || !subGrid.Get_CanBeUnlocked())
                {
                    subGrid.Do_HideSelectable();
                    continue;
                }

                subGrid.Do_MakeSelectable((GridSubPlane subGrid)=>
                {
                    int costs = subGrid.Get_Cost();
                    Singleton<WindowManager>.Instance.Do_AddWindow<Window_MortgageSlider>(false).Do_SetWindow(costs, (int mortgageAmount)=>
                    {
                        Singleton<FinanceManager>.Instance.Do_PayWithMortgage(mortgageAmount, FinancialHistoryType.Exp_BuyLand);
                        // The cash part is the price minus the mortgage: a cost of 1000 with 300
                        // mortgaged subtracts 700.
                        Singleton<FinanceManager>.Instance.Do_SubtractMoney(costs - mortgageAmount, FinancialHistoryType.Exp_BuyLand);

                        do_UnlockSubGrid(subGrid);
                        // Rerun so the bought sub-grid loses its selector and the others are
                        // evaluated again.
                        Do_StartSubGridSelector();
                        return;
                    });
                });

            }
        }

        /// <summary>
        /// After hiding, the saved unlocked state is pushed into every sub-grid again.
        /// </summary>
        public void Do_HideSubGridSelector()
        {
            Do_HideGrid();
            foreach(var subGrid in subGrids)
            {
                subGrid.Do_HideSelectable();
            }
            do_SetSubGrids();
        }
        #endregion

        #region PRIVATE_FUNCTIONS

        private GridArea get_MainGridArea()
        {
            // Centers the area on the origin: gridSize (11,8) gives position (floor(-5.5), -4) =
            // (-6,-4).
            return new GridArea(new Vector2Int(Mathf.FloorToInt(gridSize.x * -0.5f), Mathf.FloorToInt(gridSize.y * -0.5f)), gridSize);
        }

        /// <summary>
        /// Matches by reference and returns -1 when the sub-grid is not in subGrids.
        /// </summary>
        private int get_SubGridIndex(GridSubPlane subGrid)
        {
            for(int i = 0; i < subGrids.Length; i++)
            {
                if (subGrids[i] == subGrid)
                    return i;
            }
            return -1;
        }

        private IEnumerable<GridArea> get_UnlockedGridAreas()
        {
            // A set, so an area equal to one already added is kept only once.
            HashSet<GridArea> unlockedAreas = new HashSet<GridArea>() 
            { 
                mainGridArea,
            };

            foreach(var subGrid in subGrids)
            {
                if(subGrid.IsUnlocked)
                    unlockedAreas.Add(subGrid.Get_GridArea());
            }

            return unlockedAreas;
        }

        private void do_UnlockSubGrid(GridSubPlane subGrid)
        {
            // The index is only added once, so buying the same sub-grid twice does not duplicate
            // the saved entry.
            int index = get_SubGridIndex(subGrid);
            if (!unlockedSubGrids.Get_ContainsValue(index))
                unlockedSubGrids.Do_AddValue(index);
            subGrid.Do_SetUnlockedState(true);
            IEnumerable<GridArea> unlockedAreas = get_UnlockedGridAreas();
            Singleton<EnvironmentManager>.Instance.Do_RebuildFence(unlockedAreas);
            Singleton<EnvironmentManager>.Instance.Do_CheckAreTreesInsideGrid();
            Grid = new Grid(unlockedAreas);
            // Runs after Grid has been replaced.
            Singleton<PathFinding>.Instance.Do_Initialize();
        }

        private void do_SetSubGrids()
        {
            for(int i = 0; i < subGrids.Length; i++)
            {
                // Sets every sub-grid, so any index missing from the saved list becomes locked.
                subGrids[i].Do_SetUnlockedState(unlockedSubGrids.value.Contains(i));
            }
        }

        #endregion


        #region ROUTINES

        /// <summary>
        /// Each frame, lerps between the two colors by RhythmManager.BounceCount; Color.Lerp clamps
        /// it to 0..1. Renderer.material gives this renderer its own material instance, while
        /// subPlaneMaterial is changed directly.
        /// </summary>
        private IEnumerator routine_Animation()
        {
            while(true)
            {
                float value = RhythmManager.BounceCount;
                Color lerpedColor = Color.Lerp(colorA, colorB, value);
                gridRenderer.material.color = lerpedColor;
                subPlaneMaterial.color = lerpedColor;
                GridSquare.Do_AnimateSquares(value);
                yield return null;
            }
        }

        #endregion


        #region EDITOR ONLY
        /// <summary>
        /// Computes the main area afresh, so it draws in the editor before Awake has run.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.white;
            GridArea gridArea = get_MainGridArea();
            gridArea.Do_DrawGizmo();
        }
        #endregion
    }
}
