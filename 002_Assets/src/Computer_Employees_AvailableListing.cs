/*
 * One applicant row under a vacancy. It shows the applicant's name, starting productivity,
 * portrait and type-specific objects. When its button is pressed, it passes the stored applicant
 * to the hire callback.
 */
using MiriNor;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class Computer_Employees_AvailableListing : MonoBehaviour
    {
        [SerializeField]
        MH_Button hireButton;
        [SerializeField]
        TextMeshProUGUI nameText;
        [SerializeField]
        TextMeshProUGUI productivityText;
        [SerializeField]
        GameObject[] caregiverObjects;        
        [SerializeField]
        GameObject[] trainerObjects;
        [SerializeField]
        RawImage portraitImage;

        /// <summary>
        /// Set by Do_SetListing. Until then, the null-conditional call makes a hire click do
        /// nothing.
        /// </summary>
        EmployeeData_Available applicant;
        Action<EmployeeData_Available> onHire;
        private void Awake()
        {
            hireButton.onInteracted.AddListener(on_HireButton);
        }

        public void Do_SetListing(EmployeeData_Available applicant, Action<EmployeeData_Available> onHire)
        {
            this.applicant = applicant;
            this.onHire = onHire;

            nameText.text = applicant.CharacterName;
            productivityText.text = applicant.Get_StartProductivity().ToString();
            portraitImage.texture = CharacterManager.Instance.Get_CharacterPortrait(applicant.Get_CharacterIdentity());
            // Each group is shown only for its own type, so an applicant of any other type shows
            // neither group.
            foreach (GameObject g in caregiverObjects) g.SetActive(applicant.EmployeeType == EmployeeType.Caregiver);
            foreach (GameObject g in trainerObjects) g.SetActive(applicant.EmployeeType == EmployeeType.Trainer);
        }

        void on_HireButton() => onHire?.Invoke(applicant);
    }
}
