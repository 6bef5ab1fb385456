/*
 * Holds a grid object's cell position and quarter-turn rotation in three SavableInt fields, which
 * ReadWriteUtility reads and writes, and keeps the transforms in step with them. Each setter
 * stores the value first and then snaps. The object's local position comes from the GridManager,
 * while the middle point is turned and re-centred on the rotated footprint. A rotation is also
 * passed to the GridBuilding, if one is set, and to every FaceTheCamera object. Moving hands the
 * attached GridObject to the GridObjectPlacer singleton.
 */
using MiriNor;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELTAVEL {
    public class GridObjectMovement : MonoBehaviour {

        [SerializeField] private Transform middlePoint;
        [SerializeField] private GridBuilding gridBuilding;
        [SerializeField] private bool canMove = true;
        [SerializeField] private bool canRotate = true;
        [SerializeField] private GridAreaTransform[] gridAreaTransforms;
        [SerializeField] private FaceTheCamera[] faceTheCameraObjects;

        [SerializeField] private Vector2Int size = new Vector2Int(3, 3);

        private SavableInt positionX = new SavableInt("x");
        private SavableInt positionY = new SavableInt("y");
        private SavableInt rotation = new SavableInt("r", 0);

        public bool Get_CanRotate() {
            return canRotate;
        }
        public bool Get_CanMove() {
            return canMove;
        }
        public bool Do_ReadData(SaveFileData saveData) {
            // Snapping after the read moves the transforms to the loaded values; without it the
            // object keeps its scene placement.
            ReadWriteUtility.Do_ReadData(this, saveData);

            do_SnapPosition();
            do_SnapRotation();
            return true;
        }
        public bool Do_SaveData(SaveFileData saveData) {
            return ReadWriteUtility.Do_WriteData(this, saveData);
        }

        public Transform Get_MiddlePoint() {
            return middlePoint;
        }
        public IEnumerable<GridAreaTransform> Get_GridAreaTransforms() {
            return gridAreaTransforms;
        }
        public IEnumerable<GridArea> Get_GridAreas() {
            if (gridAreaTransforms == null) {
                return Enumerable.Empty<GridArea>();
            }

            GridArea[] gridAreas = new GridArea[gridAreaTransforms.Length];
            for (int i = 0; i < gridAreaTransforms.Length; i++) {
                gridAreas[i] = gridAreaTransforms[i].Get_GridArea();
            }
            return gridAreas;
        }

        public Vector2Int Get_Size() {
            // Rotations 1 and 3 are quarter turns, so width and depth swap: a 3×2 footprint
            // reports 2×3.
            if (rotation.value == 1 || rotation.value == 3) {
                return new Vector2Int(size.y, size.x);
            }
            else {
                return new Vector2Int(size.x, size.y);
            }

        }
        public Vector2Int Get_HalfSize() {
            Vector2Int size = Get_Size();
            // Halves round down: a rotated size of 3×4 gives 1×2. The placer uses this to centre
            // the footprint on a cell.
            size.x = Mathf.FloorToInt(size.x * 0.5f);
            size.y = Mathf.FloorToInt(size.y * 0.5f);
            return size;
        }
        public Vector2Int Get_Position() {
            return new Vector2Int(positionX.value, positionY.value);
        }
        public int Get_Rotation() {
            return rotation.value;
        }

        public void Do_SetGridPosition(Vector2Int gridPosition) {
            positionX.value = gridPosition.x;
            positionY.value = gridPosition.y;
            do_SnapPosition();
        }
        public void Do_SetRotation(int gridRotation) {
            // The modulo keeps the stored rotation in 0..3 for non-negative input, so 5 becomes 1.
            // The GridBuilding receives the argument as passed, before the modulo.
            rotation.value = gridRotation % 4;
            do_SnapRotation();
            gridBuilding?.On_Rotate(gridRotation);

            foreach (FaceTheCamera facecamera in faceTheCameraObjects) {
                facecamera.On_Rotate(rotation.value);
            }
        }
        public void Do_Rotate() {
            Do_SetRotation((rotation.value + 1) % 4);
        }
        public void Do_MoveGridObject() {
            if (canMove == false) {
                return;
            }

            GridObject gridObject = GetComponent<GridObject>();
            if (gridObject == null) {
                Debug.LogError(gridObject);
                return;
            }
            // Null callbacks: a move started here does nothing extra on cancel or place.
            Singleton<GridObjectPlacer>.Instance.Do_MoveGridObject(gridObject, null, null);
        }

        public void Do_SetGridAreaTransforms(IEnumerable<GridAreaTransform> gridAreaTransforms, Vector2Int size) {
            // Copies the sequence into a new array, so later changes to the caller's collection
            // don't reach this object.
            this.gridAreaTransforms = gridAreaTransforms.ToArray();
            this.size = size;
        }

        private void do_SnapPosition() {
            transform.localPosition = Singleton<GridManager>.Instance.Get_GridPositionToWorldPosition(
                new Vector2Int(positionX.value, positionY.value),
                false);
        }
        private void do_SnapRotation() {
            Vector2Int size = Get_Size();
            // Example: rotation 1 on a 3×2 footprint gives a 90° yaw and, with the swapped size
            // 2×3, a middle point at (1, y, 1.5). Height is kept.
            middlePoint.localEulerAngles = new Vector3(0.0f, rotation.value * 90.0f, 0.0f);
            middlePoint.localPosition = new Vector3(
                size.x * 0.5f,
                middlePoint.localPosition.y,
                size.y * 0.5f);
        }

        [ContextMenu("Rotate")]
        private void test_Rotate() {
            Do_Rotate();
        }
    }
}
