/*
 * Manages an outdoor paddock. Horses stand on anchor transforms, and three reservation slots each
 * day bring reserved horses out at a slot's start time and take them back inside at its end time.
 * Awake builds the slots and the currentHorses array that every other method reads, so nothing
 * here works before Awake has run. On_MinuteStep must be called every minute step, because slot
 * triggers fire only when the current time equals a slot boundary exactly. On_StartOfDay clears
 * all reservations, and Do_ReserveSlot fills them again for the day.
 */
using System.Collections.Generic;
using System.Linq;
using MiriNor;
using UnityEngine;

namespace SELTAVEL {
    public class HorseArea_Outside : HorseArea {
        // time management
        private const int dayStartHour = 7;
        private const int dayEndHour = 19;

        // slot management
        private const float slotLength = 3.75f;
        private const float gapLength = 0.25f;

        // exposed
        [SerializeField]
        private Transform[] placePositions;

        /// <summary>
        /// Caps both the number of horses outside at once and the number of reservations per slot.
        /// It is separate from the number of anchors in placePositions.
        /// </summary>
        [SerializeField]
        private int maxHorseCount = 1;

        // non exposed
        private HorseArea_Outside_Slot[] reservationSlots;
        /// <summary>
        /// Runs parallel to placePositions: entry i holds the horse on anchor i, and null marks a
        /// free anchor.
        /// </summary>
        private Instance_Horse[] currentHorses;

        /// <summary>
        /// Both reservationSlots and currentHorses stay null until this runs.
        /// </summary>
        private void Awake() {
            do_CreateSlots();
        }

        #region EXPOSED
        public int Get_MaxHorseCount() {
            return this.maxHorseCount;
        }

        /// <summary>
        /// Returns the number of horses that are currently on this area.
        /// </summary>
        /// <returns></returns>
        public int Get_HorseCount() {
            int horseCount = 0;
            // Inactive horses are collected and only brought inside after the count loop, so the
            // count runs over an unchanged array. As a result, every caller of this method, such
            // as Get_HasRoom and Get_CanPlace, may bring horses inside as a side effect.
            HashSet<Instance_Horse> horsesToBringInside = new HashSet<Instance_Horse>();
            foreach (Instance_Horse horse in this.currentHorses) {
                if (horse == null) {
                    continue;
                }
                if (!horse.gameObject.activeInHierarchy) {
                    Debug.LogError("We got em boys: " + horse.Get_HorseData().Name);
                    Debug.LogError(horse.Get_IsOutside(out _));
                    horsesToBringInside.Add(horse);
                    continue;
                }
                // Only horses that are active in the hierarchy count toward the total.
                horseCount++;
            }

            foreach (Instance_Horse horse in horsesToBringInside) {
                horse.Do_BringInside();
            }
            
            return horseCount;
        }

        public override bool Get_HasRoom() {
            return this.Get_HorseCount() < this.maxHorseCount;
        }

        /// <summary>
        /// Returns true when any slot has fewer reservations than maxHorseCount. With maxHorseCount
        /// 1 and three slots, three horses can be reserved per day.
        /// </summary>
        public bool Get_CanReserveSpot() {
            foreach (HorseArea_Outside_Slot slot in this.reservationSlots) {
                if (slot.reservationList.Count < maxHorseCount) {
                    return true;
                }
            }
            return false;
        }

        public override bool Get_CanPlace(Instance_Horse horse, Vector3 worldPosition) {
            if (horse == null) {
                Debug.LogError($"Horse is null");
                return false;
            }
            if (!this.Get_HasRoom()) {
                return false;
            }
            // Only the anchor nearest the position is checked. If that anchor is taken, placement
            // fails even when another anchor is free.
            Transform closestAnchor = get_ClosestAnchor(worldPosition, out int index);
            if (closestAnchor == null) {
                return false;
            }

            Instance_Horse atIndex = currentHorses[index];
            if (atIndex != null) {
                return false;
            }
            
            return true;
        }

        public override bool Do_PlaceHorse(Instance_Horse horse, Vector3 worldPosition) {
            if (!this.Get_CanPlace(horse, worldPosition)) {
                return false;
            }

            // The anchor is looked up again because Get_CanPlace returns only a bool and not the
            // index.
            var closestAnchor = get_ClosestAnchor(worldPosition, out int index);
            if (closestAnchor == null) {
                return false;
            }

            this.currentHorses[index] = horse;
            // Unlike on_StartTimeTriggered, this does not call Do_PlaceOutside or set a rotation;
            // it only records the horse and moves it onto the anchor.
            horse.transform.SetParent(closestAnchor);
            horse.transform.localPosition = Vector3.zero;
            return true;
        }

