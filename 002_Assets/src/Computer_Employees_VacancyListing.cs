/*
 * One vacancy row holding a nested list of applicant rows. Do_SetListing stores the vacancy and
 * the hire and delete callbacks, fills the labels and builds the applicant rows. The employee
 * screen later calls Do_CheckNewApplicants and, when it returns true, Do_RebuildApplicants. Hire
 * clicks from an applicant row are forwarded with this row's vacancy added, so the screen knows
 * which vacancy to remove.
 */
using MiriNor;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class Computer_Employees_VacancyListing : MonoBehaviour
    {
        [SerializeField]
        RectTransform thisRectT;
        [SerializeField]
        float heightPadding;        
        [SerializeField]
        MH_Button deleteButton;        
        [SerializeField]
        TextMeshProUGUI salaryText;
        [SerializeField]
        TextMeshProUGUI postedDateText;
        [SerializeField]
        Computer_Employees_AvailableListing responseListingPrefab;
        [SerializeField]
        SimpleLayout responseListingLayout;
        [SerializeField]
        GameObject noResponsesObject;
        [SerializeField]
        GameObject[] caregiverObjects;        
        [SerializeField]
        GameObject[] trainerObjects;

        /// <summary>
        /// Do_SetListing must run before Do_RebuildApplicants or Do_CheckNewApplicants, since both
        /// read this field.
        /// </summary>
        EmployeeVacancy vacancy;
        Action<EmployeeVacancy, EmployeeData_Available> onHireApplicant;
        Action<EmployeeVacancy> onDeleteVacancy;
        List<Computer_Employees_AvailableListing> responseListings = new List<Computer_Employees_AvailableListing>();

        private void Awake()
        {            
            deleteButton.onInteracted.AddListener(on_DeleteButton);
        }

        public void Do_SetListing(EmployeeVacancy vacancy,
            Action<EmployeeVacancy, EmployeeData_Available> onHireApplicant,
            Action<EmployeeVacancy> onDeleteVacancy)
        {
            this.vacancy = vacancy;
            this.onHireApplicant = onHireApplicant;
            this.onDeleteVacancy = onDeleteVacancy;

            salaryText.text = FinanceManager.Do_FormatMoney(vacancy.WeekSalary);
            postedDateText.text = vacancy.PostedDate.Get_String();
            foreach (GameObject g in caregiverObjects) g.SetActive(vacancy.Type == EmployeeType.Caregiver);
            foreach (GameObject g in trainerObjects) g.SetActive(vacancy.Type == EmployeeType.Trainer);
            Do_RebuildApplicants();
        }

        /// <summary>
        /// Sizes the applicant rows to the vacancy's current applicants and gives each the hire
        /// forwarder. It rebuilds the nested layout and sets this row's height to that layout's
        /// height plus heightPadding. The owning list layout must be rebuilt afterwards to pick up
        /// the new height.
        /// </summary>
        public void Do_RebuildApplicants()
        {
            IEnumerable<EmployeeData_Available> applicants = vacancy.Get_CurrentApplicants();

            if (applicants == null || applicants.Count() == 0)
            {
                // With no applicants, the rows are matched to a count of zero instead of being
                // left in place, and the placeholder is shown.
                Recycler.MatchCount(0, ref responseListings, responseListingPrefab, responseListingLayout.RectTransform);
                noResponsesObject.SetActive(true);
                responseListingLayout.BuildLayout();
                // Example: a nested layout 120 high with heightPadding 40 makes this row 160 high.
                // The width is unchanged.
                thisRectT.sizeDelta = new Vector2(thisRectT.sizeDelta.x, responseListingLayout.RectTransform.sizeDelta.y + heightPadding);
                return;
            }

            Recycler.MatchCount(applicants.Count(), ref responseListings, responseListingPrefab, responseListingLayout.RectTransform);
            for (int i = 0; i < applicants.Count(); i++)
            {
                responseListings[i].Do_SetListing(applicants.ElementAt(i), on_HireApplicant);
            }
            noResponsesObject.SetActive(false);

            responseListingLayout.BuildLayout();
            thisRectT.sizeDelta = new Vector2(thisRectT.sizeDelta.x, responseListingLayout.RectTransform.sizeDelta.y + heightPadding);
        }

        /// <summary>
        /// Only counts are compared. A rise or a drop returns true, but replacing one applicant
        /// with another at the same count returns false.
        /// </summary>
        public bool Do_CheckNewApplicants()
        {
            return responseListings.Count() != vacancy.Get_CurrentApplicantCount();
        }

        void on_HireApplicant(EmployeeData_Available applicant) => onHireApplicant?.Invoke(vacancy, applicant);
        void on_DeleteButton() => onDeleteVacancy?.Invoke(vacancy);
    }
}
