/*
 * Holds the saved fields shared by every employee: type, a productivity percentage and a weekly
 * salary. The constructor with a type rolls a new random employee, and the salary and work output
 * are derived from the rolled percentage.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public abstract class EmployeeData : CharacterData
    {
        public const int baseWeeklySalary = 300;
        public const int baseCaregiverProductivity = 25;
        public const int baseTrainerProductivity = 2;

        public EmployeeType EmployeeType => employeeType.EnumValue;
        public Percentage Productivity => productivity.Percentage;
        public int WeeklySalary => weeklySalary.value;

        protected SavableEnum<EmployeeType> employeeType = new("type");
        protected SavablePercentage productivity = new("productivity");
        protected SavableInt weeklySalary = new("salary");

        public EmployeeData() { }
        /// <summary>
        /// Rolls a new ID, a gender picked from five entries (two male, three female), a name for
        /// that gender and a variant: 0 or 1 for caregivers, 2 or 3 for trainers. The starting
        /// salary is the minimum salary for the rolled productivity.
        /// </summary>
        public EmployeeData(EmployeeType employeeType)
        {
            id.IdValue = SingletonCreator<IDGenerator>.Instance.Get_NewID();
            characterGender.EnumValue = FrankRandom.Get_RandomEntry(Gender.Male, Gender.Male, Gender.Female, Gender.Female, Gender.Female);
            characterName.value = STATIC_DATA.Get_HumanName(characterGender.EnumValue);

            if (employeeType == EmployeeType.Caregiver) characterVariant.value = FrankRandom.Get_RandomEntry(0, 1);
            else if (employeeType == EmployeeType.Trainer) characterVariant.value = FrankRandom.Get_RandomEntry(2, 3);

            this.employeeType.EnumValue = employeeType;
            productivity.Percentage = Percentage.Get_Random();
            weeklySalary.value = Get_MinimumSalary();
        }

        public CharacterIdentity Get_CharacterIdentity()
        {
            return new CharacterIdentity(CharacterName, CharacterGender, CharacterVariant);
        }

        /// <summary>
        /// Base plus the base scaled by the percentage. For example, a caregiver at 0.4 gets 25 +
        /// 10 = 35, and a trainer at 0.5 gets 2 + 1 = 3.
        /// </summary>
        public int Get_StartProductivity()
        {
            int baseProductivity = Get_BaseProductivity(employeeType.EnumValue);
            int bonusProductivity = Mathf.RoundToInt(baseProductivity * productivity.PercentageValue);

            return baseProductivity + bonusProductivity;
        }

        /// <summary>
        /// 300 plus 80% of 300 scaled by productivity, so 0.5 gives 300 + 120 = 420, and 1.0 gives
        /// 540.
        /// </summary>
        public int Get_MinimumSalary()
        {
            int basePrice = baseWeeklySalary;
            int bonusPrice = Mathf.RoundToInt(basePrice * productivity.PercentageValue * 0.8f);

            return basePrice + bonusPrice;
        }

        public void Do_UpdateSalary(int newWeeklySalary)
        {
            weeklySalary.value = newWeeklySalary;
        }

        /// <summary>
        /// Any type other than caregiver or trainer logs an error and gives 0.
        /// </summary>
        public static int Get_BaseProductivity(EmployeeType type)
        {
            switch (type)
            {
                case EmployeeType.Caregiver: return baseCaregiverProductivity;
                case EmployeeType.Trainer: return baseTrainerProductivity;
                default: Debug.LogError(type); return 0;
            }
        }
    }
}
