using System.Collections.Generic;

namespace MiriNor
{
    /// <summary>
    /// Path finding routine for hexagon grids.
    /// </summary>
    public class PathFindingJobHex : PathFindingJob<HexVector, PathNodeHex>
    {
        /// <summary>
        /// Temporary film to store neighbour node.
        /// </summary>
        private PathNodeHex neighbor;

        /// <summary>
        /// Collection of the 6 directions in a hexagon grid.
        /// </summary>
        private IEnumerable<HexVector> directions;

        /// <summary>
        /// Constructor. Feed the routine with data.
        /// </summary>
        public PathFindingJobHex(HexVector from, HexVector to, IEnumerable<PathNodeHex> nodes)
            : base(from, to, nodes)
        {
            // The directions are fetched once per job and reused for every expanded node.
            directions = HexVector.Get_Directions();
        }

        /// <summary>
        /// Checks all neighbouring nodes.
        /// Updates or adds node to open list.
        /// </summary>
        protected override void do_CheckConnections()
        {
            foreach (HexVector direction in directions)
            {
                do_CheckNeighbour(direction);
            }
        }

        /// <summary>
        /// Checks specific neighbouring node.
        /// Updates or adds node to open list.
        /// </summary>
        private void do_CheckNeighbour(HexVector direction)
        {
            // Neighbours that get_Node rejects are skipped without any cost update.
            if (!get_Node(currentNode.key + direction, out neighbor)) return;

            float newGCost = currentNode.gCost + currentNode.Get_Distance(neighbor);
            // A node already open keeps its data unless the new route is strictly cheaper. A node
            // not yet open is always written.
            if (newGCost >= neighbor.gCost && openNodes.Get_Contains(neighbor)) return;

            //Update data.
            neighbor.gCost = newGCost;
            // hCost is recomputed against the destination each time the node's route changes.
            neighbor.Do_CalculateHCost(to);
            neighbor.parent = currentNode;

            //Add or update neighbour;
            if (openNodes.Get_Contains(neighbor)) openNodes.Do_UpdateItem(neighbor);
            else openNodes.Do_Add(neighbor);
        }
    }
}
