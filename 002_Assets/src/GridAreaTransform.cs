/*
 * Lets a scene object define a grid rectangle with two anchor transforms and tag it with placing
 * and blocking permissions. The rectangle is rebuilt from the anchors' current world positions on
 * every call, and in the editor it is drawn as a gizmo while the object is selected.
 */
using UnityEngine;
using UnityEngine.UIElements;


namespace SELTAVEL
{
    [ExecuteInEditMode]
    public class GridAreaTransform : MonoBehaviour
    {

        [SerializeField] private Transform pointA;
        [SerializeField] private Transform pointB;
        [SerializeField] private GridAreaPermission placingPermission;
        [SerializeField] private GridAreaPermission blockingPermission;
        [SerializeField] private bool showAsConstructionArea = true;

        public GridAreaPermission PlacingPermission => placingPermission;
        public GridAreaPermission BlockingPermission => blockingPermission;
        public bool ShowAsConstructionArea => showAsConstructionArea;


        public GridArea Get_GridArea() => new GridArea(this.pointA.position, this.pointB.position);
        public bool Get_IsInsideArea(Vector2 position) => Get_GridArea().Get_IsPointWithinThisArea(position);
        /// <summary>
        /// Drops height and uses world x and z, matching how the rectangle is built from the
        /// anchors.
        /// </summary>
        public bool Get_IsInsideArea(Vector3 position) => Get_IsInsideArea(new Vector2(position.x, position.z));



        /// <summary>
        /// Copies local positions, so the copied anchors land at the same world place only if their
        /// parents match.
        /// </summary>
        public void Do_CopyAnchors(GridAreaTransform other)
        {
            pointA.localPosition = other.pointA.localPosition;
            pointB.localPosition = other.pointB.localPosition;
        }

        public void Do_SetPermissions(GridAreaPermission placingPermission, GridAreaPermission blockingPermission)
        {
            this.placingPermission = placingPermission;
            this.blockingPermission = blockingPermission;
        }




        public void Do_DrawGizmos()
        {
            if (this.pointA == null || this.pointB == null)
                return;
            GridArea gridArea = Get_GridArea();

            // The colour follows the blocking permission; any other value gets new Color(), whose
            // zero alpha makes the gizmo invisible.
            Gizmos.color =
                blockingPermission == GridAreaPermission.BlockAll ? Color.darkRed
                : blockingPermission == GridAreaPermission.Walkable ? Color.darkBlue
                : blockingPermission == GridAreaPermission.Tileable ? Color.green
                : blockingPermission == GridAreaPermission.PlaceAll ? Color.white
                : new Color();
            gridArea.Do_DrawGizmo();
        }

        private void OnDrawGizmosSelected()
        {
            Do_DrawGizmos();
        }


    }

}
