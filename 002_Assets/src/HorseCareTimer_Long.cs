/*
 * Care timer for long intervals, every 56 days by default. Satisfied lasts until the next day plus
 * satisfiedDays. NeedsAttention and then each further phase last overdueDays, and every move past
 * NeedsAttention costs health and happiness.
 */
using UnityEngine;

namespace SELTAVEL {
    public class HorseCareTimer_Long : HorseCareTimer {
        private int satisfiedDays;
        private int overdueDays;
        private int baseHealthChange;
        private int baseHappinessChange;

        public HorseCareTimer_Long(HorseData_Stabled horse, HorseCareType careType, int satisfiedDays = 56, int overdueDays = 5, int baseHealthChange = 20, int baseHappinessChange = 20)
            : base(horse, careType) {
            this.satisfiedDays = satisfiedDays;
            this.overdueDays = overdueDays;
            this.baseHealthChange = baseHealthChange;
            this.baseHappinessChange = baseHappinessChange;
        }

        public override void Do_SetSatisfied(bool force) {
            if (this.carePhase == HorseCarePhase.NONE && !force) {
                return;
            }

            // With the default 56 days at hour 9, this gives 114 + 144 × 56 = 8178 steps.
            int minutes = this.get_MinuteStepsUntillNewDay() + this.get_MinuteSteps(this.satisfiedDays);
            this.do_SetTimer(HorseCarePhase.Satisfied, minutes);
        }

        public override void On_StartOfDay(int day) {
            if (this.carePhase == HorseCarePhase.NONE) {
                return;
            }

            // one day less
            int todaysRemianingDays = 10;
            // Removes 60 steps, the 10 hours that get_MinuteStepsUntillNewDay counts for the next
            // day. On_MinuteStep then counts one more step and fires the trigger if the timer has
            // reached zero.
            this.careTimer -= todaysRemianingDays * 6;

            this.On_MinuteStep();
        }

        protected override void on_TimerTriggered() {
            // The default 5 overdue days give 720 steps per phase. Leaving Satisfied has no
            // penalty, and each later move costs 20 health and 20 happiness by default.
            var overDue = this.get_MinuteSteps(this.overdueDays);
            switch (this.carePhase) {
                case HorseCarePhase.Satisfied:
                    this.do_SetTimer(HorseCarePhase.NeedsAttention, overDue);
                    break;
                case HorseCarePhase.NeedsAttention:
                    this.do_SetTimer(HorseCarePhase.Overdue, overDue);
                    do_ModifyState(-this.baseHealthChange, -this.baseHappinessChange);
                    break;
                case HorseCarePhase.Overdue:
                case HorseCarePhase.Neglected:
                    this.do_SetTimer(HorseCarePhase.Neglected, overDue);
                    do_ModifyState(-this.baseHealthChange, -this.baseHappinessChange);
                    break;
                default:
                    break;
            }
        }
    }
}
