/*
 * Runs the employee screen of the in-game computer, which switches between a hired view and a
 * vacancy view. The hired view reads counts and capacities from the horse, employee, building and
 * customer managers and builds one row per hired employee. The vacancy view applies unlock state,
 * resets the salary slider and builds one row per open vacancy. Creating or deleting a vacancy,
 * hiring and firing each change EmployeeManager first and then redraw the affected view from
 * scratch. While the screen is enabled, a coroutine polls the vacancy rows.
 */
using MiriNor;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class Computer_Employees : Computer_Screen
    {
        /// <summary>
        /// Base price of posting a vacancy. The discount buff halves it: RoundToInt(20 * 0.5) = 10.
        /// </summary>
        const int vacancyCost = 20;
        /// <summary>
        /// Number of slider steps between the lowest and highest salary. With the 300 to 600 range
        /// in get_SalarySlideValue, each step adds 15.
        /// </summary>
        const int salarySteps = 20;

        /// <summary>
        /// Rows currently built for each view. Each list is destroyed and rebuilt whenever its view
        /// is redrawn. vacancyListings is also walked by the polling coroutine.
        /// </summary>
        List<Computer_Employees_HiredListing> hiredListings = new List<Computer_Employees_HiredListing>();
        List<Computer_Employees_VacancyListing> vacancyListings = new List<Computer_Employees_VacancyListing>();

        [Header("Employees")]
        [SerializeField]
        GameObject hiredScreen;
        [SerializeField]
        SimpleLayout hiredScreenLayout;
        [SerializeField]
        TextMeshProUGUI textHorsesPensionCount;
        [SerializeField]
        TextMeshProUGUI textHorsesPersonalCount;
        [SerializeField]
        TextMeshProUGUI textCaregiverBurden;
        [SerializeField]
        TextMeshProUGUI textCaregiverCount;
        [SerializeField]
        TextMeshProUGUI textCaregiverCapacity;
        [SerializeField]
        TextMeshProUGUI textTrainerCount;        
        [SerializeField]
        TextMeshProUGUI textTrainerCapacity;        
        [SerializeField]
        TextMeshProUGUI textFieldCount;
        [SerializeField]
        TextMeshProUGUI textFieldCapacity;        
        [SerializeField]
        TextMeshProUGUI textHorsesPersonalCount2;
        [SerializeField]
        TextMeshProUGUI textHorsesPersonalCapacity;
        [SerializeField]
        TextMeshProUGUI textHorsesPersonalPerBlock;
        [SerializeField]
        TextMeshProUGUI textRidersCount;
        [SerializeField]
        TextMeshProUGUI textRidersPerBlock;         
        [SerializeField]
        GameObject noEmployeesObject;
        [SerializeField]
        Computer_Employees_HiredListing hiredListingPrefab;        
        [SerializeField]
        SimpleLayout hiredListingsLayout;
        [SerializeField]
        MH_Button showVacanciesButton;

        [Header("Vacancies")]
        [SerializeField]
        GameObject vacancyScreen;
        [SerializeField]
        GameObject vacancyRaycastBlocker;        
        [SerializeField]
        GameObject vacancyCaregiverToggleBlocker;
        [SerializeField]
        GameObject vacancyTrainerToggleBlocker;
        [SerializeField]
        SimpleLayout vacancyScreenLayout;        
        [SerializeField]
        ToggleButton caregiverToggle;        
        [SerializeField]
        ToggleButton trainerToggle;

        [SerializeField]
        Slider salarySlider;
        [SerializeField]
        TextMeshProUGUI salaryText;
        [SerializeField]
        MH_Button createVacancyButton;
        [SerializeField]
        GameObject noVacanciesObject;
        [SerializeField]
        Computer_Employees_VacancyListing vacancyListingPrefab;
        [SerializeField]
        SimpleLayout vacancyListingsLayout;
        [SerializeField]
        MH_Button showHiredButton;

        /// <summary>
        /// Sets the slider to whole numbers from 0 to salarySteps, so get_SalarySlideValue always
        /// receives an integer step.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            showVacanciesButton.onInteracted.AddListener(do_ShowVacancies);
            showHiredButton.onInteracted.AddListener(do_ShowHired);

            caregiverToggle.Do_Subscribe((bool b) => on_TypeToggled(b, EmployeeType.Caregiver));
            trainerToggle.Do_Subscribe((bool b) => on_TypeToggled(b, EmployeeType.Trainer));

            salarySlider.onValueChanged.AddListener(on_SalarySlider);
            createVacancyButton.onInteracted.AddListener(on_CreateVacancy);

            salarySlider.minValue = 0;
            salarySlider.maxValue = salarySteps;
            salarySlider.wholeNumbers = true;
        }

        /// <summary>
        /// Unity stops a component's coroutines when its object is disabled, so polling is
        /// restarted on every enable.
        /// </summary>
        private void OnEnable()
        {
            StartCoroutine(routine_CheckVacancyResponses());
        }

        /// <summary>
        /// Maps a slider step to a salary from 300 to 600 by adding the step's fraction of another
        /// 300 to the 300 base. For example, step 7 gives 7/20 = 0.35, and 300 * 0.35 = 105, so the
        /// salary is 405. Step 20 gives 600.
        /// </summary>
        int get_SalarySlideValue()
        {
            float v = salarySlider.value;
            int min = 300;
            float p = v / salarySteps;
            float max = min * p;
            return Mathf.RoundToInt(min + max);
        }

        void do_ShowHired()
        {
            hiredScreen.SetActive(true);
            vacancyScreen.SetActive(false);

            textHorsesPensionCount.text = HorseManager.Instance.Get_HorseCount(HorseType.Pension).ToString();
            textHorsesPersonalCount.text = HorseManager.Instance.Get_HorseCount(HorseType.Personal).ToString();
            textCaregiverBurden.text = HorseManager.Instance.Get_CaregiverBurden().ToString();

            textCaregiverCount.text = EmployeeManager.Instance.Get_EmployeeHiredCount(EmployeeType.Caregiver).ToString();
            textCaregiverCapacity.text = EmployeeManager.Instance.Get_Productivity(EmployeeType.Caregiver).ToString();            

            textTrainerCount.text = EmployeeManager.Instance.Get_EmployeeHiredCount(EmployeeType.Trainer).ToString();
            textTrainerCapacity.text = EmployeeManager.Instance.Get_Productivity(EmployeeType.Trainer).ToString();            

            textFieldCount.text = BuildingManager.Instance.Get_BuildingCount<Instance_Field>().ToString();
            textFieldCapacity.text = 4.ToString();

            // Reuses the personal horse count already written above instead of querying
            // HorseManager a second time.
            textHorsesPersonalCount2.text = textHorsesPersonalCount.text;
            textHorsesPersonalCapacity.text = HorseManager.Instance.Get_PersonalHorseProductivity(true).ToString();
            textHorsesPersonalPerBlock.text = 6.ToString();

            textRidersCount.text = CustomerManager.Instance.Get_CustomerCount(CustomerType.Rider).ToString();
            textRidersPerBlock.text = 6.ToString();

            // Old rows are destroyed and the list is emptied, so MatchCount below always starts
            // from an empty list.
            foreach (Computer_Employees_HiredListing listing in hiredListings)
            {
                listing.gameObject.SetActive(false);
                Destroy(listing.gameObject);
            }
            hiredListings.Clear();
                        
            IEnumerable<EmployeeData_Hired> employees = EmployeeManager.Instance.Get_EmployeesHired();
            // A null or empty result shows the placeholder and builds no rows.
            if (employees == null || employees.Count() == 0)
            {
                noEmployeesObject.SetActive(true);
            }
            else
            {
                // The loop indexes hiredListings up to the employee count, so it relies on
                // MatchCount leaving at least that many entries. Each row gets on_FireEmployee as
                // its callback.
                Recycler.MatchCount(employees.Count(), ref hiredListings, hiredListingPrefab, hiredListingsLayout.RectTransform);
                for (int i = 0; i < employees.Count(); i++)
                {
                    hiredListings[i].Do_SetListing(employees.ElementAt(i), on_FireEmployee);
                }
                noEmployeesObject.SetActive(false);
            }
            hiredListingsLayout.BuildLayout();
            hiredScreenLayout.BuildLayout();
        }

        /// <summary>
        /// Runs on every open of the vacancy view and after each vacancy is created or deleted.
        /// </summary>
        void do_ShowVacancies()
        {
            hiredScreen.SetActive(false);
            vacancyScreen.SetActive(true);

            bool caregiverUnlocked = UnlockManager.Instance.Get_HasUnlock(UnlockType.Employees_Caregivers);
            bool trainerUnlocked = UnlockManager.Instance.Get_HasUnlock(UnlockType.Employees_Trainers);

            // With neither type unlocked, the whole form is blocked. Otherwise each locked type's
            // toggle gets its own blocker.
            vacancyRaycastBlocker.SetActive(caregiverUnlocked == false && trainerUnlocked == false);            
            vacancyCaregiverToggleBlocker.SetActive(caregiverUnlocked == false);
            vacancyTrainerToggleBlocker.SetActive(trainerUnlocked == false);
            
            // Caregiver is preferred when it is unlocked. If neither type is unlocked, no toggle
            // is changed.
            if (caregiverUnlocked) caregiverToggle.Do_SetSelected(true);
            else if (trainerUnlocked) trainerToggle.Do_SetSelected(true);

            // The salary restarts at step 0, which get_SalarySlideValue maps to 300.
            salarySlider.value = salarySlider.minValue;
            foreach (Computer_Employees_VacancyListing listing in vacancyListings)
            {
                listing.gameObject.SetActive(false);
                Destroy(listing.gameObject);
            }
            vacancyListings.Clear();

            IEnumerable<EmployeeVacancy> vacancies = EmployeeManager.Instance.Get_Vacancies();
            // When there are no vacancies, only the listing layout is rebuilt before returning.
            // The screen layout is rebuilt only on the non-empty path.
            if (vacancies == null || vacancies.Count() == 0)
            {
                noVacanciesObject.SetActive(true);
                vacancyListingsLayout.BuildLayout();
                return;
            }

            Recycler.MatchCount(vacancies.Count(), ref vacancyListings, vacancyListingPrefab, vacancyListingsLayout.RectTransform);
            for (int i = 0; i < vacancies.Count(); i++)
            {
                vacancyListings[i].Do_SetListing(vacancies.ElementAt(i),
                    on_HireApplicant,
                    on_DeleteVacancy);
            }

            noVacanciesObject.SetActive(false);
            
            vacancyListingsLayout.BuildLayout();
            vacancyScreenLayout.BuildLayout();
        }

        /// <summary>
        /// Keeps one type toggle selected, like a radio group. Turning a toggle off reselects that
        /// same type and clears the other. For example, clicking an already selected caregiver
        /// toggle leaves caregiver selected and trainer cleared.
        /// </summary>
        void on_TypeToggled(bool isOn, EmployeeType setType)
        {
            if (isOn == false)
            {
                caregiverToggle.Do_SetSelected(setType == EmployeeType.Caregiver);
                trainerToggle.Do_SetSelected(setType == EmployeeType.Trainer);
                return;
            }

            if (setType == EmployeeType.Caregiver) trainerToggle.Do_SetSelected(false);
            else if (setType == EmployeeType.Trainer) caregiverToggle.Do_SetSelected(false);
        }

        /// <summary>
        /// The value argument is ignored. The label is recomputed through get_SalarySlideValue, so
        /// it matches the salary a new vacancy will store.
        /// </summary>
        void on_SalarySlider(float value)
        {
            int sliderValue = get_SalarySlideValue();
            salaryText.text = FinanceManager.Do_FormatMoney(sliderValue);
        }

        void on_CreateVacancy()
        {
            int cost = vacancyCost;
            if (UnlockManager.Instance.Get_HasBuff(BuffType.Discount_Vacancies))
            {
                cost = Mathf.RoundToInt(cost * 0.5f);
            }
            string salaryText = FinanceManager.Do_FormatMoney(cost);
            Window_Popup.Show(LocString.SKIP($"Wil je deze vacature plaatsen? Dat kost je {salaryText}."),
                () =>
                {
                    // Payment is attempted only inside the popup callback. If Do_SubtractMoney
                    // returns false, a message is shown and no vacancy is added.
                    if (!FinanceManager.Instance.Do_SubtractMoney(cost, FinancialHistoryType.Exp_Vacancy))
                    {
                        Window_Popup.Show(LocString.SKIP("Je hebt hier niet genoeg geld voor."), false);
                        return;
                    }

                    // Only a selected caregiver toggle posts a caregiver vacancy. Any other state
                    // posts a trainer vacancy.
                    EmployeeType newType = caregiverToggle.Get_IsSelected() ? EmployeeType.Caregiver : EmployeeType.Trainer;

                    // The salary is read when the callback runs, not when the popup opened. The
                    // vacancy is dated with the current day.
                    EmployeeVacancy vacancy = new EmployeeVacancy(newType, get_SalarySlideValue(), TimeManager.Instance.CurrentDay);
                    EmployeeManager.Instance.Do_AddVacancy(vacancy);

                    do_ShowVacancies();
                });
        }

        void on_DeleteVacancy(EmployeeVacancy vacancy)
        {
            EmployeeManager.Instance.Do_RemoveVacancy(vacancy);
            do_ShowVacancies();
        }

        void on_HireApplicant(EmployeeVacancy vacancy, EmployeeData_Available applicant)
        {
            // The applicant is hired at the vacancy's weekly salary and the vacancy is then
            // removed, so each vacancy yields one hire through this path.
            EmployeeManager.Instance.Do_HireEmployee(applicant, vacancy.WeekSalary);
            EmployeeManager.Instance.Do_RemoveVacancy(vacancy);
            Window_Popup.Show(new LocString("Localization_Computer", "[COMP_EMPLOYEE_HIRED]", applicant.CharacterName), false);

            do_ShowHired();
        }

        /// <summary>
        /// The popup shows the name and the fire cost. Firing and the redraw happen only in its
        /// callback.
        /// </summary>
        void on_FireEmployee(EmployeeData_Hired employee)
        {
            string name = employee.CharacterName;
            string cost = FinanceManager.Do_FormatMoney(employee.Get_FireCost());
            Window_Popup.Show(new LocString("Localization_Computer", "[COMP_EMPLOYEE_FIRE]", name, cost),
                () =>
                {
                    EmployeeManager.Instance.Do_FireEmployee(employee);
                    do_ShowHired();
                });
        }

        /// <summary>
        /// The screen always opens on the hired view.
        /// </summary>
        protected override void on_BeforeShow()
        {
            base.on_BeforeShow();
            do_ShowHired();
        }

        /// <summary>
        /// Every two seconds, rebuilds the applicant rows of any vacancy row whose shown count
        /// differs from the vacancy's count. If any row changed, the list layout is rebuilt once
        /// for that tick. The rows stay in the list while the hired view is shown, so polling
        /// continues there too.
        /// </summary>
        IEnumerator routine_CheckVacancyResponses()
        {
            WaitForSeconds wait = new WaitForSeconds(2.0f);
            var rebuild = false;
            while (true)
            {
                yield return wait;
                foreach (Computer_Employees_VacancyListing listing in vacancyListings)
                {
                    if (listing.Do_CheckNewApplicants())
                    {
                        listing.Do_RebuildApplicants();
                        rebuild = true;
                    }
                }

                if (rebuild)
                {
                    vacancyListingsLayout.BuildLayout();
                    rebuild = false;
                }
            }
        }
    }
}
