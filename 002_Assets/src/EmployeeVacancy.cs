/*
 * Holds a saved job posting for one employee type at a weekly salary, and tracks applicants as
 * pairs of available-employee ID and arrival countdown. Applicants come from the manager's pool
 * when the vacancy is built and whenever the manager creates a new applicant. The countdown drops
 * by one each minute step and by 60 at the end of the day. Only entries at zero count as present,
 * and entries whose employee has left the pool are dropped at the end of the day.
 */
using MiriNor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELTAVEL
{
    public class EmployeeVacancy : ReadWriteSaveData, IEndOfDay
    {
        public const string dataKey = "vacancy";

        private SavableEnum<EmployeeType> type = new SavableEnum<EmployeeType>("type");
        private SavableInt weeklySalary = new SavableInt("salary");
        private SavableInt postedDay = new SavableInt("day");

        //x = Available employee ID
        //y = Application arrival timer. If this value is 0, the applicant is present in the "pool"
        private SavableList_Vector2Int applicants = new SavableList_Vector2Int("applicants");

        public EmployeeType Type => type.EnumValue;

        public int WeekSalary => weeklySalary.value;

        public int PostedDay => postedDay.value;
        public GameDate PostedDate => new GameDate(PostedDay);

        /// <summary>
        /// Parameterless constructor for creating an empty vacancy that is then filled from save
        /// data.
        /// </summary>
        public EmployeeVacancy() { }

        public EmployeeVacancy(EmployeeType type, int weeklySalary, int postedDay)
        {
            this.type.EnumValue = type;
            this.weeklySalary.value = weeklySalary;
            this.postedDay.value = postedDay;

            this.Do_CheckEmployeesAvailable();
        }
        #region Getting
        /// <summary>
        /// Counts only applicants whose countdown has reached zero.
        /// </summary>
        public int Get_CurrentApplicantCount()
        {
            int count = 0;
            foreach(var a in applicants.value)
            {
                if (a.y != 0)
                    continue;

                count++;
            }

            return count;
        }

        /// <summary>
        /// Skips applicants still on their way and IDs that are no longer in the manager's pool.
        /// </summary>
        public IEnumerable<EmployeeData_Available> Get_CurrentApplicants()
        {
            HashSet<EmployeeData_Available> employees = new HashSet<EmployeeData_Available>();
            foreach (var a in applicants.value)
            {
                if (a.y > 0)
                    continue;

                ID id = new ID(a.x);

                if (!MiriNor.Singleton<EmployeeManager>.Instance.Get_EmployeeAvailable(id, out EmployeeData_Available employee))
                    continue;

                employees.Add(employee);
            }

            return employees;
        }

        public override string Get_DataKey() => dataKey;
        #endregion

        /// <summary>
        /// Fills the list only when it is empty. Applicants asking more than the offered salary are
        /// skipped. The arrival is hours*6 + minutes with hours 0 to 2 and minutes 1 to 5, so 2 and
        /// 3 give 15 minute steps; the timer term is 0. Random entries are then removed until 3 to
        /// 5 remain.
        /// </summary>
        public void Do_CheckEmployeesAvailable()
        {
            if (this.applicants.length != 0)
            {
                Debug.LogError(this.applicants.length);
                return;
            }

            var employees = MiriNor.Singleton<EmployeeManager>.Instance.Get_EmployeesAvailable(this.Type);
            if (employees == null || employees.Count() == 0)
                return;

            List<Vector2Int> applicants = new List<Vector2Int>();

            // Vector2Int is a struct, so reusing this variable still adds an independent copy each
            // time.
            Vector2Int applicant = new Vector2Int();
            foreach (var employee in employees)
            {
                if (this.WeekSalary < employee.WeeklySalary)
                    continue;

                applicant.x = employee.Get_ID().Get_IntValue();
                int timer = 0 * 24 * 6;
                int hours = UnityEngine.Random.Range(0, 3);
                int minutes = UnityEngine.Random.Range(1, 6);
                applicant.y = timer + hours * 6 + minutes;

                applicants.Add(applicant);
            }

            int max = UnityEngine.Random.Range(3, 6);
            while(applicants.Count > max)
            {
                int index = UnityEngine.Random.Range(0, applicants.Count);
                applicants.RemoveAt(index);
            }

            this.applicants.value = applicants;
        }

        /// <summary>
        /// Applicants added this way start with a countdown of 0 and are present at once.
        /// </summary>
        public bool Do_CheckNewEmployeeAvailable(EmployeeData_Available available)
        {
            if(this.Type != available.EmployeeType)
                return false;

            if (this.WeekSalary < available.WeeklySalary)
                return false;

            Vector2Int applicant = new Vector2Int(available.Get_ID().Get_IntValue(), 0);
            this.applicants.value.Add(applicant);
            return true;
        }

        /// <summary>
        /// Applicants no longer in the pool are dropped. The rest lose 60 steps, clamped at zero,
        /// so a countdown of 15 becomes 0.
        /// </summary>
        public void On_EndOfDay(int day)
        {
            List<Vector2Int> newApplicants = new List<Vector2Int>();
            Vector2Int applicant = new Vector2Int();
            foreach(var a in applicants.value)
            {
                applicant = a;
                if(MiriNor.Singleton<EmployeeManager>.Instance.Get_EmployeeAvailable(new ID(a.x), out EmployeeData_Available em))
                {
                    applicant.y -= 60;
                    if(applicant.y < 0)
                    {
                        applicant.y = 0;
                    }

                    newApplicants.Add(applicant);
                }
            }

            applicants.value = newApplicants;
        }
        /// <summary>
        /// Decrements each nonzero countdown by one and writes it back, because the element is a
        /// struct copy.
        /// </summary>
        public void On_MinuteStep()
        {
            for(int i = 0; i < applicants.length; i++)
            {
                Vector2Int a = applicants.value[i];
                if (a.y == 0)
                    continue;

                a.y--;
                applicants.value[i] = a;
            }
        }
    }
}
