/*
 * Sends a worker through a queue of manure storages, emptying each one and charging for the visit.
 * Do_AddStop fills the queue and adds up the cost before the visit. Do_StartBehaviour spawns the
 * character, and the spawn callback records the visit, deducts the cost once and starts walking.
 * Each stop walks, waits 3.0, then empties, and every path ends in do_WalkToNext until the queue
 * is empty and the character despawns.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiriNor;
namespace SELTAVEL
{
    public class CharacterInstance_Manureman : CharacterInstance_Human
    {
        /// <summary>
        /// Storages still to visit, in the order their IDs were added; the one being served moves
        /// into currentTarget.
        /// </summary>
        private Queue<Instance_ManureStorage> queue = new Queue<Instance_ManureStorage>();
        
        private int cost;
        private bool isSpeedVisit;
        private Instance_ManureStorage currentTarget;
        
        
        #region Public API
        public bool Get_HasStorageInQueue(Instance_ManureStorage storage)
        {
            Debug.Log("Queue check: " + (currentTarget == storage || queue.Contains(storage)));
            // currentTarget counts as queued, so a storage already dequeued but not yet emptied is
            // still reported.
            return currentTarget == storage || queue.Contains(storage);
        }

        public bool Get_IsSpeedVisit()
        {
            return isSpeedVisit;
        }

        /// <summary>
        /// Returns false once the worker is leaving. IDs that BuildingManager cannot resolve to a
        /// storage are skipped. Cost adds up across calls, but isSpeedVisit takes the value from
        /// the latest call.
        /// </summary>
        public bool Do_AddStop(ScheduleData_Manure data)
        {
            if (isLeaving) return false;
            
            data.Do_IterateIDs(id =>
            {
                if (!Singleton<BuildingManager>.Instance.Get_Instance(id, out Instance_ManureStorage storage))
                    return;
                queue.Enqueue(storage);
            });
            cost += data.Cost;
            isSpeedVisit = data.IsSpeedVisit;
            return true;
        }
        
        public override void Do_StartBehaviour()
        {
            // Clears isLeaving so Do_AddStop accepts stops again, and keeps the model
            // non-interactable until the spawn finishes.
            isLeaving = false;
            CharacterModel.Do_SetInteractable(false);
            Do_Spawn(false, do_Start);
        }

        public override void Do_OpenCasualDialogue()
        {
            Dialogue timeDialogue = new Dialogue(new LocString("Localization_Events", "[MANURE_DIALOGUE]"));
            Singleton<AvatarSpeech>.Instance.Do_PlayDialogue(this, timeDialogue);
        }
        #endregion
        
        #region Logic
        private void do_Start()
        { 
            Singleton<ScheduleManager_Manure>.Instance.Do_SaveVisit(isSpeedVisit);
            // The whole accumulated cost is taken in one forced charge, so stops added after this
            // point are not billed.
            Singleton<FinanceManager>.Instance.Do_ForceSubtractMoney(cost, FinancialHistoryType.Exp_Rec_ManureRemoval);
            do_WalkToNext();
        }

        private void do_WalkToNext()
        {
            CharacterModel.Do_SetInteractable(true);
            // An empty queue, including one that was empty from the start, ends the visit at once.
            if (queue.Count == 0)
            {
                Do_Despawn(null, null);
                return;
            }
            
            currentTarget = queue.Dequeue();
            // A null entry is skipped by recursing, so several null entries in a row are dropped
            // one after another.
            if (currentTarget == null)
            {
                do_WalkToNext();
                return;
            }
            // Both the arrival callback and the failure callback interact with the target, so the
            // storage is emptied even if it can't be reached.
            do_WalkToBuilding(building =>
            {
                do_Interact(building);
            }, () =>
            {
                do_Interact(currentTarget);
            }, currentTarget);
        }
        
        private void do_Interact(Instance_Building building)
        { 
            // The 3.0 wait runs on the model's coroutine, so it stops if the model stops its
            // coroutines.
            IEnumerator routine = Singleton<TimeManager>.Instance.Routine_InvokeAction(3.0f, do_Empty);
            CharacterModel.StartCoroutine(routine);
        }

        private void do_Empty()
        {
            // The target can become null during the wait; the worker then moves on without
            // emptying anything.
            if (currentTarget == null)
            {
                do_WalkToNext();
                return;
            }
            // The amount is read before Do_EmptyStorage, which is why it can still be recorded
            // afterwards; a zero amount records nothing.
            int emptied = currentTarget.StoredAmount;
            if (emptied == 0)
            {
                currentTarget = null;
                do_WalkToNext();
                return;
            }
            Singleton<ScheduleManager_Manure>.Instance.Do_SaveEmptying(emptied);
            currentTarget.Do_EmptyStorage();
            currentTarget = null;
            do_WalkToNext();
        }

        #endregion
    }
}
