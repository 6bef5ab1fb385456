/*
 * Shows or hides a wall object based on the camera rotation, whether building interiors are shown,
 * and the global WallState. On_Rotate and Do_SetInteriorVisible each store their input and rerun
 * do_SetVisible, which activates or deactivates the GameObject. Inspector buttons fill
 * visibleFromRotation with presets for straight walls and corners.
 */
using NaughtyAttributes;
using UnityEngine;

namespace SELTAVEL
{
    public class GridWall : MonoBehaviour, IRotatable
    {
        public enum WallType
        {
            HighWall,
            LowWall
        }

        [SerializeField] private WallType wallType;
        /// <summary>
        /// One flag per rotation index 0 to 3; On_Rotate indexes it directly, so a rotation outside
        /// that range throws.
        /// </summary>
        [SerializeField] bool[] visibleFromRotation = new bool[4];
        [SerializeField] bool isInterior;

        /// <summary>
        /// Both start false, and the object's active state does not change until one of the two
        /// setters runs.
        /// </summary>
        bool isInteriorVisible = false;
        bool isVisibleFromRotation = false;

        public void Do_SetInteriorVisible(bool isVisible)
        {
            isInteriorVisible = isVisible;
            do_SetVisible();
        }

        public void On_Rotate(int rotation)
        {
            // Stores the flag and then refreshes, so rotation has an effect only in the Hybrid
            // interior state.
            isVisibleFromRotation = visibleFromRotation[rotation];
            do_SetVisible();
        }

        private void do_SaveIfUnity()
        {
        }

        [Button("Wall - High - North")]
        private void do_SetNorthWall()
        {
            do_SaveIfUnity();
            // High wall presets show the wall from two adjacent rotations.
            visibleFromRotation = new bool[] { true, true, false, false };
        }
        [Button("Wall - High - East")]
        private void do_SetEastWall()
        {
            do_SaveIfUnity();
            visibleFromRotation = new bool[] { false, true, true, false };
        }
        [Button("Wall - High - South")]
        private void do_SetSouthWall()
        {
            do_SaveIfUnity();
            visibleFromRotation = new bool[] { false, false, true, true };
        }
        [Button("Wall - High - West")]
        private void do_SetWestWall()
        {
            do_SaveIfUnity();
            visibleFromRotation = new bool[] { true, false, false, true };
        }

        [Button("Wall - Low - North")]
        private void do_SetNorthInsideWall()
        {
            // Low walls reuse the opposite high wall preset, so a north low wall equals a south
            // high wall.
            do_SetSouthWall();
        }
        [Button("Wall - Low - East")]
        private void do_SetEastInsideWall()
        {
            do_SetWestWall();
        }
        [Button("Wall - Low - South")]
        private void do_SetSouthInsideWall()
        {
            do_SetNorthWall();
        }

        [Button("Wall - Low - West")]
        private void do_SetWestInsideWall()
        {
            do_SetEastWall();
        }

        [Button("Corner - High - North East")]
        private void do_SetNorthEastCorner()
        {
            do_SaveIfUnity();
            // High corners are visible from three rotations.
            visibleFromRotation = new bool[] { true, true, true, false };
        }
        [Button("Corner - High - South East")]
        private void do_SetSouthEastCorner()
        {
            do_SaveIfUnity();
            visibleFromRotation = new bool[] { false, true, true, true };
        }
        [Button("Corner - High - South West")]
        private void do_SetSouthWestCorner()
        {
            do_SaveIfUnity();
            visibleFromRotation = new bool[] { true, false, true, true };
        }
        [Button("Corner - High - North West")]
        private void do_SetNorthWestCorner()
        {
            do_SaveIfUnity();
            visibleFromRotation = new bool[] { true, true, false, true };
        }
        [Button("Corner - Low - North East")]
        private void do_SetNorthEastInsideCorner()
        {
            do_SaveIfUnity();
            // A low corner shows only from the single rotation where both of its high walls are
            // hidden: for north east that is index 3.
            visibleFromRotation = new bool[] { false, false, false, true };
        }
        [Button("Corner - Low - South East")]
        private void do_SetSouthEastInsideCorner()
        {
            do_SaveIfUnity();
            visibleFromRotation = new bool[] { true, false, false, false };
        }
        [Button("Corner - Low - South West")]
        private void do_SetSouthWestInsideCorner()
        {
            do_SaveIfUnity();
            visibleFromRotation = new bool[] { false, true, false, false };
        }
        [Button("Corner - Low - North West")]
        private void do_SetNorthWestInsideCorner()
        {
            do_SaveIfUnity();
            visibleFromRotation = new bool[] { false, false, true, false };
        }

        private void do_SetVisible()
        {
            // In interior view, visibility defers to WallState; otherwise interior walls hide and
            // outer walls show.
            if (isInteriorVisible)
            {
                switch (WallState.state)
                {
                    case WallState.Value.FullDown:
                        // Fully down keeps only low walls, whatever the rotation.
                        gameObject.SetActive(wallType == WallType.LowWall);
                        break;
                    case WallState.Value.Hybrid:
                        // Hybrid follows the rotation flags.
                        gameObject.SetActive(isVisibleFromRotation);
                        break;
                    case WallState.Value.FullUp:
                        // Invalid case
                        Debug.LogError("Interior should not be visible");
                        break;
                    default:
                        // Other states leave the object as it is.
                        break;
                }
            }
            else
            {
                gameObject.SetActive(!isInterior);
            }
        }
    }
}
