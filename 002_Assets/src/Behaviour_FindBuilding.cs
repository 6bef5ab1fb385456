/*
 * Sends the character along a path to the entrance grid points of one or more buildings, then
 * reports which building was reached. The constructors only store the building set. Entrances are
 * gathered again on every start into the inherited target array, and the base class does the path
 * finding. On finish, the character's grid cell is matched against each building's entrances. The
 * first match fires the callback and turns the character toward that building's middle point, and
 * the base finish runs in every case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiriNor;
using UnityEngine;

namespace SELTAVEL {
    public class Behaviour_FindBuilding: Behaviour_FindPath {
        private IEnumerable<Instance_Building> buildings;
        private Action<Instance_Building> onBuildingReached;

        public Behaviour_FindBuilding(Instance_Building building, Action<Instance_Building> onBuildingReached, Action onPathFindingError = null, bool invertMovementPenalties = false) 
            : base(targetPositions: null, onPathFindingError, invertMovementPenalties) {

            // A single building is wrapped in an array so the start and finish loops handle one or
            // many buildings the same way.
            this.buildings = new Instance_Building[] { building };
            this.onBuildingReached = onBuildingReached;
        }

        public Behaviour_FindBuilding(Instance_Building[] buildings, Action<Instance_Building> onBuildingReached, Action onPathFindingError = null, bool invertMovementPenalties = false)
            : base(targetPositions: null, onPathFindingError, invertMovementPenalties) {

            this.buildings = buildings;
            this.onBuildingReached = onBuildingReached;
        }

        public Behaviour_FindBuilding(Type buildingType, Action<Instance_Building> onBuildingReached, Action onPathFindingError = null, bool invertMovementPenalties = false)
            : base(targetPositions: null, onPathFindingError, invertMovementPenalties) {

            // Gather all buildings of the given type
            Singleton<BuildingManager>.Instance.Get_Buildings(out this.buildings, buildingType);
            // With a type, the building list is resolved here at construction, so buildings of
            // that type added later are not searched.
            this.onBuildingReached = onBuildingReached;
        }

        protected override void do_StartBehaviour() {
            // Gather all entrance positions of all buildings
            var allEntrances = new List<Vector2Int>();

            foreach (var building in buildings) {
                building.Get_EntranceGridPoints(out var buildingEntrances);

                // Buildings with no entrances add nothing; their targets would be unreachable
                // anyway.
                if(buildingEntrances != null && buildingEntrances.Count() != 0) {
                    allEntrances.AddRange(buildingEntrances);
                }
            }

            // The targets are rebuilt on each start, so a restarted behaviour uses the current
            // entrances.
            this.targetPositions = allEntrances.ToArray();
            base.do_StartBehaviour();
        }

        protected override void do_FinishBehaviour() {
            var currentGridPosition = character.CharacterModel.Get_GridPosition();

            foreach (var building in buildings) {
                building.Get_EntranceGridPoints(out var entrances);

                // Only an exact cell match counts. If path finding failed, the base calls this
                // finish with the character elsewhere, so no building matches and no callback
                // fires, but the behaviour still finishes.
                if (entrances.Contains(currentGridPosition)) {
                    onBuildingReached?.Invoke(building);
                    // The turn starts after the callback, so the callback runs before the
                    // character faces the building.
                    character.CharacterModel.Do_Turn(building.Movement.Get_MiddlePoint().position);
                    break;
                }
            }

            base.do_FinishBehaviour();
        }
    }
}
