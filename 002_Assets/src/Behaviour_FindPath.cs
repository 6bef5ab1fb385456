/*
 * Asks the PathFinding singleton for a route from the character's current grid cell, passing all
 * target cells, and makes the character model follow the route. The behaviour finishes when the
 * walk completes. Subclasses fill or replace targetPositions before calling this start. A null or
 * empty route counts as an error: the behaviour finishes first and the optional error callback
 * runs afterwards.
 */
using MiriNor;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELTAVEL
{
    public class Behaviour_FindPath : Behaviour {
        protected Vector2Int[] targetPositions;
        protected Action onPathFindingError;
        /// <summary>
        /// Passed unchanged to the path finder on every request.
        /// </summary>
        protected bool invertMovementPenalties;

        public Behaviour_FindPath(Vector2Int targetPosition, Action onPathFindingError = null, bool invertMovementPenalties = false) {
            this.targetPositions = new Vector2Int[] { targetPosition };
            this.onPathFindingError = onPathFindingError;
            this.invertMovementPenalties = invertMovementPenalties;
        }

        public Behaviour_FindPath(Vector2Int[] targetPositions, Action onPathFindingError = null, bool invertMovementPenalties = false) {
            this.targetPositions = targetPositions;
            this.onPathFindingError = onPathFindingError;
            this.invertMovementPenalties = invertMovementPenalties;
        }

        protected override void do_StartBehaviour() {
            Singleton<PathFinding>.Instance.Do_FindPath(on_PathFound, invertMovementPenalties, character.CharacterModel.Get_GridPosition(), targetPositions);
        }

        private void on_PathFound(IEnumerable<PathNode> path) {
            // Count() enumerates the route once just to test it; an empty route is handled the
            // same as null.
            if(path == null || path.Count() == 0) {
                Debug.LogError("Behaviour encountered pathfinding error");
                // The finish runs before the error callback, so the callback sees a behaviour that
                // has already ended, and a subclass finish override runs too.
                do_FinishBehaviour();
                onPathFindingError?.Invoke();
                return;
            }

            // The virtual finish is passed as the completion callback, so subclass overrides such
            // as building matching or despawn phases run on arrival.
            character.CharacterModel.Do_FollowPath(path, do_FinishBehaviour);
        }
    }
}