        /// <summary>
        /// Clears only the first matching entry and returns false when the horse is on no anchor.
        /// The horse's transform parent is left as it is.
        /// </summary>
        public override bool Do_RemoveHorse(Instance_Horse horse) {
            for (int i = 0; i < this.currentHorses.Length; i++) {
                if (this.currentHorses[i] != horse) {
                    continue;
                }

                this.currentHorses[i] = null;
                return true;
            }
            return false;
        }

        public bool Do_ReserveSlot(Instance_Horse horse) {
            if (horse == null) {
                Debug.LogError("Horse is null");
                return false;
            }

            // get all reservation lists that are not full yet
            List<int> freeReservationList = new List<int>();
            for (int i = 0; i < this.reservationSlots.Length; i++) {
                if (this.reservationSlots[i].reservationList.Count < this.maxHorseCount) {
                    freeReservationList.Add(i);
                }
            }

            if (freeReservationList.Count == 0) {
                return false;
            }

            // select one at random
            int randomSelectIndex = PredRandom.Range(0, freeReservationList.Count);
            // The roll picks only among slots that are not full. The same horse can still be
            // reserved in several slots, or twice in one.
            int index = freeReservationList[randomSelectIndex];

            // add it to the reservation list
            this.reservationSlots[index].reservationList.Add(horse);

            // schedule the paddock time to sync during save/ load
            horse.Get_HorseData().Do_SchedulePaddockTime(this.reservationSlots[index].startTime);
            
            return true;
        }

        /// <summary>
        /// Reservations last one day; the day number is not used.
        /// </summary>
        public void On_StartOfDay(int day) {
            do_EmptySlots();
        }
        
        /// <summary>
        /// Slot triggers run first, so horses placed by a start trigger in this step are already
        /// marked as outside by the loop below.
        /// </summary>
        public void On_MinuteStep() {
            do_CheckSlotTriggers();
            foreach (Instance_Horse horse in this.currentHorses) {
                if (horse == null) {
                    continue;
                }
                horse.Do_MarkAsOutside();
            }
        }
        #endregion

        #region UTILITY
        private Transform get_ClosestAnchor(Vector3 worldPosition, out int anchorIndex) {
            // Only the input's height is zeroed. Anchor heights are kept, so an anchor at a
            // different height still adds its vertical offset to the distance.
            worldPosition.y = 0;
            anchorIndex = 0;
            Transform closestAnchor = null;
            float closestDistance = 0f;
            
            for (int i = 0; i < this.placePositions.Length; i++) {
                var distance = Vector3.Distance(worldPosition, this.placePositions[i].position);
                // Equal distances do not skip, so the last of several equally close anchors wins:
                // distances 2, 2, 3 give index 1. With no anchors the method returns null and
                // index 0.
                if (closestAnchor != null && distance > closestDistance) {
                    continue;
                }
                anchorIndex = i;
                closestAnchor = this.placePositions[i];
                closestDistance = distance;
            }
            return closestAnchor;
        }

        private void do_CreateSlots() {
            // This always evaluates to three slots.
            int reservationCount = Mathf.FloorToInt(1*3);
            this.reservationSlots = new HorseArea_Outside_Slot[reservationCount];

            GameTime startTime = new GameTime(dayStartHour, 0);
            GameTime endTime = new GameTime();

            // calc minute steps from settings
            int minutesSlot = Mathf.CeilToInt(slotLength / 60 * 360);
            // Hours become minute steps by dividing by 60 and multiplying by 360, which is six
            // steps per hour. The slot is ceil(3.75 × 6) = ceil(22.5) = 23 steps, and the gap is
            // floor(0.25 × 6) = floor(1.5) = 1 step.
            int minutesSlotGap = Mathf.FloorToInt(gapLength / 60 * 360);

            // The first slot starts at 7:00, and each later start comes 24 steps after the
            // previous one, so slots are in ascending order. do_CheckSlotTriggers relies on that
            // order to stop early.
            for (int i = 0; i < this.reservationSlots.Length; i++) {
                endTime = new GameTime(startTime);
                endTime.Do_AddMinuteSteps(minutesSlot);
                this.reservationSlots[i] = new HorseArea_Outside_Slot(startTime, endTime);

                // prepare next time block
                startTime = new GameTime(endTime);
                startTime.Do_AddMinuteSteps(minutesSlotGap);
            }

            // Sized to placePositions rather than maxHorseCount, so indices match anchors one to
            // one.
            this.currentHorses = new Instance_Horse[this.placePositions.Length];
        }

        private void do_EmptySlots() {
            foreach (HorseArea_Outside_Slot slot in this.reservationSlots) {
                slot.reservationList.Clear();
            }
        }

