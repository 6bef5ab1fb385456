/*
 * A pathfinding node for an arbitrary graph, identified by an integer index, placed at a 2D world
 * position and listing the indices of the nodes it connects to.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MiriNor
{
	public class PathNodeMesh :
		PathNode<int, PathNodeMesh>
	{
        public Vector2 worldPosition;
        public IEnumerable<int> connections;

        public PathNodeMesh(int index, Vector2 worldPosition, IEnumerable<int> connections)
            : base(index)
        {
            this.worldPosition = worldPosition;
            this.connections = connections;
        }

        public override float Get_Distance(PathNodeMesh other)
        {
            return Vector2.Distance(worldPosition, other.worldPosition);
        }

        /// <summary>
        /// Straight-line distance to the destination node, the same measure that Get_Distance uses
        /// for edge costs.
        /// </summary>
        public void Do_CalculateHCost(PathNodeMesh endPosition)
        {
            hCost = Vector2.Distance(worldPosition, endPosition.worldPosition);
        }
	}
}
