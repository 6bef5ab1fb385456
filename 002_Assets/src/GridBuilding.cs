/*
 * Shows or hides a building's roof, interior and interior walls depending on whether the camera is
 * close and over one of the building's areas. It also tells each wall which quarter turn faces the
 * camera. Start subscribes to camera rotation, position and distance events and to wall-state
 * changes, and OnDestroy removes the same listeners. Every event ends in do_CheckThreshold or
 * do_CheckRotation. These cache their last result in thresholdCheck and rotationCheck and skip
 * repeat work unless a caller forces a refresh. Coloring writes one color to every color material
 * and reads it back from the first.
 */
using MiriNor;
using NaughtyAttributes;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace SELTAVEL
{
    public class GridBuilding : TrackInstances<GridBuilding>, IRotatable
    {
        /// <summary>
        /// Subtracted from the camera yaw before it is split into four quarter turns, so a yaw of
        /// 315 maps to position 0 for an unrotated building.
        /// </summary>
        private const float cameraAngleOffset = 315f;
        /// <summary>
        /// Compared against the negated camera distance in do_CheckThreshold, not against the
        /// distance itself.
        /// </summary>
        private const float cameraZoomThreshold = 35;
        /// <summary>
        /// Grid units added on every side of each building area when testing whether the camera
        /// position counts as over the building.
        /// </summary>
        private const float cameraPositionLeeway = 2f;

        #region VARIABLES

        [Header("GridBuilding")]
        [SerializeField]
        private GridObject gridObject;
        [SerializeField]
        private GridAreaTransform[] buildingAreas;
        [SerializeField]
        private TouchableMesh touchableMesh;
        [SpaceAttribute]
        [SerializeField]
        private GameObject[] buildingRoof;
        [SerializeField]
        private GridWall[] buildingWalls;
        [SerializeField]
        private GameObject[] interior;
        [SerializeField]
        private ColliderObject exteriorCollider;
        [SpaceAttribute]
        [SerializeField]
        private bool disableColliderOnZoom = true;

        [SpaceAttribute]
        [SerializeField]
        private InstancedSharedMaterial[] baseMaterials;
        [SerializeField]
        private InstancedSharedMaterial[] colorMaterials;

        [SerializeField]
        private Color defaultColor;

        /// <summary>
        /// Raised with the final decision from do_CheckThreshold, after the FullUp override, so
        /// listeners receive false while the roof is forced on.
        /// </summary>
        public UnityEvent<bool> onShowInterior { get; private set; } = new();

        /// <summary>
        /// Last closeness result, stored before the FullUp override is applied.
        /// </summary>
        private bool thresholdCheck = false;
        /// <summary>
        /// Last quantized camera side, 0 to 3; starts at 0, which is why Start forces the first
        /// check.
        /// </summary>
        private int rotationCheck;

        /// <summary>
        /// Held while the camera is close and returned otherwise.
        /// </summary>
        private ActionToken showWallStateToken;
        private ActionToken exteriorColliderToken;
        private GridArea gridArea;

        #endregion


        #region UNITY_CALLS

        /// <summary>
        /// Listeners are added before the forced check, so later camera moves keep the state
        /// current after the initial pass.
        /// </summary>
        private void Start()
        {
            CameraControls.onRotationChange.AddListener(on_CameraRotate);
            CameraControls.onPositionChange.AddListener(on_CameraMove);
            CameraControls.onDistanceChange.AddListener(on_CameraZoom);

            WallState.onStateChange.AddListener(do_SetWallState);

            Do_ForceStateCheck(true);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            CameraControls.onRotationChange.RemoveListener(on_CameraRotate);
            CameraControls.onPositionChange.RemoveListener(on_CameraMove);
            CameraControls.onDistanceChange.RemoveListener(on_CameraZoom);

            WallState.onStateChange.RemoveListener(do_SetWallState);
        }

        #endregion

        #region GETTERS

        public bool Get_CanBeColored()
        {
            return colorMaterials != null && colorMaterials.Length > 0;
        }

        /// <summary>
        /// Returns false with black when there are no color materials. Otherwise it reports the
        /// first color material's color, which matches the rest because Do_SetColor writes the same
        /// value to each.
        /// </summary>
        public bool Get_Color(out Color color)
        {
            if (!Get_CanBeColored())
            {
                color = Color.black;
                return false;
            }
            color = colorMaterials.First().Get_MaterialColor();
            return true;
        }

        public Color Get_DefaultColor()
        {
            return defaultColor;
        }
        #endregion


        #region BUILDING_FUNCTIONS

        public void Do_SetBuilding()
        {
            do_SetMaterials();
        }

        public void Do_SetColor(Color color)
        {
            // A color that SavableColor treats as null is replaced by defaultColor before it is
            // applied.
            if (SavableColor.Get_IsNullColor(color))
                color = defaultColor;
            foreach (InstancedSharedMaterial mat in colorMaterials)
            {
                mat.Do_SetMaterialColor(color);
            }
            touchableMesh.On_ColorUpdated();
        }

        /// <summary>
        /// Without a CameraControls instance it uses distance 1000, position zero and rotation 0,
        /// then runs both checks.
        /// </summary>
        public void Do_ForceStateCheck(bool skipStateChangeCheck = false)
        {
            float cameraDistance = 1000f;
            Vector2 cameraPosition = Vector2.zero;
            float cameraRotation = 0;

            if (CameraControls.Instance != null)
            {
                cameraDistance = CameraControls.Instance.Get_CameraDistance();
                cameraPosition = CameraControls.Instance.Get_CameraPosition();
                cameraRotation = CameraControls.Instance.Get_CameraEulerAngle();
            }

            do_CheckThreshold(cameraDistance, cameraPosition, skipStateChangeCheck);
            do_CheckRotation(gridObject.Movement.Get_Rotation(), cameraRotation, skipStateChangeCheck);
        }

        public void On_Rotate(int rotation)
        {
            // IRotatable entry point; without a camera there is no angle to compare, so nothing
            // changes.
            if (CameraControls.Instance == null)
                return;
            do_CheckRotation(rotation, CameraControls.Instance.Get_CameraEulerAngle());
        }

        private void do_SetWallState(WallState.Value wallState)
        {
            // Forced, because switching to or from FullUp changes the roof and interior even when
            // closeness itself is unchanged.
            Do_ForceStateCheck(true);
        }

        private void do_CheckThreshold(float cameraDistance, Vector2 cameraPosition, bool skipStateChangeCheck = false)
        {
            bool isWithinAnyAreas = false;
            foreach(var gridArea in buildingAreas)
            {
                if (get_IsWithinArea(cameraPosition, gridArea.Get_GridArea()))
                {
                    isWithinAnyAreas = true;
                    break;
                }
            }

            // The distance is negated: -20 gives 20 < 35 and counts as close, while -50 gives 50
            // and does not. Being over an area is required too.
            bool isCloseEnough = isWithinAnyAreas && -cameraDistance < cameraZoomThreshold;
            // The cache holds the value before the FullUp override, so wall-state changes must
            // come through the forced path.
            if (!skipStateChangeCheck && thresholdCheck == isCloseEnough)
                return;
            thresholdCheck = isCloseEnough;

            if(isCloseEnough)
            {
                // Keeps a token in the wall-state button's showButtonTokens while close; the else
                // branch hands it back.
                Singleton<WallStateButton>.Instance.showButtonTokens.Do_RefreshToken(ref showWallStateToken);
            }
            else
            {
                ActionToken.Do_Return(ref showWallStateToken);
            }

            WallState.Value wallState = WallState.state;
            // FullUp treats the building as far for everything below: the roof shows, the interior
            // hides, interior walls hide, the collider token is returned and listeners get false.
            if (wallState == WallState.Value.FullUp)
                isCloseEnough = false;

            // Toggle roof
            for (int i = 0; i < buildingRoof.Length; i++)
            {
                buildingRoof[i].SetActive(!isCloseEnough || wallState == WallState.Value.FullUp);
            }
            // Toggle interior
            for (int i = 0; i < interior.Length; i++)
            {
                interior[i].SetActive(isCloseEnough && !(wallState == WallState.Value.FullUp));
            }
            // Toggle interior walls
            for (int i = 0; i < buildingWalls.Length; i++)
            {
                buildingWalls[i].Do_SetInteriorVisible(isCloseEnough);
            }

            if(disableColliderOnZoom)
            {
                // While close, holds a token in the exterior collider's disableTokenKeeper; it is
                // returned when the camera is far or FullUp applies.
                if (isCloseEnough)
                {
                    exteriorCollider.disableTokenKeeper.Do_RefreshToken(ref exteriorColliderToken);
                }
                else
                {
                    ActionToken.Do_Return(ref exteriorColliderToken);
                }
            }

            onShowInterior?.Invoke(isCloseEnough);
        }

        /// <summary>
        /// Half-open on each axis: an area at (0,0) with size (4,3) accepts x in [-2,6) and y in
        /// [-2,5).
        /// </summary>
        private bool get_IsWithinArea(Vector2 cameraPosition, GridArea area)
        {
            return cameraPosition.x >= area.position.x - cameraPositionLeeway && cameraPosition.x < area.position.x + cameraPositionLeeway + area.size.x && cameraPosition.y >= area.position.y - cameraPositionLeeway && cameraPosition.y < area.position.y + cameraPositionLeeway + area.size.y;
        }


        private void on_CameraRotate(float cameraAngle)
        {
            do_CheckRotation(gridObject.Movement.Get_Rotation(), cameraAngle);
        }

        private void on_CameraMove(Vector2 cameraPosition)
        {
            // The event only carries position, so the distance is read from the singleton.
            do_CheckThreshold(CameraControls.Instance.Get_CameraDistance(), cameraPosition);
        }

        private void on_CameraZoom(float cameraDistance)
        {
            do_CheckThreshold(cameraDistance, CameraControls.Instance.Get_CameraPosition());
        }

        /// <summary>
        /// Example: camera 100, grid rotation 0 gives 100-315 = -215, wrapped to 145; 145/90 = 1.61
        /// rounds to 2. Camera 45 with grid rotation 1 gives -360, which wraps to 0 and position 0.
        /// </summary>
        private void do_CheckRotation(int gridRotation, float cameraAngle, bool skipStateChangeCheck = false)
        {
            cameraAngle -= cameraAngleOffset;
            cameraAngle -= gridRotation * 90;
            while (cameraAngle < 0)
                cameraAngle += 360;
            while (cameraAngle > 360)
                cameraAngle -= 360;

            // Angles above 315 after wrapping round to 4, which the next step maps back to 0.
            int rotationPosition = Mathf.RoundToInt(cameraAngle / 90);
            // A full turn wraps back to the first position
            if(rotationPosition == 4)
            {
                rotationPosition = 0;
            }

            if(!skipStateChangeCheck && rotationCheck == rotationPosition)
                return;
            rotationCheck = rotationPosition;

            // Only reached when the side changed or the check was forced.
            foreach (GridWall gw in buildingWalls)
            {
                gw.On_Rotate(rotationPosition);
            }
        }

        /// <summary>
        /// Applies every base material and then every color material.
        /// </summary>
        private void do_SetMaterials()
        {
            for (int i = 0; i < baseMaterials.Length; i++)
            {
                baseMaterials[i].Do_SetMaterial();
            }
            for (int i = 0; i < colorMaterials.Length; i++)
            {
                colorMaterials[i].Do_SetMaterial();
            }
        }

        #endregion
    }
}
