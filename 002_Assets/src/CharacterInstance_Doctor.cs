using System.Collections.Generic;
using MiriNor;

namespace SELTAVEL {
    public class CharacterInstance_Doctor : CharacterInstance_Human {
        private Queue<HorseCareVisit> queue = new Queue<HorseCareVisit> ();
        private HorseCareType careType;
        private HorseCareVisit currentVisit;

        /// <summary>
        /// One visit per stable, in the order each stable first appears. Horses without an
        /// instance, data or stable are logged and dropped. Visits are appended to the existing
        /// queue, and careType is replaced for all of them.
        /// </summary>
        public void Do_SetHorses(HorseCareType careType, IEnumerable<ID> horses) {
            this.careType = careType;

            var visits = new List<HorseCareVisit>();

            // Create a visit for each stable
            foreach (var id in horses) {
                if(!Singleton<HorseManager>.Instance.Get_Instance(id, out var horse)) {
                    UnityEngine.Debug.LogError("HorseInstance is null of horse " + id);
                    continue;
                }

                var horseData = horse.Get_HorseData();

                if (horseData == null) {
                    UnityEngine.Debug.LogError("HorseData is null of horse " + id);
                    continue;
                }

                if(!horse.Get_Stable(out var stable)) {
                    UnityEngine.Debug.LogError("Stable is null of horse " + id);
                    continue;
                }

                // If horse's stable have already been added to the list of visits - append the current horse to that visit
                // Otherwise - create a new visit and add the horse to that
                HorseCareVisit visit = null;

                // Linear search per horse, which is fine for a small number of visits.
                foreach (var tVisit in visits) {
                    if(tVisit.stable == stable) {
                        visit = tVisit;
                        break;
                    }
                }

                if (visit == null) {
                    visit = new HorseCareVisit();
                    visit.stable = stable;
                    visits.Add(visit);
                }

                // Add horse to the visit list
                visit.horses.Add(horseData);
            }

            // Queue each visit
            foreach (var visit in visits) {
                this.queue.Enqueue(visit);
            }
        }

        public override void Do_StartBehaviour() {
            this.isLeaving = false;
            // Stays non-interactable while spawning; do_WalkToNext turns interaction back on.
            this.CharacterModel.Do_SetInteractable(false);
            Do_Spawn(false, do_WalkToNext);

            // Log that this character has arrived to perform its work
            Singleton<ScheduleManager_Doctor>.Instance.Do_LogVisit();
        }

        /// <summary>
        /// Applies care at once to every visit still queued, without walking. The visit in progress
        /// is already dequeued and is not included.
        /// </summary>
        public void Do_FinishQueue() {
            while (this.queue.Count > 0) {
                var visit = this.queue.Dequeue();

                // Perform care on all horses at this stable
                foreach (var horseData in visit.horses) {
                    // Give the horse care and add a point to the schedule
                    horseData.Do_SpecialistCare(this.careType);
                    Singleton<ScheduleManager_Doctor>.Instance.Do_LogHorse(this.careType);
                }
            }
        }

        public override void On_Pressed() {
            // Any care type other than Deworming shows the dentist text.
            var key = isLeaving ? "[DOCTOR_VISIT_DONE]" : (careType == HorseCareType.Deworming ? "[DOCTOR_VISIT_WORKING_DEWORMING]" : "[DOCTOR_VISIT_WORKING_DENTIST]");

            Singleton<AvatarSpeech>.Instance.Do_PlayDialogue(this, new Dialogue(new LocString("Localization_Events", key)), null, true, null);
        }

        private void do_WalkToNext() {
            this.CharacterModel.Do_SetVisible(true);
            this.CharacterModel.Do_SetInteractable(true);

            // If queue is empty, despawn this character
            if(queue.Count == 0) {
                Do_Despawn();
                return;
            }

            // Otherwise, walk to the next stable
            this.currentVisit = queue.Dequeue();
            // A path failure skips to the next stable, so the horses of that visit get no care.
            do_WalkToBuilding(on_StableReached, do_WalkToNext, this.currentVisit.stable);
        }

        private void on_StableReached(Instance_Building _) {
            // Step inside the stable, wait for a while, then step outside
            this.CharacterModel.Do_SetVisible(false);
            this.CharacterModel.Do_SetInteractable(false);

            // Start visiting all horses from the top:
            do_HandleHorse(0);
        }

        /// <summary>
        /// Each horse gets care followed by a 5 second wait, including the last, e.g. 3 horses keep
        /// the doctor inside for 15 seconds.
        /// </summary>
        private void do_HandleHorse(int index) {
            // Are all horses in the current visit inspected?
            if(index >= currentVisit.horses.Count) {
                do_WalkToNext();
                return;
            }

            // Give the horse care and add a point to the schedule
            currentVisit.horses[index].Do_SpecialistCare(this.careType);
            Singleton<ScheduleManager_Doctor>.Instance.Do_LogHorse(this.careType);

            // Wait for a moment, then give care to the next horse in the list
            var routine = Singleton<TimeManager>.Instance.Routine_InvokeAction(5f, 
                () => { do_HandleHorse(index+1); }
            );

            CharacterModel.Do_PlayRoutine(CharacterModel.RoutineType.Behaviour, routine);
        }
    }
}
