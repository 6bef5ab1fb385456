/*
 * One footprint tile of a building under construction, set up to copy a prefab's grid area
 * transform. It copies position, anchors and permissions, and shows its visual and collider only
 * when the source is marked as a construction area. It forwards touches to the given touchable and
 * sizes its canvas and collider to the grid area.
 */
using UnityEngine;

using MiriNor;

namespace SELTAVEL
{
    public class UnderConstructionArea : MonoBehaviour
    {
        [SerializeField] private RectTransform canvasRectT;
        [SerializeField] private BoxCollider collider;
        [SerializeField] private TouchableEvents touchableEvents;

        [SerializeField] private GridAreaTransform gridAreaTransform;

        [SerializeField] private GameObject visualObject;

        #region Public interface

        public GridAreaTransform Get_GridAreaTransform()
        {
            return gridAreaTransform;
        }

        public void Do_SetAreaTransform(GridAreaTransform otherAreaTransform, ITouchable touchable)
        {
            transform.localPosition = otherAreaTransform.transform.localPosition;
            gridAreaTransform.Do_CopyAnchors(otherAreaTransform);

            var gridArea = gridAreaTransform.Get_GridArea();

            visualObject.SetActive(otherAreaTransform.ShowAsConstructionArea);
            collider.gameObject.SetActive(otherAreaTransform.ShowAsConstructionArea);

            // Set permissions
            gridAreaTransform.Do_SetPermissions(otherAreaTransform.PlacingPermission, otherAreaTransform.BlockingPermission);

            touchableEvents.Do_AddListeningForInterface(touchable);

            canvasRectT.sizeDelta = gridArea.size;
            // Grid area x and y map to collider x and z; the collider's height is kept.
            collider.size = new Vector3(gridArea.size.x, collider.size.y, gridArea.size.y);
        }
        #endregion
    }
}
