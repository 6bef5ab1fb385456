/*
 * Moves a character to a grid cell, or to the nearest entrance of one of several buildings, and
 * then finishes the behaviour. On start, grid targets are tried first and building targets second.
 * Each path attempt hands the character model two callbacks: one that finishes and one that
 * retries. A failed attempt snaps the character to the spawner's first entrance point and tries
 * once more. A second failure raises the error callback or, if none is set, finishes anyway.
 */
using MiriNor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELTAVEL {
    public class BehaviourState_Move : BehaviourState {
        public Instance_Building BuildingTarget { get; private set; }

        /// <summary>
        /// These constructors leave the error callback null, so within this class a second path
        /// failure ends in finishing rather than an error.
        /// </summary>
        public BehaviourState_Move(Vector2Int gridPosition, Action onBehaviourStarted = null, Action onBehaviourInterrupted = null, Action onBehaviourFinished = null) : base(onBehaviourStarted, onBehaviourInterrupted, onBehaviourFinished: onBehaviourFinished) {
            gridPositionTargets = new Vector2Int[] { gridPosition };
        }
        public BehaviourState_Move(Instance_Building building, Action onBehaviourStarted = null, Action onBehaviourInterrupted = null, Action onBehaviourFinished = null) : base(onBehaviourStarted, onBehaviourInterrupted, onBehaviourFinished: onBehaviourFinished) {
            buildingTargets = new Instance_Building[] { building };
        }
        public BehaviourState_Move(Instance_Building[] buildings, Action onBehaviourStarted = null, Action onBehaviourInterrupted = null, Action onBehaviourFinished = null) : base(onBehaviourStarted, onBehaviourInterrupted, onBehaviourFinished: onBehaviourFinished) {
            buildingTargets = buildings;
        }

        protected override void on_StartBehaviour() {
            if(FrankUtility.Get_IsEmptyCollection(gridPositionTargets) == false) {
                do_MoveToGridPosition();
                return;
            }

            if(FrankUtility.Get_IsEmptyCollection(buildingTargets) == false) {
                do_MoveToBuillding();
                return;
            }

            // With no targets the behaviour only logs and never raises its finished callback.
            Debug.LogError("BehaviourState_Move has no targets");
        }

        private void do_MoveToGridPosition() {
            characterInstance.CharacterModel.Do_FindAndFollowPath(() => {
                do_FinishBehaviour();
            }, () => {
                if(hasRetried) {
                    if(onBehaiourError != null) {
                        onBehaiourError.Invoke();
                    } else {
                        do_FinishBehaviour();
                    }
                    return;
                }

                // The flag is never cleared, so the whole state gets one retry in total, not one
                // per call.
                hasRetried = true;

                // FirstOrDefault gives (0,0) if the spawner reports no entrance points.
                Vector2Int position = MiriNor.Singleton<CharacterSpawner>.Instance.Get_EntrancePoints().FirstOrDefault();
                characterInstance.CharacterModel.Do_SnapToGridPosition(position);
                do_MoveToGridPosition();
            }, gridPositionTargets.ToArray());
        }

        private void do_MoveToBuillding() {
            List<Vector2Int> entrancePoints = new List<Vector2Int>();
            List<IEnumerable<Vector2Int>> buildingEntrances = new List<IEnumerable<Vector2Int>>();

            // Each building's entrance list is kept at the same index as its building, so the
            // arrival handler can map the reached cell back to that building.
            foreach(Instance_Building building in buildingTargets) {
                building.Get_EntranceGridPoints(out IEnumerable<Vector2Int> points);
                entrancePoints.AddRange(points);
                buildingEntrances.Add(points);
            }

            characterInstance.CharacterModel.Do_FindAndFollowPath(() => {
                Vector2Int reachedGridPosition = characterInstance.CharacterModel.Get_GridPosition();

                // The first building whose entrances include the reached cell becomes the target;
                // if two buildings share that cell, the earlier one in the array wins.
                for(int i = 0; i < buildingTargets.Count(); i++) {
                    if(buildingEntrances[i].Contains(reachedGridPosition)) {
                        BuildingTarget = buildingTargets.ElementAt(i);
                        break;
                    }
                }

                // The state finishes only after the character has turned toward the building's
                // middle point.
                characterInstance.CharacterModel.Do_Turn(BuildingTarget.Movement.Get_MiddlePoint().position, do_FinishBehaviour);
            }, () => {
                if(hasRetried) {
                    if(onBehaiourError != null) {
                        onBehaiourError.Invoke();
                    } else {
                        do_FinishBehaviour();
                    }
                    return;
                }

                hasRetried = true;

                Vector2Int position = MiriNor.Singleton<CharacterSpawner>.Instance.Get_EntrancePoints().FirstOrDefault();
                characterInstance.CharacterModel.Do_SnapToGridPosition(position);
                do_MoveToBuillding();
            }, entrancePoints.ToArray());
        }

        protected override void on_StopBehaviour() {
            characterInstance.CharacterModel.Do_ResetCharacter();
        }

        protected override void on_FinishBehaviour() {
            
        }

        private IEnumerable<Vector2Int> gridPositionTargets;
        private IEnumerable<Instance_Building> buildingTargets;
        private bool hasRetried = false;
    }
}
