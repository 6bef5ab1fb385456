/*
 * Daily care timer. Giving care marks it satisfied until the next day, and each new day starts an
 * attention countdown. Prolonged neglect lowers health and happiness repeatedly, while the end of
 * each day rewards or penalizes once depending on whether the phase is satisfied.
 */
using UnityEngine;

namespace SELTAVEL {
    public class HorseCareTimer_Daily : HorseCareTimer {
        protected int baseHealthChange;
        protected int baseHappinessChange;

        public HorseCareTimer_Daily(HorseData_Stabled horse, HorseCareType careType, int baseHealthChange = 5, int baseHappinessChange = 5)
            : base(horse, careType){
            this.baseHealthChange = baseHealthChange;
            this.baseHappinessChange = baseHappinessChange;
        }

        public override void Do_SetSatisfied(bool force) {
            if (this.carePhase == HorseCarePhase.NONE && !force) {
                return;
            }

            // At hour 9 this is 114 + 1 = 115 steps.
            this.do_SetTimer(HorseCarePhase.Satisfied, this.get_MinuteStepsUntillNewDay() + 1);
        }

        public override void On_StartOfDay(int day) {
            if (this.carePhase == HorseCarePhase.NONE) {
                return;
            }

            // A satisfied horse gets 51 steps of NeedsAttention. Any other phase means care was
            // missed: it goes straight to Neglected for 26 steps and counts one step at once,
            // leaving 25.
            if (this.carePhase == HorseCarePhase.Satisfied) {
                this.do_SetTimer(HorseCarePhase.NeedsAttention, this.get_MinuteSteps(0.6f));
            }
            else {
                this.do_SetTimer(HorseCarePhase.Neglected, this.get_MinuteSteps(0.3f));
                this.On_MinuteStep();
            }
        }

        public override void On_EndOfDay(int day) {
            if (this.carePhase == HorseCarePhase.NONE) {
                return;
            }

            // Only the Satisfied phase counts as cared for; NeedsAttention, Overdue and Neglected
            // all take the penalty.
            if (this.carePhase == HorseCarePhase.Satisfied) {
                this.do_ModifyState(this.baseHealthChange, this.baseHappinessChange);
            }
            else {
                this.do_ModifyState(-this.baseHealthChange, -this.baseHappinessChange);
            }

        }

        protected override void on_TimerTriggered() {
            switch (carePhase) {
                case HorseCarePhase.NeedsAttention:
                    // NeedsAttention lasts 51 steps before Overdue, and Overdue lasts 51 more
                    // before Neglected. Neglected then repeats every 26 steps with a penalty each
                    // time. Satisfied has no case here.
                    this.do_SetTimer(HorseCarePhase.Overdue, get_MinuteSteps(0.6f));
                    break;
                case HorseCarePhase.Overdue:
                    this.do_SetTimer(HorseCarePhase.Neglected, this.get_MinuteSteps(0.3f));
                    do_ModifyState(-baseHealthChange, -baseHappinessChange);
                    break;
                case HorseCarePhase.Neglected:
                    this.do_SetTimer(HorseCarePhase.Neglected, this.get_MinuteSteps(0.3f));
                    do_ModifyState(-baseHealthChange, -baseHappinessChange);
                    break;
                default:
                    break;
            }
        }
    }
}
