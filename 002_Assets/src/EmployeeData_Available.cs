/*
 * A job candidate: stores the day the offer appeared and how many days it stays open, and lowers
 * the rolled salary when vacancy buffs are held.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class EmployeeData_Available : EmployeeData
    {
        public const string dataKey = "employee_available";
        public override string Get_DataKey() => dataKey;

        private SavableInt availableSince = new("available_since");
        private SavableInt availableFor = new("available_for");

        public EmployeeData_Available() { }
        public EmployeeData_Available(EmployeeType type, int availableSince, int availableFor) : base(type)
        {
            this.availableSince.value = availableSince;
            this.availableFor.value = availableFor;

            // The first buff takes 0.2 and the second 0.1 off the multiplier, so with both a 420
            // salary becomes round(420 × 0.7) = 294.
            float multiplier = 1f;
            if (Singleton<UnlockManager>.Instance.Get_HasBuff(BuffType.Boost_VacancyResponses1)) multiplier -= 0.2f;
            if (Singleton<UnlockManager>.Instance.Get_HasBuff(BuffType.Boost_VacancyResponses2)) multiplier -= 0.1f;
            
            weeklySalary.value = Mathf.RoundToInt(weeklySalary.value * multiplier);
        }

        /// <summary>
        /// The last day is included: a candidate available since day 10 for 3 days can still be
        /// hired on day 13.
        /// </summary>
        public bool Get_IsAvailable(int day)
        {
            int lastAvailableDay = availableSince.value + availableFor.value;

            return day <= lastAvailableDay;
        }
    }
}
