/*
 * Controls one tree: its position on the x/z plane, its random yaw, its scale and which seasonal
 * model is shown. It also hides the whole tree once any sub-grid it overlaps has been unlocked.
 * Season switching turns every version off and then turns on the one matching the season index.
 */
namespace SELTAVEL
{
    using UnityEngine;
    using MiriNor;
    using System.Collections;
    using System.Collections.Generic;

    public class Env_Tree_Instance : MonoBehaviour
    {
        #region Constants

        #endregion


        #region Static Constants

        #endregion


        #region Static Public Methods

        #endregion


        #region Static Private Methods

        #endregion


        #region Public Methods

        /// <summary>
        /// Every version is switched off first so that only the chosen one stays active. The season
        /// must be a valid index into seasonalVersions, or the access throws after all versions
        /// have already been hidden.
        /// </summary>
        public void Do_SetSeason(int season)
        {
            foreach (var version in seasonalVersions)
                version.SetActive(false);

            seasonalVersions[season].SetActive(true);
        }

        public void Do_SetRandomAngle()
        {
            var rotation = transform.localEulerAngles;
            // Only the yaw is randomised; the x and z rotation are kept from the current local
            // angles.
            rotation.y = UnityEngine.Random.Range(0f, 360f);

            this.transform.localEulerAngles = rotation;
        }

        public void Do_SetScale(Vector3 scale)
        {
            this.transform.localScale = scale;
        }

        public void Do_SetPosition(Vector2 position)
        {
            // The 2D position maps x to x and y to z, with the height fixed at zero.
            this.transform.localPosition = new Vector3(position.x, 0f, position.y);
        }

		/// <summary>
		/// The first unlocked overlapping sub-grid deactivates the tree and stops the loop. With
		/// none unlocked, or an empty array, the tree is made active again.
		/// </summary>
		public void Do_CheckAreTreesInsideGrid()
        {
            foreach (var sg in this.overlappingSubGrids)
            {
                if (sg.IsUnlocked)
                {
                    gameObject.SetActive(false);
                    return;
                }

            }

            gameObject.SetActive(true);

        }

		public void Do_CheckSubGrids(IEnumerable<GridSubPlane> subGrids)
        {
        }

        #endregion


        #region Private Methods

        #endregion


        #region MonoBehaviour Lifecycle

        #endregion


        #region Properties

        #endregion


        #region Events and Observers

        #endregion


        #region System Callbacks

        #endregion


        #region Inspector Fields

        [SerializeField] private GameObject[] seasonalVersions;
        /// <summary>
        /// Set in the inspector and read only by Do_CheckAreTreesInsideGrid.
        /// </summary>
        [SerializeField] private GridSubPlane[] overlappingSubGrids;

        #endregion
    }
}
