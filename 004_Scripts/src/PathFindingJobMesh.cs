using System.Collections.Generic;
using UnityEngine;

namespace MiriNor
{
    /// <summary>
    /// Path finding routine for mesh graphs.
    /// </summary>
    public class PathFindingJobMesh : PathFindingJob<int, PathNodeMesh>
    {
        /// <summary>
        /// Temporary film to store neighbour node.
        /// </summary>
        private PathNodeMesh neighbor;

        /// <summary>
        /// Destination node, used to calculate the heuristic cost.
        /// </summary>
        private PathNodeMesh toNode;

        /// <summary>
        /// Constructor. Feed the routine with data.
        /// </summary>
        public PathFindingJobMesh(int from, int to, IEnumerable<PathNodeMesh> nodes)
            : base(from, to, nodes)
        {
            // The destination node is looked up once because the mesh heuristic needs its world
            // position, not its index.
            get_Node(to, out toNode, false, false);
        }

        /// <summary>
        /// Checks all neighbouring nodes.
        /// Updates or adds node to open list.
        /// </summary>
        protected override void do_CheckConnections()
        {
            // connections holds node indexes, and each one goes through the same get_Node check.
            foreach (int connection in currentNode.connections)
            {
                do_CheckConnection(connection);
            }
        }

        /// <summary>
        /// Checks specified node.
        /// Updates or adds node to open list.
        /// </summary>
        private void do_CheckConnection(int connection)
        {
            Debug.Log(connection);

            if (!get_Node(connection, out neighbor)) return;

            Debug.Log("Yes");

            // The step cost is the straight-line world distance between the two nodes.
            float newGCost = currentNode.gCost + currentNode.Get_Distance(neighbor);
            // A node already open keeps its data unless the new route is strictly cheaper.
            if (newGCost >= neighbor.gCost && openNodes.Get_Contains(neighbor)) return;

            //Update data.
            neighbor.gCost = newGCost;
            neighbor.Do_CalculateHCost(toNode);
            neighbor.parent = currentNode;

            //Add or update neighbour;
            if (openNodes.Get_Contains(neighbor)) openNodes.Do_UpdateItem(neighbor);
            else openNodes.Do_Add(neighbor);
        }
    }
}
