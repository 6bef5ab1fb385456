/*
 * Drives a customer who visits the stables of their horses one at a time before leaving. On start,
 * the horses are grouped by stable into a dictionary of horse counts and the character spawns.
 * Each visit removes one stable, walks there, turns toward it, waits, then hides for a number of
 * time steps that scales with the horse count. The character then reappears facing the other way,
 * waits, and moves on. The chain runs entirely through callbacks and routines on the character
 * model. An empty dictionary or a failed walk ends in despawn.
 */
using System.Collections.Generic;
using System.Linq;
using MiriNor;
using UnityEngine;

namespace SELTAVEL {
    public class CharacterInstance_Customer_Pension : CharacterInstance_Customer {
        /// <summary>
        /// Maps each stable to how many of this customer's horses live there; entries are removed
        /// as they are visited, so the dictionary also serves as the list of remaining work.
        /// </summary>
        private Dictionary<Instance_Stable, int> stableQueue = new Dictionary<Instance_Stable, int>();

        public override void Do_StartBehaviour() {
            do_PopulateStableQueue();
            // The queue is filled before spawning, so the first arrival callback already has
            // stables to visit.
            Do_Spawn(false, do_VisitNextStable);
        }

        private void do_PopulateStableQueue() {
            ID id;

            for (var i = 0; i < customer.HorseCount; i++) {
                id = customer.Get_HorseID(i);

                // Horses with a null ID, no instance or no stable are skipped and add no visit.
                // For example, horses A and B in stable S1 and C in S2 give {S1: 2, S2: 1}.
                if (id.Get_IsNull()) {
                    continue;
                }

                if(!Singleton<HorseManager>.Instance.Get_Instance(id, out var instance)) {
                    continue;
                }

                if(!instance.Get_Stable(out var stable)) {
                    continue;
                }

                if (stableQueue.ContainsKey(stable)) {
                    stableQueue[stable]++;
                }
                else {
                    stableQueue.Add(stable, 1);
                }
            }
        }

        private void do_VisitNextStable() {
            // Reached after the last stable, or at once when no horse had a stable.
            if (stableQueue.Count == 0) {
                do_Leave();
                return;
            }

            // Take the first stable queued.
            var item = stableQueue.ElementAt(0);
            var stable = item.Key;
            // The count is captured into the arrival lambda so the hidden wait matches this
            // stable. If the walk fails, do_Leave despawns and any stables still queued are never
            // visited.
            var horseCount = item.Value;

            // Remove it from the dictionary.
            stableQueue.Remove(stable);

            // Walk to it:
            do_WalkToBuilding(
                (building) => do_StepInside(building, horseCount),
                do_Leave,
                stable
            );
        }

        /// <summary>
        /// Turns toward the building, then after a 1-unit delay hides the character; all of it
        /// plays as a behaviour routine on the model.
        /// </summary>
        private void do_StepInside(Instance_Building building, int horseCount) {
            // Turn towards the building, then begin waiting
            this.CharacterModel.Do_Turn(building.Movement.Get_MiddlePoint().position, 
                () => {

                var routine = Singleton<TimeManager>.Instance.Routine_InvokeAction(1f,
                    () => { do_WaitInside(horseCount); }
                );

                this.CharacterModel.Do_PlayRoutine(CharacterModel.RoutineType.Behaviour, routine);
            });
        }
        
        private void do_WaitInside(int horseCount) {
            // Make the character invisible
            this.CharacterModel.Do_SetVisible(false);

            // Twelve time steps per horse, e.g. 3 horses in this stable mean 36 steps hidden
            // before stepping out.
            var routine = Singleton<TimeManager>.Instance.Routine_WaitSteps(12 * horseCount, do_StepOutside);
            this.CharacterModel.Do_PlayRoutine(SELTAVEL.CharacterModel.RoutineType.Behaviour, routine);
        }

        private void do_StepOutside() {
            // Make the character visible, rotate it 180 degrees, then wait for 2 seconds, and finally visit the next stable / leave.
            this.CharacterModel.Do_SetVisible(true);

            // Yaw is flipped instantly on the transform, without a turn animation, so a character
            // that faced the building now faces away from it.
            var rotation = this.CharacterModel.transform.localEulerAngles;
            rotation.y += 180f;
            this.CharacterModel.transform.localEulerAngles = rotation;

            // Calling do_VisitNextStable again closes the loop until the dictionary is empty.
            var routine = Singleton<TimeManager>.Instance.Routine_InvokeAction(2.0f, 
                () => { do_VisitNextStable(); }
            );

            this.CharacterModel.Do_PlayRoutine(CharacterModel.RoutineType.Behaviour, routine);
        }

        private void do_Leave() {
            Do_Despawn();
        }
    }
}
