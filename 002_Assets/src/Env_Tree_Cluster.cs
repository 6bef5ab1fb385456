/*
 * Sends season changes, grid-visibility checks and sub-grid checks from the cluster to each tree
 * instance in its hidden trees array, so a caller only has to talk to the cluster. The other
 * serialized fields describe prefabs, an area, exclusion zones, spacing and scale ranges, and the
 * editor-only generate and destroy buttons sit beside them.
 */
namespace SELTAVEL
{
	using System.Collections.Generic;
    using MiriNor;
    using NaughtyAttributes;
    using UnityEngine;

    public class Env_Tree_Cluster : MonoBehaviour
	{
		#region Constants
		// constants

		private const string undoText = "Generating tree cluster";

		#endregion


		#region Public Methods

		/// <summary>
		/// Each tree uses the same season number as an index into its own seasonal versions, so the
		/// value must be valid for every tree in the cluster.
		/// </summary>
		public void Do_SetSeason(int season)
        {
			foreach (var tree in trees)
				tree.Do_SetSeason(season);
        }

		[Button("Generate Trees", EButtonEnableMode.Editor)]
		public void Do_GenerateTrees()
        {

        }

		public void Do_CheckAreTreesInsideGrid()
        {
            // Each tree decides for itself whether to hide, based on its own overlapping
            // sub-grids.
            foreach (var tree in this.trees)
                tree.Do_CheckAreTreesInsideGrid();
        }

		public void Do_CheckSubGrids(IEnumerable<GridSubPlane> subGrids)
        {
            foreach (var tree in this.trees)
                tree.Do_CheckSubGrids(subGrids);
        }

		#endregion


		#region Private Methods

		[Button("Destroy Trees", EButtonEnableMode.Editor)]
		private void DestroyTrees()
        {

        }

		#endregion


		#region MonoBehaviour Lifecycle

		#endregion


		#region Properties

		#endregion


		#region Events and Observers

		#endregion


		#region Inspector Fields

		[SerializeField] private Env_Tree_Instance[] treePrefabs;
		/// <summary>
		/// Serialized but hidden, so the tree list is stored with the scene and read by every
		/// forwarding method here.
		/// </summary>
		[SerializeField, HideInInspector] private Env_Tree_Instance[] trees;
		[SerializeField] private GridAreaTransform[] exclusionZones;
		[SerializeField] private GridAreaTransform treeArea;

		[SerializeField] private float treePersonalSpace = 1.2f;
		[SerializeField] private float maximumPositionOffset = 0.2f;
		[SerializeField] private Vector3 minimumScale = new Vector3(1f, 1f, 1f);
		[SerializeField] private Vector3 maximumScale = new Vector3(1f, 1f, 1f);

		#endregion
	}
}
