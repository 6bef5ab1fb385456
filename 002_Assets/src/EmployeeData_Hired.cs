/*
 * Turns a candidate into a hired employee by copying their identity, type, productivity and salary
 * and recording the hire day. Their output then rises with days employed, which is what the rider
 * simulation uses as trainer capacity. Firing costs two weekly salaries.
 */
using MiriNor;

namespace SELTAVEL
{
    public class EmployeeData_Hired : EmployeeData, IStartOfDay, IEndOfDay
    {
        public const string dataKey = "employee_hired";
        public override string Get_DataKey() => dataKey;

        private SavableInt hiredOnDay = new("joined_since");

        public int HiredOnDay => hiredOnDay.value;
        public GameDate HiredOnDate => new GameDate(HiredOnDay);

        public EmployeeData_Hired() { }
        /// <summary>
        /// Does not go through the base constructor that takes a type, so nothing is rolled again;
        /// the ID and every rolled value come from the candidate.
        /// </summary>
        public EmployeeData_Hired(EmployeeData_Available employee, int hiredOnDay)
        {
            id.IdValue = employee.Get_ID();
            characterGender.EnumValue = employee.CharacterGender;
            characterName.value = employee.CharacterName;
            characterVariant.value = employee.CharacterVariant;
            employeeType.EnumValue = employee.EmployeeType;
            productivity.Percentage = employee.Productivity;
            weeklySalary.value = employee.WeeklySalary;
            this.hiredOnDay.value = hiredOnDay;
        }

        /// <summary>
        /// Output starts at Get_StartProductivity and grows linearly to double after 112 days
        /// employed. Trainers are capped at 4. For example, a trainer starting at 3 has 3 +
        /// round(1.5) = 5 after 56 days, which the cap cuts to 4.
        /// </summary>
        public int Get_Productivity()
        {
            int startProductivity = Get_StartProductivity();
            int progressDay = Singleton<TimeManager>.Instance.CurrentDay - HiredOnDay;
            int daysUntilMaxProductivity = 112;
            float maxProgress = UnityEngine.Mathf.Clamp01((float)progressDay / (float)daysUntilMaxProductivity);

            int bonusProductivity = UnityEngine.Mathf.RoundToInt(startProductivity * (maxProgress));

            int finalProductivity = startProductivity + bonusProductivity;

            if (EmployeeType == EmployeeType.Trainer) finalProductivity = UnityEngine.Mathf.Min(finalProductivity, 4);

            return finalProductivity;
        }

        public int Get_FireCost()
        {
            return WeeklySalary * 2;
        }

        public void On_StartOfDay(int day) { }
        public void On_EndOfDay(int day) { }
    }
}
