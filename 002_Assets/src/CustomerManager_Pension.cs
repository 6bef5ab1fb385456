/*
 * Runs the pension side of the daily simulation: at the end of each day every pension customer
 * first checks the care of their horses, then checks whether they will pay for the pension. A
 * helper picks a random visit time from 16:00 up to just before 19:00.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public static class CustomerManager_Pension
    {
        private const int visitMinHour = 16;
        private const int visitMaxHour = 19;

        public static void Do_SimPensionVisits()
        {
        }

        public static void Do_SimPensionRent()
        {
            foreach (CustomerData pension in Singleton<CustomerManager>.Instance.Get_Customers(CustomerType.Pension))
            {
                pension.Do_CheckHorseCare();
                pension.Do_CheckWillPayForPension();
            }
        }

        /// <summary>
        /// The range is 3 hours in minute steps, and the maximum of Random.Range is excluded, so
        /// the latest result is one step before 19:00.
        /// </summary>
        private static GameTime get_VisitTime()
        {
            GameTime time = new GameTime(visitMinHour, 0);
            int range = (visitMaxHour - visitMinHour) * TimeManager.minuteStepsPerHour;
            int minuteSteps = Random.Range(0, range);
            time.Do_AddMinuteSteps(minuteSteps);

            return time;
        }
    }
}
