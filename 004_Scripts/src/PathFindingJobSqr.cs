using System.Collections.Generic;
using UnityEngine;

namespace MiriNor
{
    /// <summary>
    /// Path finding routine for grids based on squares.
    /// </summary>
    public class PathFindingJobSqr : PathFindingJob<Vector2Int, PathNodeSqr>
    {
        /// <summary>
        /// Temporary film to store neighbour node.
        /// </summary>
        private PathNodeSqr neighbor;
        
        /// <summary>
        /// Constructor. Feed the routine with data.
        /// </summary>
        public PathFindingJobSqr(Vector2Int from, Vector2Int to, IEnumerable<PathNodeSqr> nodes)
            : base(from, to, nodes)
        { }

        /// <summary>
        /// Checks 8 directions around the current grid position.
        /// Updates or adds node to open list.
        /// </summary>
        protected override void do_CheckConnections()
        {
            // The four orthogonal steps cost 10 each and the four diagonal steps cost 14, from
            // Get_Distance.
            do_CheckDirectNeighbour(Vector2Int.up);
            do_CheckDirectNeighbour(Vector2Int.right);
            do_CheckDirectNeighbour(Vector2Int.down);
            do_CheckDirectNeighbour(Vector2Int.left);

            do_CheckDiagonalNeighbour(Vector2Int.up, Vector2Int.right);
            do_CheckDiagonalNeighbour(Vector2Int.right, Vector2Int.down);
            do_CheckDiagonalNeighbour(Vector2Int.down, Vector2Int.left);
            do_CheckDiagonalNeighbour(Vector2Int.left, Vector2Int.up);
        }

        /// <summary>
        /// Checks specified direction around current grid position.
        /// Applies within range of one.
        /// Updates or adds node to open list.
        /// </summary>
        private void do_CheckDirectNeighbour(Vector2Int direction)
        {
            if (!get_Node(currentNode.key + direction, out neighbor)) return;

            // The entered node's movementPenalty is added, so stepping into a square pays that
            // square's penalty.
            float newGCost = currentNode.gCost + currentNode.Get_Distance(neighbor) + neighbor.movementPenalty;
            // A node already open keeps its data unless the new route is strictly cheaper.
            if(newGCost >= neighbor.gCost && openNodes.Get_Contains(neighbor)) return;

            //Update data.
            neighbor.gCost = newGCost;
            neighbor.Do_CalculateHCost(to);
            neighbor.parent = currentNode;

            //Add or update neighbour;
            if (openNodes.Get_Contains(neighbor)) openNodes.Do_UpdateItem(neighbor);
            else openNodes.Do_Add(neighbor);    
        }

        /// <summary>
        /// Checks specified diagonal position around current grid position.
        /// Applies within range of one.
        /// Also checks if direct path towards diagonal position is blocked.
        /// Updates or adds node to open list.
        /// </summary>
        private void do_CheckDiagonalNeighbour(Vector2Int directionA, Vector2Int directionB)
        {
            // A diagonal step is allowed only when both orthogonal cells beside it are accepted by
            // get_Node with the alternate flags, so the path cannot cut between two corners.
            if (!get_Node(currentNode.key + directionA + directionB, out neighbor) ||
                !get_Node(currentNode.key + directionA, out _ , true, false) ||
                !get_Node(currentNode.key + directionB, out _, true, false))
                return;

            // The diagonal base cost is 14, against 10 for a straight step, plus the target's
            // penalty.
            float newGCost = currentNode.gCost + currentNode.Get_Distance(neighbor) + neighbor.movementPenalty;
            if (newGCost >= neighbor.gCost && openNodes.Get_Contains(neighbor)) return;
            
            //Update data.
            neighbor.gCost = newGCost;
            neighbor.Do_CalculateHCost(to);
            neighbor.parent = currentNode;

            //Add or update neighbour;
            if (openNodes.Get_Contains(neighbor)) openNodes.Do_UpdateItem(neighbor);
            else openNodes.Do_Add(neighbor);
        }
    }
}
