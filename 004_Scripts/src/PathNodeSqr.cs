/*
 * A square-grid pathfinding node keyed by its cell coordinates. It carries an extra cost for
 * entering the cell and an integer octile distance used both for steps and for the heuristic.
 */
using UnityEngine;

namespace MiriNor
{
    public class PathNodeSqr : PathNode<Vector2Int, PathNodeSqr>
    {
        public float movementPenalty;

        public PathNodeSqr(Vector2Int gridPosition, float movementPenalty = 0) : base(gridPosition)
        {
            this.movementPenalty = movementPenalty;
        }

        public PathNodeSqr(int gridX, int gridY, float movementPenalty = 0) : base(new Vector2Int(gridX, gridY))
        {
            this.movementPenalty = movementPenalty;
        }

        public override float Get_Distance(PathNodeSqr toNode)
        {
            return Get_Distance(key, toNode.key);
        }

        /// <summary>
        /// Calculate the distance between two grid positions.
        /// </summary>
        public static int Get_Distance(Vector2Int from, Vector2Int to)
        {
            int distanceX = Mathf.Abs(from.x - to.x);
            int distanceY = Mathf.Abs(from.y - to.y);
            int min = Mathf.Min(distanceX, distanceY);
            int max = Mathf.Max(distanceX, distanceY);
            // Diagonal steps cost 14 and straight steps 10, close to ten times the square root of
            // 2 and ten times 1. From (0,0) to (3,1) that is one diagonal and two straight steps,
            // 14 + 20 = 34.
            return 14 * min + 10 * (max - min);
        }

        public void Do_CalculateHCost(Vector2Int endPosition)
        {
            hCost = Get_Distance(key, endPosition);
        }
    }
}