        /// <summary>
        /// Must run every step: a start or end time that passes without an exact match never
        /// triggers.
        /// </summary>
        private void do_CheckSlotTriggers() {
            var now = TimeManager.Instance.CurrentTime;
            for (int i = 0; i < this.reservationSlots.Length; i++) {
                // if its not triggered, its in the future, so we break
                if (now.Get_IsBefore(this.reservationSlots[i].startTime)) {
                    break;
                }

                // A start trigger stops the scan, while an end trigger lets it continue to later
                // slots. Each end is one step before the next start, so the two never fall on the
                // same step.
                if (now.Get_IsSameTime(this.reservationSlots[i].startTime)) {
                    // activate horses of that reservation, end evaluation
                    this.on_StartTimeTriggered(i);
                    break;
                }
                else if (now.Get_IsSameTime(this.reservationSlots[i].endTime)) {
                    // deactivate horses of that reservation, evaluate next
                    this.on_EndTimeTriggered(i);
                }
            }
        }

        /// <summary>
        /// Makes room first, then drops the reserved horses onto random free anchors.
        /// </summary>
        private void on_StartTimeTriggered(int slotIndex) {
            List<Instance_Horse> horseList = this.reservationSlots[slotIndex].reservationList;

            // test if there is space
            if (this.Get_HorseCount() + horseList.Count > this.maxHorseCount) {
                // make some space is necessary
                List<Instance_Horse> currentHorseList = new List<Instance_Horse>();
                foreach (Instance_Horse horse in this.currentHorses) {
                    if (horse == null) {
                        continue;
                    }
                    currentHorseList.Add(horse);
                }

                // remove horses randomly
                for (int i = currentHorseList.Count + horseList.Count; i > this.maxHorseCount; i--) {
                    // Each pass brings one random horse inside until current plus reserved horses
                    // fit. For example, with maxHorseCount 2, one horse outside and two reserved,
                    // i starts at 3, so one horse is removed and the loop stops at 2. If the list
                    // empties first, the loop logs and stops.
                    if (currentHorseList.Count == 0) {
                        Debug.LogError(string.Format("No more horses to remove.. {0}, {1}", horseList.Count, i));
                        break;
                    }

                    int index = PredRandom.Range(0, currentHorseList.Count);
                    currentHorseList[index].Do_BringInside();
                    currentHorseList.RemoveAt(index);
                }
            }


            // get available placement spots
            List<int> anchorsAvailable = new List<int>();
            // Free anchors are gathered only after the removals above, so any entry those removals
            // cleared in currentHorses counts as free.
            for (int i = 0; i < this.currentHorses.Length; i++) {
                if (this.currentHorses[i] != null) {
                    continue;
                }
                anchorsAvailable.Add(i);
            }


            // initial placing
            foreach (Instance_Horse horse in horseList) {
                // When there are fewer free anchors than reserved horses, the extra horses are
                // logged and left where they are.
                if (anchorsAvailable.Count == 0) {
                    Debug.LogError("No anchor available for horse");
                    continue;
                }

                // roll random anchor
                int index = PredRandom.Range(0, anchorsAvailable.Count);
                // Removing the rolled entry keeps two reserved horses from landing on the same
                // anchor.
                int rolledAnchor = anchorsAvailable[index];

                // remove anchor from available anchors
                anchorsAvailable.RemoveAt(index);
                
                // place the horse properly
                this.currentHorses[rolledAnchor] = horse;
                // Unlike Do_PlaceHorse, this tells the horse its area. The yaw below is rolled
                // with UnityEngine.Random rather than PredRandom.
                horse.Do_PlaceOutside(this);
                horse.transform.SetParent(this.placePositions[rolledAnchor]);
                horse.transform.localPosition = Vector3.zero;
                horse.transform.localEulerAngles = new Vector3(0, Random.Range(0f, 360f), 0);

                // set behavior to idle
                horse.Animator.Do_SetIdle();
            }
        }

        /// <summary>
        /// Horses that are no longer in currentHorses, such as ones already brought inside, are
        /// skipped.
        /// </summary>
        private void on_EndTimeTriggered(int slotIndex) {
            foreach (Instance_Horse horse in this.reservationSlots[slotIndex].reservationList) {
                if (horse == null) {
                    continue;
                }
                if (!this.currentHorses.Contains(horse)) {
                    continue;
                }
                horse.Do_BringInside();
            }
        }
        #endregion
    }

    /// <summary>
    /// A slot has a start time and an end time for reservations
    /// </summary>
    public class HorseArea_Outside_Slot {
        public GameTime startTime { get; private set; }
        public GameTime endTime { get; private set; }
        public List<Instance_Horse> reservationList { get; private set; }

        public HorseArea_Outside_Slot(GameTime startTime, GameTime endTime) {
            // Stores its own GameTime objects built from the arguments rather than the caller's
            // references.
            this.startTime = new GameTime(startTime);
            this.endTime = new GameTime(endTime);
            this.reservationList = new List<Instance_Horse>();
        }
    }
}
