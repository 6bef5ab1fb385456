/*
 * Runs a tile-painting mode over the grid. Do_StartPlacing snapshots the current tiles, then
 * pauses time and disables colliders and camera momentum through tokens. Each press paints the
 * selected brush onto a grid cell. Edits go straight to TileManager and are mirrored in
 * currentTiles, whose difference from the snapshot gives the cost shown. Building charges that
 * cost and keeps the changes, while closing restores the snapshot; both paths end in
 * do_StopPlacing, which returns the tokens.
 */
using MiriNor;
using NaughtyAttributes;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace SELTAVEL
{
    public class GridTilePlacer : SpecialUI<GridTilePlacer>, ITouchable
    {
        /// <summary>
        /// PlayerPrefs key that remembers the chosen brush between sessions.
        /// </summary>
        const string lastSelectedBrushKey = "GridTilePlacer_LastBrush";

        [SerializeField] GridTileButton[] tileButtons;

        [SerializeField] MH_Button buildButton;
        [SerializeField] MH_Button cancelButton;
        [SerializeField] TextMeshProUGUI costText;
        [SerializeField] TouchableEvents touchableEvents;

        IEnumerable<Vector3Int> startTiles;
        /// <summary>
        /// Tile positions, with z holding the brush or tile variant index.
        /// </summary>
        List<Vector3Int> currentTiles;

        GridMask gridMask;
        int selectedBrush;

        Vector3 touchWorldPosition;

        ActionToken stopTimeToken;
        ActionToken disableCameraDragMomentumToken;
        ActionTokenGroup disableGridCollidersToken = new ActionTokenGroup();
        ActionTokenGroup disableCharacterCollidersToken = new ActionTokenGroup();

        protected override void Awake()
        {
            base.Awake();
            for (int i = 0; i < tileButtons.Length; i++)
            {
                // A copy of i for each iteration; the lambda would otherwise capture the single
                // loop variable, and every button would see its final value.
                int ii = i;
                tileButtons[i].Do_SetButton(() => { do_SelectBrush(ii); });
            }

            buildButton.onInteracted.AddListener(on_BuildButton);
            cancelButton.onInteracted.AddListener(Do_CloseUI);

            // Starts hidden until Do_StartPlacing shows it.
            gameObject.SetActive(false);
        }

        void Start()
        {
            touchableEvents.Do_AddListeningForInterface(this);
        }

        [Button]
        public void Do_StartPlacing()
        {
            gridMask = GridMask.Construct(new GridObject[0]);

            startTiles = TileManager.Instance.Get_Tiles();
            currentTiles = new List<Vector3Int>(startTiles);
            costText.text = FinanceManager.Do_FormatMoney(0);

            // Forces a value no index can match, so the saved brush is selected rather than
            // toggled off to 0.
            selectedBrush = int.MinValue;
            do_SelectBrush(PlayerPrefs.GetInt(lastSelectedBrushKey, 1));

            GridObject.Do_DisableColliders(ref disableGridCollidersToken);
            CharacterModel.Do_DisableColliders(ref disableCharacterCollidersToken);

            // The pause and camera tokens are refreshed by ref and returned in do_StopPlacing.
            TimeManager.Instance.pauseTokenKeeper.Do_RefreshToken(ref stopTimeToken);
            CameraControls.Instance.disableDragMomentum.Do_RefreshToken(ref disableCameraDragMomentumToken);
            GridManager.Instance.Do_ShowGrid();

            this.gameObject.SetActive(true);

            touchableEvents.gameObject.SetActive(true);
        }

        public override void Do_CloseUI()
        {
            // If for whatever reason, the good close isn't run as expected, return without breaking something
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            // Cancel path: restores the snapshot, discarding every edit.
            TileManager.Instance.Do_SetTiles(startTiles);
            Env_Path.Instance.On_TilesUpdated();
            do_StopPlacing();
        }

        int get_CalculateBuildCost()
        {
            return get_CalculateBuildCost(out _, out _);
        }

        int get_CalculateBuildCost(out int tilesDestroyed, out int tilesCreated)
        {
            int cost = 0;
            tilesDestroyed = 0;
            tilesCreated = 0;

            foreach (Vector3Int startPos in startTiles)
            {
                if (currentTiles.Contains(startPos))
                {
                    continue;
                }

                tilesDestroyed++;
                // Each removed original tile costs the first button's price, whatever its variant.
                cost += tileButtons[0].CostPerTile;
            }

            foreach (Vector3Int currentPos in currentTiles)
            {
                // Changing a tile's variant counts as one destroyed and one created tile, since z
                // differs.
                if (startTiles.Contains(currentPos))
                {
                    continue;
                }

                tilesCreated++;
                // z must be a valid tileButtons index here.
                cost += tileButtons[currentPos.z].CostPerTile;
            }

            if (UnlockManager.Instance.Get_HasBuff(BuffType.Discount_Tiles))
            {
                // Applies 20 percent off with rounding: 3 removed tiles at 5 plus 2 created at 10
                // gives 35, then 28.
                cost = Mathf.RoundToInt(cost * 0.8f);
            }

            return cost;
        }

        void do_StopPlacing()
        {
            // Saved on both build and cancel.
            PlayerPrefs.SetInt(lastSelectedBrushKey, selectedBrush);

            disableGridCollidersToken.Do_Return();
            disableCharacterCollidersToken.Do_Return();
            ActionToken.Do_Return(ref stopTimeToken);
            ActionToken.Do_Return(ref disableCameraDragMomentumToken);
            GridManager.Instance.Do_HideGrid();
            this.gameObject.SetActive(false);

            touchableEvents.gameObject.SetActive(false);
        }

        void do_SelectBrush(int index)
        {
            // Clicking on the selected button will deselect it, making index 0 selected by default
            selectedBrush = selectedBrush == index ? 0 : index;

            for (int i = 0; i < tileButtons.Length; i++)
            {
                tileButtons[i].Do_SetSelected(i == selectedBrush);
            }
        }

        void do_UseBrush(Vector2Int gridPosition)
        {
            // Ignores a saved brush that falls outside the current buttons.
            if (selectedBrush < 0 || selectedBrush >= tileButtons.Length)
            {
                return;
            }

            if (selectedBrush == 0) // Remove tile
            {
                do_RemoveTile(gridPosition);
                Env_Path.Instance.On_TilesUpdated();
                costText.text = FinanceManager.Do_FormatMoney(get_CalculateBuildCost());
                return;
            }

            // For a brush other than remove, an existing tile is taken away first, so painting
            // over a tile replaces it.
            if (TileManager.Instance.Get_TileAtPosition(gridPosition, out Tile_Instance tileInstance)
                && !do_RemoveTile(gridPosition))
            {
                return;
            }

            do_PlaceTile(gridPosition);
            Env_Path.Instance.On_TilesUpdated();
            costText.text = FinanceManager.Do_FormatMoney(get_CalculateBuildCost());
        }

        bool do_PlaceTile(Vector2Int gridPosition)
        {
            if (!gridMask.Get_IsTileable(gridPosition))
            {
                return false;
            }

            do_RemoveTile(gridPosition);

            TileManager.Instance.Do_AddTile(selectedBrush, gridPosition, out Tile_Instance tileInstance);

            // Recorded with the brush as z, matching the key that do_RemoveTile removes by
            // tileVariant.
            currentTiles.Add(new Vector3Int(gridPosition.x, gridPosition.y, selectedBrush));

            // Grass and neighbour edges are recomputed from the whole grid after each change.
            bool[,] mask = Tile_Instance.Get_TileMask(GridManager.Instance.Grid, out var clippedMin, out var clippedMax);
            tileInstance.Do_SetGrassLayer(mask, clippedMin, clippedMax);

            Tile_Instance.Do_FixNeighbours(gridPosition, mask, clippedMin, clippedMax);
            return true;
        }

        bool do_RemoveTile(Vector2Int gridPosition)
        {
            if (TileManager.Instance.Get_TileAtPosition(gridPosition, out Tile_Instance tileInstance) == false)
            {
                return false;
            }

            TileManager.Instance.Do_RemoveTile(tileInstance);

            // Removes by the variant stored on the instance, so it must equal the z used when the
            // tile was added.
            currentTiles.Remove(new Vector3Int(gridPosition.x, gridPosition.y, tileInstance.tileVariant));

            bool[,] mask = Tile_Instance.Get_TileMask(GridManager.Instance.Grid, out var clippedMin, out var clippedMax);
            Tile_Instance.Do_FixNeighbours(gridPosition, mask, clippedMin, clippedMax);
            return true;
        }

        public void on_BuildButton()
        {
            int cost = get_CalculateBuildCost(out int tilesDestroyed, out int tilesCreated);
            // On failure the popup shows, and placing stays open with the edits intact.
            if (FinanceManager.Instance.Do_SubtractMoney(cost, FinancialHistoryType.Exp_Construction) == false)
            {
                Window_Popup.Show(new LocString("Localization", "[NOMONEY]"));
                return;
            }

            // Stops without restoring, so the edited tiles stay.
            do_StopPlacing();

            Analytics.Do_LogTilesChanged(tilesDestroyed, tilesCreated, cost);
            // The path mask is refreshed only on build; during editing, only Env_Path is notified.
            PathFinding.Instance.Do_UpdatePathMask();
            TileManager.Instance.Do_AddTilesPlaced(tilesCreated);
        }

        #region | ITouchable |

        public void Input_OnStartTouch(Vector3 worldPosition)
        {
            // Only the start position is kept, and the press handler uses it.
            touchWorldPosition = worldPosition;
        }

        public void Input_OnHolding()
        {
        }

        public void Input_OnEndTouch()
        {
        }

        public void Input_OnPressed()
        {
            // Maps the touch into the grid's local space, then floors x and z to get a cell of
            // size 1.
            Vector3 localPosition = GridManager.Instance.Get_ZeroPoint().InverseTransformPoint(touchWorldPosition);
            Vector2Int gridPosition = new Vector2Int(Mathf.FloorToInt(localPosition.x / 1f), Mathf.FloorToInt(localPosition.z / 1f));

            do_UseBrush(gridPosition);
        }

        #endregion
    }
}
