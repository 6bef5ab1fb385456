/*
 * One hired-employee row showing name, productivity, weekly salary, hire date, portrait and
 * type-specific objects. When its button is pressed, it passes the stored employee to the fire
 * callback. The employee screen destroys and recreates these rows on each redraw, so a row holds
 * its employee only until the next redraw.
 */
using MiriNor;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class Computer_Employees_HiredListing : MonoBehaviour
    {
        [SerializeField]
        MH_Button fireButton;  
        [SerializeField]
        TextMeshProUGUI nameText;
        [SerializeField]
        TextMeshProUGUI productivityText;
        [SerializeField]
        TextMeshProUGUI salaryText;
        [SerializeField]
        TextMeshProUGUI startDateText;
        [SerializeField]
        RawImage avatarImage;
        [SerializeField]
        GameObject[] caregiverObjects;
        [SerializeField]
        GameObject[] trainerObjects;

        EmployeeData_Hired employee;
        /// <summary>
        /// Null until Do_SetListing runs. Before that, a fire click does nothing because of the
        /// null-conditional invoke.
        /// </summary>
        Action<EmployeeData_Hired> onFire;

        private void Awake()
        {
            fireButton.onInteracted.AddListener(on_FireButton);
        }
        
        public void Do_SetListing(EmployeeData_Hired employee, Action<EmployeeData_Hired> onFire)
        {
            this.employee = employee;
            this.onFire = onFire;

            nameText.text = employee.CharacterName;
            productivityText.text = employee.Get_Productivity().ToString();            
            salaryText.text = FinanceManager.Do_FormatMoney(employee.WeeklySalary);
            startDateText.text = employee.HiredOnDate.Get_String();
            avatarImage.texture = CharacterManager.Instance.Get_CharacterPortrait(employee.Get_CharacterIdentity());
            // Caregiver objects show only for caregivers and trainer objects only for trainers.
            // Any other type shows neither.
            foreach (GameObject g in caregiverObjects) g.SetActive(employee.EmployeeType == EmployeeType.Caregiver);            
            foreach (GameObject g in trainerObjects) g.SetActive(employee.EmployeeType == EmployeeType.Trainer);
        }

        void on_FireButton() => onFire?.Invoke(employee);
    }
}
