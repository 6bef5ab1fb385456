/*
 * Tests whether a 2D point lies inside a rectangle of areaSize centred on this object's local
 * position, treating the point's y as the transform's z. It also draws that rectangle as a red
 * wire box while the object is selected.
 */
namespace SELTAVEL
{
    using MiriNor;
    using UnityEngine;

    public class Env_Tree_Exclude : MonoBehaviour
    {
        #region Public Methods

        /// <summary>
        /// Bounds are inclusive and ignore rotation and scale. For example, with localPosition
        /// (5,0,5) and size (10,10), x from 0 to 10 and y from 0 to 10 pass.
        /// </summary>
        public bool Get_IsInsideArea(Vector2 position)
        {
            var halfSize = areaSize * 0.5f;
            var p = this.transform.localPosition;

            if (position.x < p.x - halfSize.x)
                return false;

            if (position.x > p.x + halfSize.x)
                return false;

            if (position.y < p.z - halfSize.y)
                return false;

            if (position.y > p.z + halfSize.y)
                return false;

            return true;
        }

        #endregion


        #region Private methods

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
			Gizmos.matrix = this.transform.localToWorldMatrix;

			// The box is 0.1 tall and lifted by half that, so it rests on the ground plane instead
			// of straddling it.
			var p = new Vector3(0f, 0.05f, 0f);
			var s = new Vector3(areaSize.x, 0.1f, areaSize.y);
			Gizmos.DrawWireCube(p, s);
        }

        #endregion


        #region MonoBehaviour Lifecycle

        #endregion


        #region Properties

        #endregion


        #region Events and Observers

        #endregion


        #region Inspector Fields

        [SerializeField] private Vector2 areaSize = new Vector2(10f, 10f);

        #endregion
    }
}
