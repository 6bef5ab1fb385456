/*
 * Abstract base for places a horse can be put, with subclasses deciding capacity, placement and
 * removal. A static lookup walks the tracked instance list and reports the first area whose
 * collider contains a world point.
 */
using UnityEngine;
using MiriNor;

namespace SELTAVEL
{
    public abstract class HorseArea : TrackInstances<HorseArea>
    {
        [SerializeField] protected Transform horseAnchor;
        [SerializeField] private Collider collider;

        #region Public interface

        public abstract bool Get_HasRoom();
        public abstract bool Get_CanPlace(Instance_Horse horse, Vector3 worldPosition);
        public abstract bool Do_PlaceHorse(Instance_Horse horse, Vector3 worldPosition);
        public abstract bool Do_RemoveHorse(Instance_Horse horse);

        public static bool Get_OverlappingArea(Vector3 worldPosition, out HorseArea overlappingArea)
        {
            for (int i = 0; i < _instanceList.Count; i++)
            {
                // Instances are checked in list order, so where areas overlap the earliest tracked
                // one wins.
                if(_instanceList[i].get_OverlapsCollider(worldPosition))
                {
                    overlappingArea = _instanceList[i];
                    return true;
                }
            }

            overlappingArea = null;
            return false;
        }
        #endregion

        private bool get_OverlapsCollider(Vector3 worldPosition)
        {
            if(collider == null)
            {
                return false;
            }
            // Bounds is an axis-aligned box, so for a rotated collider the test covers its whole
            // enclosing box; an area with no collider never matches.
            return collider.bounds.Contains(worldPosition);
        }
    }
}
