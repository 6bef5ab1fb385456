/*
 * Maps customer and employee kinds onto the single character kind enum through two switch
 * overloads, and each overload returns CharacterType.NONE for any input without its own case.
 */
using UnityEngine;


namespace SELTAVEL
{
    public static class Enums
    {

        /// <summary>
        /// Only Pension and Rider have matches, so NONE here means the customer kind has no
        /// character counterpart.
        /// </summary>
        public static CharacterType Get_CharacterType(CustomerType customerType)
        {
            switch (customerType)
            {
                case CustomerType.Pension: return CharacterType.Customer_Pension;
                case CustomerType.Rider: return CharacterType.Customer_Rider;
                default: return CharacterType.NONE;
            }
        }

        public static CharacterType Get_CharacterType(EmployeeType employeeType)
        {
            switch (employeeType)
            {
                case EmployeeType.Caregiver: return CharacterType.Employee_Caregiver;
                case EmployeeType.Trainer: return CharacterType.Employee_Trainer;
                default: return CharacterType.NONE;
            }
        }
    }

}
