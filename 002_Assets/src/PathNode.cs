/*
 * Holds one grid cell's walkability, movement penalty and A* bookkeeping, orders nodes for the
 * heap, and measures grid distances in integer steps.
 */
using System;
using UnityEngine;

namespace SELTAVEL {
    public class PathNode : IHeapItem<PathNode> {
        public bool isWalkable;
        public int  gridX;
        public int  gridY;

        public int movementPenalty;

        public int gCost;
        public int hCost;

        public PathNode parent;

        /// <summary>
        /// Built fresh on each read from gridX and gridY, so it always reflects the current
        /// coordinates.
        /// </summary>
        public Vector2Int gridPosition => new Vector2Int(gridX, gridY);

        public int fCost {
            get {
                return gCost + hCost;
            }
        }

        public PathNode(int gridX, int gridY) {
            this.gridX = gridX;
            this.gridY = gridY;

            // Nodes built from grid coordinates alone start unwalkable, with zero penalty and zero
            // costs.
            isWalkable = false;
            movementPenalty = 0;

            gCost = 0;
            hCost = 0;
        }

        public PathNode(bool isWalkable, int gridX, int gridY, int movementPenalty, int gCost, int hCost) {
            this.isWalkable = isWalkable;
            this.gridX = gridX;
            this.gridY = gridY;

            this.movementPenalty = movementPenalty;

            this.gCost = gCost;
            this.hCost = hCost;
        }

        public PathNode(bool isWalkable, int gridX, int gridY, int movementPenalty) {
            this.isWalkable = isWalkable;
            this.gridX = gridX;
            this.gridY = gridY;

            this.movementPenalty = movementPenalty;

            gCost = 0;
            hCost = 0;
        }

        public int heapIndex {
            get {
                return _heapIndex;
            }
            set {
                _heapIndex = value;
            }
        }

        /// <summary>
        /// The result is negated, so a node with lower fCost compares as greater; on equal fCost,
        /// the one with lower hCost does.
        /// </summary>
        public int CompareTo(PathNode other) {
            int compare = fCost.CompareTo(other.fCost);

            if(compare == 0) {
                compare = hCost.CompareTo(other.hCost);
            }

            return -compare;
        }

        /// <summary>
        /// Octile distance scaled by ten: each diagonal step costs 14 and each straight step 10, so
        /// (0,0) to (3,1) is 14 + 20 = 34.
        /// </summary>
        public int Get_Distance(PathNode toNode) {
            int xDistance = Mathf.Abs(gridX - toNode.gridX);
            int yDistance = Mathf.Abs(gridY - toNode.gridY);

            if(xDistance > yDistance) {
                return (14 * yDistance) + (10 * (xDistance - yDistance));
            }

            return (14 * xDistance) + (10 * (yDistance - xDistance));
        }

        private int _heapIndex;
    }
}
