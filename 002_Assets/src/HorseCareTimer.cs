/*
 * Base class for per-care-type timers on a stabled horse. It stores the profile value, a phase,
 * and a countdown in minute steps in a three-entry savable array keyed by the care type.
 * On_MinuteStep counts down and calls the subclass's on_TimerTriggered at zero. Subclasses change
 * phase through do_SetTimer, which also asks HorseManager to refresh the horse's exclamation mark,
 * and apply health and happiness changes through do_ModifyState.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL {
    public abstract class HorseCareTimer : IStartOfDay, IEndOfDay {
        private SavableArray_Int intArray;

        public abstract void Do_SetSatisfied(bool force);
        protected abstract void on_TimerTriggered();

        // data properties
        protected int careProfileValue {
            // Index 0 holds the profile value, index 1 the phase, and index 2 the remaining steps.
            get => this.intArray.value[0];
            set => this.intArray.value[0] = value;
        }
        public HorseCarePhase carePhase {
            get => this.intArray.Get_EnumValue<HorseCarePhase>(1);
            protected set => this.intArray.Do_SetEnumValue<HorseCarePhase>(1, value);
        }
        public int careTimer {
            get => this.intArray.value[2];
            protected set => this.intArray.value[2] = value;
        }

        // caching properties
        protected HorseData_Stabled horse;
        protected HorseCareType careType;
        public HorseCareType CareType => this.careType;

        #region READ / WRITE
        public HorseCareTimer(HorseData_Stabled horse, HorseCareType careType) {
            string key = $"care_{careType}";
            // The array must exist before careProfileValue is set, because that property writes
            // into it.
            intArray = new SavableArray_Int(key, 3);

            this.careProfileValue = horse.Get_CareProfileValue(careType);
            this.horse = horse;
            this.careType = careType;
        }

        public bool Do_ReadData(SaveFileData saveData) {
            this.intArray.Do_Load(saveData);
            // The loaded profile value is replaced by the horse's current one, so only the phase
            // and timer come from the save.
            this.careProfileValue = this.horse.Get_CareProfileValue(this.careType);
            return true;
        }

        public bool Do_SaveData(SaveFileData saveData) {
            saveData.Do_PutValues(new SavableValue[] { this.intArray });
            return true;
        }
        #endregion

        #region EXPOSED
        public ExclemationState Get_ExclemationState() {
            switch (this.carePhase) {
                case HorseCarePhase.NONE:
                case HorseCarePhase.Satisfied:
                    return ExclemationState.NONE;
                case HorseCarePhase.NeedsAttention:
                    return ExclemationState.Yellow;
                case HorseCarePhase.Overdue:
                case HorseCarePhase.Neglected:
                    return ExclemationState.Red;
                default:
                    Debug.LogError(this.carePhase);
                    return ExclemationState.NONE;
            }
        }

        public GameTime Get_Timespan() {
            // A timer with no care reports zero time.
            if (this.carePhase == HorseCarePhase.NONE) {
                return new GameTime(0);
            }
            return new GameTime(this.careTimer);
        }

        public virtual void Do_SetDefaultState() {
            // A profile value of 0 gives no timer; any other value starts in the satisfied phase.
            if (this.careProfileValue == 0) {
                this.do_SetTimer( HorseCarePhase.NONE, 0);
                return;
            }

            this.Do_SetSatisfied(true);
        }

        public virtual void On_StartOfDay(int day) {

        }

        public virtual void On_EndOfDay(int day) {

        }

        public void On_MinuteStep() {
            if (carePhase == HorseCarePhase.NONE) {
                return;
            }

            careTimer--;
            // The trigger fires at zero or below and keeps firing every step until a handler sets
            // a new time.
            if (careTimer > 0) {
                return;
            }

            on_TimerTriggered();
        }
        #endregion

        #region UTILITY
        /// <summary>
        /// With the hour at 9 this gives (20 − 9 − 2 + 10) × 6 = 19 × 6 = 114 steps.
        /// </summary>
        protected int get_MinuteStepsUntillNewDay() {
            int todayHours = 20 - TimeManager.Instance.CurrentTime.Hour - 2; // -2 for some protection
            int tomorrowHours = 10;
            return (todayHours + tomorrowHours) * 6;
        }

        /// <summary>
        /// Scales a 14-hour day of 84 steps: 0.6 gives ceil(50.4) = 51 steps, and 0.3 gives
        /// ceil(25.2) = 26 steps.
        /// </summary>
        protected int get_MinuteSteps(float dayMultiplier) {
            return Mathf.CeilToInt(14f * dayMultiplier * 6f);
        }
        /// <summary>
        /// Whole days count 144 steps each, so 5 days are 720 steps.
        /// </summary>
        protected int get_MinuteSteps(int days) {
            return 144 * days;
        }

        protected void do_SetTimer(HorseCarePhase phase, int time) {
            this.carePhase = phase;
            this.careTimer = time;

            ID id = this.horse.Get_ID();
            // Every phase or timer change refreshes the horse's exclamation status.
            HorseManager.Instance.Do_CheckExclemationStatus(id);
        }

        protected void do_ModifyState(int healthChange, int happinessChange) {
            this.horse.Do_ModifyHealth(healthChange);
            this.horse.Do_ModifyHappiness(happinessChange);
        }
        #endregion
    }
}
