/*
 * Serves grid path requests by building a fresh node grid for each request and handing it to a
 * background search job. Do_Initialize must build the walkability mask and the path-tile mask
 * before the first request, since node building reads both. Update polls the pending jobs on the
 * main thread and invokes each completion callback there once its search stops, passing null on
 * failure. Replacing either mask restarts every pending job on nodes rebuilt from the new masks,
 * keeping their callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELTAVEL {
    public class PathFinding : MiriNor.Singleton<PathFinding> {
        public const int pathMovementPenalty  = 0;
        public const int grassMovementPenalty = 5;

        /// <summary>
        /// Both are refreshed every time a node grid is built, and running jobs read them to turn
        /// grid coordinates into node array indices.
        /// </summary>
        public Vector2Int minGridPoint { get; private set; }
        public Vector2Int gridSize     { get; private set; }

        private GridMask     gridMask;
        private bool[,]      pathMask;
        private PathFindingJob _job;
        private List<PathFindingJob> jobs = new List<PathFindingJob>();


        public bool Get_PointPermission(Vector2Int gridPosition, GridAreaPermission requiredPermission) {
            return gridMask.Get_HasRequiredPermission(gridPosition, requiredPermission);
        }

        public void Do_Initialize() {
            gridMask = GridMask.Construct();
            pathMask = Tile_Instance.Get_TileMask(MiriNor.Singleton<GridManager>.Instance.Grid);
        }

        public void Do_UpdateBlockedMask() {
            gridMask = GridMask.Construct();
            do_ResetJobs();
        }

        public void Do_UpdatePathMask() {
            pathMask = Tile_Instance.Get_TileMask(MiriNor.Singleton<GridManager>.Instance.Grid);
            do_ResetJobs();
        }

        /// <summary>
        /// Null or empty targets report null at once without creating a job; otherwise the callback
        /// fires later from Update.
        /// </summary>
        public void Do_FindPath(Action<IEnumerable<PathNode>> onComplete, bool invertMovementPenalties, Vector2Int fromPosition, params Vector2Int[] toPositions) {
            if(toPositions == null || toPositions.Length == 0) {
                onComplete?.Invoke(null);
                return;
            }

            // Inverting swaps the costs, so with the defaults a path tile costs 5 and grass costs
            // 0, and the route prefers grass.
            int pathPenalty  = invertMovementPenalties ? grassMovementPenalty : pathMovementPenalty;
            int grassPenalty = invertMovementPenalties ? pathMovementPenalty  : grassMovementPenalty;

            jobs.Add(new PathFindingJob(onComplete, pathPenalty, grassPenalty, fromPosition, toPositions, get_PathNodes(pathPenalty, grassPenalty)));
        }

        public void Do_FindClosestBuilding(Action<IEnumerable<PathNode>, Instance_Building> onComplete, bool invertMovementPenalties, Vector2Int fromPosition, params Instance_Building[] buildings) {
            List<Vector2Int>                                     entrancePoints = new List<Vector2Int>();
            Dictionary<IEnumerable<Vector2Int>, Instance_Building> buildingDict    = new Dictionary<IEnumerable<Vector2Int>, Instance_Building>();

            foreach(Instance_Building building in buildings) {
                building.Get_EntranceGridPoints(out IEnumerable<Vector2Int> points);

                // A building without entrances gets its own empty array, so it can still be a
                // dictionary key without adding any targets.
                if(points == null || points.Count() == 0) {
                    points = new Vector2Int[] { };
                }

                entrancePoints.AddRange(points);
                buildingDict.Add(points, building);
            }

            Do_FindPath((IEnumerable<PathNode> path) => {
                if(path == null || path.Count() == 0) {
                    onComplete?.Invoke(null, null);
                    return;
                }

                // The found path does not include the start cell, so its last node is the reached
                // entrance; a start already on an entrance yields an empty path and reports null.
                Vector2Int reachedPosition = path.Last().gridPosition;

                foreach(KeyValuePair<IEnumerable<Vector2Int>, Instance_Building> kvp in buildingDict) {
                    if(kvp.Key.Contains(reachedPosition)) {
                        onComplete?.Invoke(path, kvp.Value);
                        return;
                    }
                }

                Debug.LogError("Weird pathfinding error..");
                onComplete?.Invoke(null, null);
            }, invertMovementPenalties, fromPosition, entrancePoints.ToArray());
        }

        /// <summary>
        /// Builds a straight or stair-like cell line without checking walkability. Aligned points
        /// step one cell at a time; otherwise the route splits at the midpoint into three straight
        /// segments. For (0,0) to (4,2), the wider x span gives corners (2,0) and (2,2), so the
        /// points are (1,0),(2,0),(2,1),(2,2),(3,2),(4,2).
        /// </summary>
        public IEnumerable<Vector2Int> Do_FindSimplePath(Vector2Int fromPosition, Vector2Int toPosition, bool includeFromPosition) {
            List<Vector2Int> points = new List<Vector2Int>();

            if(includeFromPosition) {
                points.Add(fromPosition);
            }

            // Equal ends still add the end point, so a zero-length segment inside the recursion
            // contributes one cell.
            if(fromPosition == toPosition) {
                points.Add(toPosition);
                return points;
            }

            Vector2Int currentPoint = fromPosition;

            if(currentPoint.x == toPosition.x) {
                while(currentPoint.y != toPosition.y) {
                    currentPoint.y = MoveTowards(currentPoint.y, toPosition.y, 1);
                    points.Add(currentPoint);
                }

                return points;
            }

            if(currentPoint.y == toPosition.y) {
                while(currentPoint.x != toPosition.x) {
                    currentPoint.x = MoveTowards(currentPoint.x, toPosition.x, 1);
                    points.Add(currentPoint);
                }

                return points;
            }

            Vector2Int middlePoint = new Vector2Int(Mathf.RoundToInt(Mathf.Lerp(currentPoint.x, toPosition.x, .5f)), Mathf.RoundToInt(Mathf.Lerp(currentPoint.y, toPosition.y, .5f)));

            Vector2Int middleA;
            Vector2Int middleB;

            if(Mathf.Abs(currentPoint.x - toPosition.x) > Mathf.Abs(currentPoint.y - toPosition.y)) {
                middleA = new Vector2Int(middlePoint.x, currentPoint.y);
                middleB = new Vector2Int(middlePoint.x, toPosition.y);
            } else {
                middleA = new Vector2Int(currentPoint.x, middlePoint.y);
                middleB = new Vector2Int(toPosition.x, middlePoint.y);
            }

            points.AddRange(Do_FindSimplePath(fromPosition, middleA, false));
            points.AddRange(Do_FindSimplePath(middleA, middleB, false));
            points.AddRange(Do_FindSimplePath(middleB, toPosition, false));

            return points;
        }

        /// <summary>
        /// Steps at most maxDelta toward target. For 3 toward 7 with maxDelta 1, the diff of 4 and
        /// the signed step of 1 give 4; taking the smaller magnitude stops any overshoot.
        /// </summary>
        private int MoveTowards(int current, int target, int maxDelta) {
            int diff = target - current;

            if(diff == 0) {
                return current;
            }

            maxDelta *= Mathf.Clamp(diff, -1, 1);
            return current + ClosestToZero(diff, maxDelta);
        }

        private int ClosestToZero(int a, int b) {
            return Mathf.Abs(a) < Mathf.Abs(b) ? a : b;
        }

        private PathNode[,] get_PathNodes(int pathMovementPenalty, int grassMovementPenalty) {
            MiriNor.Singleton<GridManager>.Instance.Grid.Get_GridInfo(out Vector2Int minIndex, out Vector2Int maxIndex);
            gridSize = maxIndex - minIndex;
            minGridPoint = minIndex;

            // Nodes are indexed from zero, offset by minIndex, and the path mask is read with the
            // same zero-based indices.
            PathNode[,] nodes = new PathNode[gridSize.x, gridSize.y];
            Vector2Int gridPosition = new Vector2Int();

            for(int gridX = 0; gridX < gridSize.x; gridX++) {
                gridPosition.x = minIndex.x + gridX;

                for(int gridY = 0; gridY < gridSize.y; gridY++) {
                    gridPosition.y = minIndex.y + gridY;

                    nodes[gridX, gridY] = new PathNode(gridPosition.x, gridPosition.y);
                    nodes[gridX, gridY].isWalkable = gridMask.Get_IsWalkable(gridPosition.x, gridPosition.y);
                    // A true path-mask cell is a path tile and takes the path penalty; every other
                    // cell takes the grass penalty.
                    nodes[gridX, gridY].movementPenalty = pathMask[gridX, gridY] ? pathMovementPenalty : grassMovementPenalty;
                }
            }

            return nodes;
        }

        private void do_ResetJobs() {
            if(jobs.Count == 0) {
                return;
            }

            List<PathFindingJob> newJobs = new List<PathFindingJob>();

            foreach(PathFindingJob job in jobs) {
                // Each replacement job is created, and so starts searching, before the old one is
                // quit; quitting clears the old callback so it never fires.
                newJobs.Add(new PathFindingJob(
                    job.OnComplete, 
                    job.PathMovementPenalty, 
                    job.GrassMovementPenalty, 
                    job.FromPosition, 
                    job.ToPositions, 
                    get_PathNodes(job.PathMovementPenalty, job.GrassMovementPenalty)
                ));

                job.Do_QuitJob();
            }

            jobs = newJobs;
        }

        private void Update() {
            for(int i = 0; i < jobs.Count; i++) {
                _job = jobs[i];

                if(!_job.IsSearching) {
                    if(!_job.HasFoundPath) {
                        Debug.LogError(_job.ErrorMessage);
                    }

                    // Failed jobs still invoke their callback, with a null path, after logging the
                    // error.
                    _job.OnComplete?.Invoke(_job.FoundPath);
                    jobs.RemoveAt(i);
                    // Stepping the index back keeps the loop on the element that slid into the
                    // removed slot.
                    i--;
                }
            }
        }

    }
}
