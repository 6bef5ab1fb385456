/*
 * Runs interactive placement of a single GridObject. Starting a move records the object's start
 * pose and creates one GridSquare per area transform. It then enters placing mode by taking tokens
 * that disable colliders, pause time, stop camera drag momentum and show the wall-state button.
 * Input stays blocked while the camera travels to the object. When the camera arrives,
 * do_StartPlacing releases input, builds a GridMask, marks other buildings' blocking areas red and
 * starts a coroutine that keeps the object under the camera. Cancel restores the start pose, while
 * place requires the mask to report the footprint buildable. Both leave placing mode, run their
 * callback and clear the object and callbacks.
 */
using MiriNor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELTAVEL {
    public class GridObjectPlacer : SpecialUI<GridObjectPlacer> {
        [SerializeField] private MH_Button cancelButton;
        [SerializeField] private MH_Button placeButton;
        [SerializeField] private MH_Button rotateButton;

        /// <summary>
        /// Tokens taken in do_ShowPlacingMode and returned in do_HidePlacingMode; any token added
        /// to one method must be handled in the other.
        /// </summary>
        private ActionTokenGroup disableGridCollidersToken = new ActionTokenGroup();
        private ActionTokenGroup disableCharacterCollidersToken = new ActionTokenGroup();
        private ActionTokenGroup disableHorseCollidersToken = new ActionTokenGroup();

        private ActionToken stopTimeToken;
        private ActionToken disableCameraDragToken;
        private ActionToken showWallStateToken;
        private ActionToken disableInputToken;

        private GridMask gridMask;

        private GridObject gridObjectToPlace;
        private Vector2Int startGridPosition;
        private int startRotation;

        private Coroutine placeRoutine;
        private GridAreaTransform[] gridAreaTransforms;
        private GridSquare[] gridSquares;

        private Action onCancel;
        private Action onPlace;

        protected override void Awake() {
            base.Awake();

            cancelButton.onInteracted.AddListener(on_CancelButton);
            placeButton.onInteracted.AddListener(on_PlaceButton);
            rotateButton.onInteracted.AddListener(on_RotateButton);

            // Starts inactive; do_ShowPlacingMode activates it for the duration of a placement.
            gameObject.SetActive(false);
        }
        public void Do_MoveGridObject(GridObject gridObject, Action onCancel, Action onPlace) {
            do_SetGridObjectToPlace(gridObject);
            this.onCancel = onCancel;
            this.onPlace = onPlace;
            do_ShowPlacingMode();

            // The rotate button is only usable when the object's movement allows rotation.
            rotateButton.Do_SetInputEnabled(gridObjectToPlace.Movement.Get_CanRotate());

            // Held until the camera reaches the object; do_StartPlacing returns it, so taps can't
            // act on a half-started placement.
            Singleton<InputManager>.Instance.disableInput.Do_RefreshToken(ref disableInputToken);
            Singleton<CameraControls>.Instance.Do_LookAtTransform(
                gridObjectToPlace.Movement.Get_MiddlePoint(),
                Singleton<CameraControls>.Instance.Get_ZoomPercentage() > 0.5f ? 0.5f : null,
                reachedTransformCallback: do_StartPlacing,
                keepTracking: false);
        }

        public override void Do_CloseUI() {
            // Closing the UI is treated as a cancel, so the object goes back to its recorded start
            // position and rotation.
            on_CancelButton();
        }

        private void do_ShowPlacingMode() {
            // Stops a placement coroutine left running from an earlier call before entering the
            // mode again.
            if (placeRoutine != null) {
                StopCoroutine(placeRoutine);
            }

            gameObject.SetActive(true);
            GridObject.Do_DisableColliders(ref disableGridCollidersToken);
            CharacterModel.Do_DisableColliders(ref disableCharacterCollidersToken);
            Instance_Horse.Do_DisableColliders(ref disableHorseCollidersToken);

            Singleton<TimeManager>.Instance.pauseTokenKeeper.Do_RefreshToken(ref stopTimeToken);
            Singleton<CameraControls>.Instance.disableDragMomentum.Do_RefreshToken(ref disableCameraDragToken);

            Singleton<WallStateButton>.Instance.showButtonTokens.Do_RefreshToken(ref showWallStateToken);

            Singleton<GridManager>.Instance.Do_ShowGrid();
        }
        private void do_HidePlacingMode() {
            if (placeRoutine != null) {
                StopCoroutine(placeRoutine);
            }

            gameObject.SetActive(false);
            ActionTokenGroup.Do_Return(ref disableGridCollidersToken);
            ActionTokenGroup.Do_Return(ref disableCharacterCollidersToken);
            ActionTokenGroup.Do_Return(ref disableHorseCollidersToken);
            ActionToken.Do_Return(ref stopTimeToken);
            ActionToken.Do_Return(ref disableCameraDragToken);
            ActionToken.Do_Return(ref showWallStateToken);
            Singleton<GridManager>.Instance.Do_HideGrid();
        }

        private void do_StartPlacing() {
            ActionToken.Do_Return(ref disableInputToken);
            gridMask = GridMask.Construct(gridObjectToPlace);

            IEnumerable<Instance_Building> instancedBuildings = Singleton<BuildingManager>.Instance.Get_Instances();
            HashSet<GridArea> gridAreas = new HashSet<GridArea>();

            foreach (Instance_Building building in instancedBuildings) {
                if (building == gridObjectToPlace) {
                    continue; // Skip the current object
                }

                foreach (GridAreaTransform gridAreaTransform in building.Movement.Get_GridAreaTransforms()) {
                    // Only areas whose blocking permission isn't Buildable are collected; the
                    // HashSet drops duplicates before they are drawn red as obstacles.
                    if (gridAreaTransform.BlockingPermission != GridAreaPermission.Buildable) {
                        gridAreas.Add(gridAreaTransform.Get_GridArea());
                    }
                }
            }

            Singleton<GridManager>.Instance.Do_ShowGridSquares(GridSquare.SquareState.Red, gridAreas.ToArray());

            placeRoutine = StartCoroutine(routine_PlaceObject());
        }
        private void do_SetGridObjectToPlace(GridObject gridObject) {
            gridObjectToPlace = gridObject;
            startGridPosition = gridObject.Movement.Get_Position();
            startRotation = gridObject.Movement.Get_Rotation();

            gridAreaTransforms = gridObject.Movement.Get_GridAreaTransforms().ToArray();
            // gridSquares runs parallel to gridAreaTransforms: square i draws area i of the object
            // being placed.
            gridSquares = new GridSquare[gridAreaTransforms.Length];
            for (int i = 0; i < gridAreaTransforms.Length; i++) {
                gridSquares[i] = Singleton<GridManager>.Instance.Do_AddGridSquare();
                gridSquares[i].Do_SetGridArea(gridAreaTransforms[i].Get_GridArea());
            }
        }

        private void on_CancelButton() {
            do_HidePlacingMode();

            // Position is restored before rotation, and the rotation snap re-centres the middle
            // point. The null-conditional calls skip this when no object is set.
            gridObjectToPlace?.Movement.Do_SetGridPosition(startGridPosition);
            gridObjectToPlace?.Movement.Do_SetRotation(startRotation);
            onCancel?.Invoke();

            gridObjectToPlace = null;
            onCancel = null;
            onPlace = null;
        }
        private void on_PlaceButton() {

            // If the footprint isn't buildable the press is ignored and placing mode stays open.
            if (gridMask.Get_IsBuildable(gridAreaTransforms) == false) {
                return;
            }

            // The pathfinding mask and grass are updated while the object sits at its final cell,
            // before placing mode is left and the place callback runs.
            Singleton<PathFinding>.Instance.Do_UpdateBlockedMask();

            Singleton<GrassManager>.Instance.Do_RemoveGrass(gridObjectToPlace);

            do_HidePlacingMode();
            onPlace?.Invoke();

            gridObjectToPlace = null;
            onCancel = null;
            onPlace = null;
        }
        private void on_RotateButton() {
            // Rotate
            gridObjectToPlace.Movement.Do_Rotate();

            // Re-reads each area after the turn so the squares follow the rotated footprint.
            // Colour is not recomputed here; the coroutine re-checks only when the new half size
            // changes the target cell.
            for (int i = 0; i < gridAreaTransforms.Length; i++) {
                if (gridSquares[i] == null) {
                    continue;
                }

                gridSquares[i].Do_SetGridArea(gridAreaTransforms[i].Get_GridArea());
            }
        }

        private IEnumerator routine_PlaceObject() {
            // do_showPosition runs once with newPosition at its default (0,0) and overwrites
            // oldPosition. The loop replaces both with the real target cell on the first frame.
            Vector2Int oldPosition = new Vector2Int(int.MinValue, int.MinValue);
            Vector2Int newPosition = default;
            bool isAreaFree;

            do_showPosition();

            while (true) {
                // Example: with the camera over cell (10,10) and a 3×3 footprint, the half size
                // 1×1 gives (9,9), centring the object under the camera.
                newPosition = Singleton<GridManager>.Instance.Get_WorldPositionToGridPosition(Singleton<CameraControls>.Instance.transform.position);
                newPosition = newPosition - gridObjectToPlace.Movement.Get_HalfSize();

                // The move, mask check and square updates only run when the target cell changes,
                // not every frame.
                if (newPosition != oldPosition) {
                    do_showPosition();
                }

                yield return null;
            }

            // A local function that shares the coroutine's locals, so its update of oldPosition
            // carries over to later frames.
            void do_showPosition() {
                oldPosition = newPosition;

                // Move object
                gridObjectToPlace.Movement.Do_SetGridPosition(newPosition);
                isAreaFree = gridMask.Get_IsBuildable(gridAreaTransforms);

                placeButton.Do_SetInputEnabled(isAreaFree);

                // Show grid squares
                for (int i = 0; i < gridAreaTransforms.Length; i++) {
                    if (gridSquares[i] == null) {
                        continue;
                    }

                    gridSquares[i].Do_SetGridArea(gridAreaTransforms[i].Get_GridArea());
                    // Every square gets the same colour: green only when the mask reports the
                    // whole object buildable.
                    gridSquares[i].Do_SetState(isAreaFree ? GridSquare.SquareState.Green : GridSquare.SquareState.Red);
                }
            }
        }
    }
}
