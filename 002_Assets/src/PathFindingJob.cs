/*
 * Runs one A* search on a background thread, from a start cell to the nearest of several goal
 * cells, over a node grid it receives already built. The constructor validates the endpoints and
 * starts the thread at once. Results are published through properties that PathFinding.Update
 * polls, and IsSearching turns false when the search ends for any reason. Grid bounds and the
 * index offset are read from the PathFinding singleton while searching, so they must match the
 * grid the nodes were built for. Do_QuitJob asks the running search to stop and drops the
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace SELTAVEL {
    public class PathFindingJob {
        public Action<IEnumerable<PathNode>> OnComplete { get; private set; }

        public int             PathMovementPenalty  { get; private set; }
        public int             GrassMovementPenalty { get; private set; }
        public Vector2Int      FromPosition         { get; private set; }
        public HashSet<Vector2Int> ToPositions          { get; private set; }
        public IEnumerable<PathNode> FoundPath            { get; private set; } = null;
        public bool            HasFoundPath         { get; private set; } = false;
        
        public bool   IsSearching  { get; private set; } = false;
        public string ErrorMessage { get; private set; } = null;


        private PathNode[,] pathNodes;
        private Thread      thread;


        public PathFindingJob(Action<IEnumerable<PathNode>> onComplete, int pathMovementPenalty, int grassMovementPenalty, Vector2Int fromPosition, Vector2Int toPosition, PathNode[,] nodes) {
            OnComplete = onComplete;

            PathMovementPenalty = pathMovementPenalty;
            GrassMovementPenalty = grassMovementPenalty;
            FromPosition = fromPosition;
            ToPositions = new HashSet<Vector2Int>() { toPosition };

            pathNodes = nodes;
            do_StartJob();
        }

        public PathFindingJob(Action<IEnumerable<PathNode>> onComplete, int pathMovementPenalty, int grassMovementPenalty, Vector2Int fromPosition, IEnumerable<Vector2Int> toPositions, PathNode[,] nodes) {
            OnComplete = onComplete;

            PathMovementPenalty = pathMovementPenalty;
            GrassMovementPenalty = grassMovementPenalty;
            FromPosition = fromPosition;
            // Duplicate goal cells collapse into one entry.
            ToPositions = new HashSet<Vector2Int>(toPositions);

            pathNodes = nodes;
            do_StartJob();
        }

        /// <summary>
        /// The search thread checks IsSearching before each expansion, so it stops at its next loop
        /// pass rather than immediately.
        /// </summary>
        public void Do_QuitJob() {
            OnComplete = null;
            IsSearching = false;
        }

        private bool get_IsValidPoint(int x, int y) {
            // The upper bounds are exclusive: with minGridPoint (-5,-5) and gridSize (10,10), x
            // and y run from -5 to 4.
            return x >= MiriNor.Singleton<PathFinding>.Instance.minGridPoint.x
                && x < MiriNor.Singleton<PathFinding>.Instance.minGridPoint.x + MiriNor.Singleton<PathFinding>.Instance.gridSize.x
                && y >= MiriNor.Singleton<PathFinding>.Instance.minGridPoint.y
                && y < MiriNor.Singleton<PathFinding>.Instance.minGridPoint.y + MiriNor.Singleton<PathFinding>.Instance.gridSize.y;
        }

        private PathNode get_Node(int x, int y) {
            // Grid coordinates become array indices by subtracting minGridPoint; in that example,
            // (-5,-5) maps to [0,0].
            return pathNodes[x - MiriNor.Singleton<PathFinding>.Instance.minGridPoint.x, y - MiriNor.Singleton<PathFinding>.Instance.minGridPoint.y];
        }

        private void do_StartJob() {
            // When a check fails, no thread starts and IsSearching stays false, so the next
            // PathFinding.Update reports the error and calls back with null.
            if(MiriNor.Singleton<GridManager>.Instance.Grid.Get_IsPointWithinGrid(FromPosition) == false) {
                ErrorMessage = "Start position is outside of grid";
                on_Error();
                return;
            }

            // Goals outside the grid are dropped silently; the job fails only when none remain.
            HashSet<Vector2Int> toPositions = new HashSet<Vector2Int>();

            foreach(Vector2Int toPosition in ToPositions) {
                if(MiriNor.Singleton<GridManager>.Instance.Grid.Get_IsPointWithinGrid(toPosition)) {
                    toPositions.Add(toPosition);
                }
            }

            ToPositions = toPositions;

            if(ToPositions.Count == 0) {
                ErrorMessage = "End position is outside of grid";
                on_Error();
                return;
            }

            HasFoundPath = false;
            // IsSearching is set before the thread starts, so Update never mistakes a just-started
            // job for a finished one.
            IsSearching = true;

            thread = new Thread(new ThreadStart(do_FindPath));
            thread.Start();

            // The failure helper relies on IsSearching still being false, which is what marks the
            // job as finished.
            void on_Error() {
                FoundPath = null;
                HasFoundPath = false;
            }
        }

        private void do_FindPath() {
            PathNode currentNode;
            PathNode startNode = get_Node(FromPosition.x, FromPosition.y);

            HashSet<PathNode> endNodes = new HashSet<PathNode>();

            foreach(Vector2Int toPosition in ToPositions) {
                endNodes.Add(get_Node(toPosition.x, toPosition.y));
            }

            // A capacity of one slot per grid cell bounds how many nodes can be open at once.
            Heap<PathNode> openNodes = new Heap<PathNode>(MiriNor.Singleton<PathFinding>.Instance.gridSize.x * MiriNor.Singleton<PathFinding>.Instance.gridSize.y);
            HashSet<PathNode> closedNodes = new HashSet<PathNode>();

            openNodes.Do_Add(startNode);

            while(openNodes.Get_Count() > 0) {
                if(IsSearching == false) {
                    ErrorMessage = "Searching has been aborted";
                    FoundPath = null;
                    HasFoundPath = false;
                    return;
                }

                currentNode = openNodes.Do_RemoveFirst();
                closedNodes.Add(currentNode);

                // Reaching any goal cell ends the search, so the result leads to whichever goal is
                // removed from the heap first.
                if(endNodes.Contains(currentNode)) {
                    do_RetracePath();
                    HasFoundPath = true;
                    IsSearching = false;
                    return;
                }

                // Via Get_Distance, straight moves cost 10 and diagonals 14, plus the penalty of
                // the entered cell.
                do_CheckNeighbor(Vector2Int.up);
                do_CheckNeighbor(Vector2Int.right);
                do_CheckNeighbor(Vector2Int.down);
                do_CheckNeighbor(Vector2Int.left);

                do_CheckDiagonal(Vector2Int.up, Vector2Int.right);
                do_CheckDiagonal(Vector2Int.right, Vector2Int.down);
                do_CheckDiagonal(Vector2Int.down, Vector2Int.left);
                do_CheckDiagonal(Vector2Int.left, Vector2Int.up);

                void do_CheckNeighbor(Vector2Int direction) {
                    int neighborX = currentNode.gridX + direction.x;
                    int neighborY = currentNode.gridY + direction.y;

                    if(get_IsValidPoint(neighborX, neighborY) == false) {
                        return;
                    }

                    PathNode neighbor = get_Node(neighborX, neighborY);

                    if(neighbor.isWalkable == false) {
                        return;
                    }

                    if(closedNodes.Contains(neighbor)) {
                        return;
                    }

                    // Example: from a node with gCost 20 onto a grass cell with penalty 5, the new
                    // cost is 20 + 10 + 5 = 35.
                    int movementPenaltyCost = currentNode.gCost + currentNode.Get_Distance(neighbor) + neighbor.movementPenalty;

                    // Fresh nodes start with gCost 0, so the open-set check is what admits first
                    // visits; an already open node is rewired only when the new cost is lower.
                    if(movementPenaltyCost < neighbor.gCost || openNodes.Get_Contains(neighbor) == false) {
                        neighbor.gCost = movementPenaltyCost;
                        // The heuristic is the distance to the nearest goal; for goals at
                        // distances 34 and 20, it becomes 20.
                        neighbor.hCost = int.MaxValue;

                        foreach(PathNode toNode in endNodes) {
                            neighbor.hCost = Mathf.Min(neighbor.hCost, neighbor.Get_Distance(toNode));
                        }

                        neighbor.parent = currentNode;

                        if(openNodes.Get_Contains(neighbor)) {
                            openNodes.Do_UpdateItem(neighbor);
                        } else {
                            openNodes.Do_Add(neighbor);
                        }
                    }
                }

                void do_CheckDiagonal(Vector2Int directionA, Vector2Int directionB) {
                    int diagonalX = currentNode.gridX + directionA.x + directionB.x;
                    int diagonalY = currentNode.gridY + directionA.y + directionB.y;

                    if(get_IsValidPoint(diagonalX, diagonalY) == false) {
                        return;
                    }

                    PathNode diagonal = get_Node(diagonalX, diagonalY);

                    if(diagonal.isWalkable == false) {
                        return;
                    }

                    if(closedNodes.Contains(diagonal)) {
                        return;
                    }

                    // Both orthogonal cells beside the diagonal must be walkable, so paths never
                    // cut a blocked corner.
                    PathNode neighborA = get_Node(currentNode.gridX + directionA.x, currentNode.gridY + directionA.y);

                    if(neighborA.isWalkable == false) {
                        return;
                    }

                    PathNode neighborB = get_Node(currentNode.gridX + directionB.x, currentNode.gridY + directionB.y);

                    if(neighborB.isWalkable == false) {
                        return;
                    }

                    // The diagonal also pays the higher penalty of the two cells it squeezes
                    // between. With defaults, from gCost 0 into a path cell between a path cell
                    // and a grass cell, that is 0 + 14 + 0 + 5 = 19.
                    int movementPenaltyCost = currentNode.gCost
                        + currentNode.Get_Distance(diagonal)
                        + diagonal.movementPenalty
                        + Mathf.Max(neighborA.movementPenalty, neighborB.movementPenalty);

                    if(movementPenaltyCost < diagonal.gCost || openNodes.Get_Contains(diagonal) == false) {
                        diagonal.gCost = movementPenaltyCost;
                        diagonal.hCost = int.MaxValue;

                        foreach(PathNode toNode in endNodes) {
                            diagonal.hCost = Mathf.Min(diagonal.hCost, diagonal.Get_Distance(toNode));
                        }

                        diagonal.parent = currentNode;

                        if(openNodes.Get_Contains(diagonal)) {
                            openNodes.Do_UpdateItem(diagonal);
                        } else {
                            openNodes.Do_Add(diagonal);
                        }
                    }
                }
            }

            // Reaching this point means every reachable cell was expanded without meeting a goal.
            ErrorMessage = "Could not find path between points";
            FoundPath = null;
            HasFoundPath = false;
            IsSearching = false;

            void do_RetracePath() {
                // The start node is not added, so the path begins at the first step and is empty
                // when the start is itself a goal.
                HashSet<PathNode> path = new HashSet<PathNode>();

                while(currentNode != startNode) {
                    path.Add(currentNode);
                    currentNode = currentNode.parent;
                }

                FoundPath = path.Reverse();
            }
        }

    }
}
