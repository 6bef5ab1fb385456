/*
 * Keeps the lists of hired employees, job applicants, posted vacancies and live caregiver
 * characters, and drives them through the day cycle. At the start of day 0 it seeds three
 * caregiver applicants. On later days it splits the horses among hired caregivers by productivity
 * and spawns a caregiver character for each. At the end of the day it drops caregiver characters,
 * tops the applicant pool back up and passes the end of day to each vacancy. Every new applicant
 * is offered to all vacancies, and minute steps are forwarded so vacancy applicant timers count
 * down.
 */
using MiriNor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELTAVEL
{
    public class EmployeeManager : Singleton<EmployeeManager>, IStartOfDay, IEndOfDay
    {
        /// <summary>
        /// Key under which this manager's own savable fields, such as the vacancy counter, are read
        /// and written.
        /// </summary>
        public const string dataKey = "employeemanager";

        //employees hired are added to this list. If they are fired, they are no longer in this list
        private List<EmployeeData_Hired> employeesHired = new List<EmployeeData_Hired>();

        //a list of employees that are in the application pool to be hired
        private List<EmployeeData_Available> employeesAvailable = new List<EmployeeData_Available>();

        //a list of vacancies that were created, which fill up automatically every morning. Can be created manually as well
        private List<EmployeeVacancy> vacancies = new List<EmployeeVacancy>();

        /// <summary>
        /// Live caregiver characters for the current day, filled by the spawn callback in
        /// do_StartCaregiverSimulation. The list is not written to the save file and is cleared at
        /// the end of the day and on load.
        /// </summary>
        private List<CharacterInstance_Employee_Caregiver> caregivers = new List<CharacterInstance_Employee_Caregiver>();

        /// <summary>
        /// Counts every vacancy ever added; Do_RemoveVacancy does not lower it.
        /// </summary>
        private SavableInt totalVacanciesCreated = new SavableInt("vacancies_total");

        /// <summary>
        /// Subscribing here and removing the listener in OnDestroy keeps the static minute event
        /// from calling a destroyed manager.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            TimeManager.onNewMinuteStep.AddListener(on_MinuteStep);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            TimeManager.onNewMinuteStep.RemoveListener(on_MinuteStep);
        }

        #region ReadWrite
        /// <summary>
        /// Live caregivers are cleared because they are not in the save data; the three lists are
        /// then replaced wholesale, not merged.
        /// </summary>
        public void Do_ReadData(SaveFile saveFile)
        {
            caregivers.Clear();
            ReadWriteUtility.Do_ReadData(dataKey, this, saveFile);

            //HIRED
            employeesHired = ReadWriteUtility.Do_ReadData<EmployeeData_Hired>("employee_hired", saveFile).ToList();

            //AVAILABLE
            employeesAvailable = ReadWriteUtility.Do_ReadData<EmployeeData_Available>("employee_available", saveFile).ToList();

            vacancies = ReadWriteUtility.Do_ReadData<EmployeeVacancy>(EmployeeVacancy.dataKey, saveFile).ToList();
        }

        public void Do_WriteData(SaveFile saveFile)
        {
            ReadWriteUtility.Do_WriteData(dataKey, this, saveFile);

            //HIRED
            ReadWriteUtility.Do_WriteData(employeesHired, saveFile);

            //AVAILABLE
            ReadWriteUtility.Do_WriteData(employeesAvailable, saveFile);

            ReadWriteUtility.Do_WriteData(vacancies, saveFile);
        }
        #endregion

        #region Getting
        public bool Get_EmployeeHired(ID id, out EmployeeData_Hired employee) => ID.Get_Match(id, employeesHired, out employee);
        public bool Get_EmployeeAvailable(ID id, out EmployeeData_Available employee) => ID.Get_Match(id, employeesAvailable, out employee);
        public bool Get_CaregiverInstance(ID id, out CharacterInstance_Employee_Caregiver caregiver) => ID.Get_Match(id, caregivers, out caregiver);
        /// <summary>
        /// Only caregivers have live instances here, so any other employee type returns false with
        /// a null result.
        /// </summary>
        public bool Get_EmployeeInstance(ID id, out CharacterInstance_Employee employee)
        {
            if(Get_CaregiverInstance(id, out CharacterInstance_Employee_Caregiver caregiver))
            {
                employee = caregiver;
                return true;
            }

            employee = null;
            return false;
        }

        public int Get_EmployeeHiredCount() => employeesHired.Count;

        public int Get_EmployeeAvailableCount() => employeesAvailable.Count;

        public int Get_EmployeeHiredCount(EmployeeType type)
        {
            int count = 0;
            foreach(var employee in employeesHired)
            {
                if (employee.EmployeeType != type)
                    continue;

                count++;
            }

            return count;
        }

        /// <summary>
        /// These getters return array copies, so callers can hire, fire or remove while iterating
        /// the result.
        /// </summary>
        public IEnumerable<EmployeeData_Hired> Get_EmployeesHired() => employeesHired.ToArray();

        public IEnumerable<EmployeeData_Available> Get_EmployeesAvailable() => employeesAvailable.ToArray();

        public IEnumerable<EmployeeVacancy> Get_Vacancies() => vacancies.ToArray();

        public int Get_TotalVacanciesCount() => totalVacanciesCreated.value;

        public IEnumerable<CharacterInstance_Employee_Caregiver> Get_CaregiverInstances() => caregivers.ToArray();


        /// <summary>
        /// The HashSet drops repeated references, and its order is not tied to the hired list's
        /// order.
        /// </summary>
        public IEnumerable<EmployeeData_Hired> Get_EmployeesHired(EmployeeType type)
        {
            HashSet<EmployeeData_Hired> employees = new HashSet<EmployeeData_Hired>();
            foreach(var employee in employeesHired)
            {
                if (employee.EmployeeType == type)
                    employees.Add(employee);
            }

            return employees;
        }

        public IEnumerable<EmployeeData_Available> Get_EmployeesAvailable(EmployeeType type)
        {
            HashSet<EmployeeData_Available> employees = new HashSet<EmployeeData_Available>();
            foreach (var employee in employeesAvailable)
            {
                if (employee.EmployeeType == type)
                    employees.Add(employee);
            }

            return employees;
        }

        /// <summary>
        /// Adds up Get_Productivity over hired employees of the type; gives 0 when there are none.
        /// </summary>
        public int Get_Productivity(EmployeeType type)
        {
            int productivity = 0;
            foreach (var employee in employeesHired)
            {
                if (employee.EmployeeType == type)
                    productivity += employee.Get_Productivity();
            }

            return productivity;
        }

        #endregion

        /// <summary>
        /// Only null is rejected. The salary is written onto the applicant record before it is
        /// wrapped in a hired record stamped with the current day.
        /// </summary>
        public bool Do_HireEmployee(EmployeeData_Available employee, int salary)
        {
            if (employee == null)
                return false;

            int day = Singleton<TimeManager>.Instance.CurrentDay;
            employee.Do_UpdateSalary(salary);

            employeesAvailable.Remove(employee);
            employeesHired.Add(new EmployeeData_Hired(employee, day));
            return true;
        }

        /// <summary>
        /// The fire cost is read and the live caregiver removed before the record leaves the hired
        /// list, because do_KillEmployee looks the employee up in that list to learn its type.
        /// </summary>
        public bool Do_FireEmployee(EmployeeData_Hired employee)
        {
            if (employee == null || !employeesHired.Contains(employee))
                return false;

            int cost = employee.Get_FireCost();
            do_KillEmployee(employee.Get_ID());
            employeesHired.Remove(employee);
            Singleton<FinanceManager>.Instance.Do_ForceSubtractMoney(cost, FinancialHistoryType.Exp_Firing);

            return true;
        }

        /// <summary>
        /// Always succeeds; the total counter rises even when the same vacancy object is added
        /// twice.
        /// </summary>
        public bool Do_AddVacancy(EmployeeVacancy vacancy)
        {
            totalVacanciesCreated.value++;
            vacancies.Add(vacancy);
            return true;
        }

        /// <summary>
        /// Null returns false; otherwise the result of List.Remove is returned, and the total
        /// counter is unchanged.
        /// </summary>
        public bool Do_RemoveVacancy(EmployeeVacancy vacancy)
        {
            if (vacancy == null)
                return false;

            return vacancies.Remove(vacancy);
        }

        /// <summary>
        /// Day 0 only seeds applicants; the caregiver simulation starts from day 1.
        /// </summary>
        public void On_StartOfDay(int day)
        {
            if (day == 0)
                do_AddFirstDayEmployees();
            else
                do_StartCaregiverSimulation();
        }
        /// <summary>
        /// The pool is rebuilt for the next day before the vacancies run their end of day, so they
        /// see which applicants have just left the pool and drop them.
        /// </summary>
        public void On_EndOfDay(int day)
        {
            caregivers.Clear();
            do_UpdateAvailableEmployees(day + 1);

            IEndOfDay.Do_Loop(day, vacancies.ToArray());
        }

        private EmployeeData_Available get_NewEmployeeAvailable(EmployeeType type, int day)
        {
            // Range with int arguments excludes the upper bound, so the asking salary is 7 to 27.
            int salary = UnityEngine.Random.Range(7, 28);
            EmployeeData_Available employee = new EmployeeData_Available(type, day, salary);

            // Each vacancy adds the new applicant only if the type matches and the vacancy's
            // salary covers the asking salary.
            foreach (var vacancy in vacancies)
            {
                vacancy.Do_CheckNewEmployeeAvailable(employee);
            }

            return employee;
        }

        #region Self handling
        /// <summary>
        /// Seeds three caregivers and no trainers on the first day.
        /// </summary>
        private void do_AddFirstDayEmployees()
        {
            for (int i = 0; i < 3; i++)
            {
                EmployeeData_Available employee = get_NewEmployeeAvailable(EmployeeType.Caregiver, 0);
                employeesAvailable.Add(employee);
            }
        }

        /// <summary>
        /// Keeps applicants still available on the given day, then tops up to 15 caregivers and 10
        /// trainers. With 12 caregivers still available, the loop runs for i = 12, 13 and 14 and
        /// adds 3; with 20, nothing is added or removed.
        /// </summary>
        private void do_UpdateAvailableEmployees(int day)
        {
            List<EmployeeData_Available> employees = new List<EmployeeData_Available>();
            int numCaregiversAvailable = 0;
            int numTrainersAvailable = 0;
            foreach (var employee in employeesAvailable)
            {
                if (!employee.Get_IsAvailable(day))
                    continue;

                employees.Add(employee);

                if (employee.EmployeeType == EmployeeType.Caregiver)
                    numCaregiversAvailable++;
                else if (employee.EmployeeType == EmployeeType.Trainer)
                    numTrainersAvailable++;
            }

            for (int i = numCaregiversAvailable; i < 15; i++)
            {
                employees.Add(get_NewEmployeeAvailable(EmployeeType.Caregiver, day));
            }

            for (int i = numTrainersAvailable; i < 10; i++)
            {
                employees.Add(get_NewEmployeeAvailable(EmployeeType.Trainer, day));
            }

            // Applicants that are no longer available on the given day are dropped here because
            // they were never copied.
            employeesAvailable = employees;
        }

        //check if a new "hireable" is available today
        private bool do_NewEmployeeCheck(EmployeeType type, int day, out EmployeeData_Available newEmployee)
        {
            // Range(0, 3) yields 0, 1 or 2 and only 1 passes, so roughly one call in three creates
            // an applicant, which is not added to the pool here.
            if (UnityEngine.Random.Range(0, 3) != 1)
            {
                newEmployee = null;
                return false;
            }

            newEmployee = get_NewEmployeeAvailable(type, day);
            return true;
        }

        /// <summary>
        /// Returns quietly if the employee is not hired or has no live character; only caregivers
        /// have a character to remove. It is taken off the list before it destroys itself.
        /// </summary>
        private void do_KillEmployee(ID id)
        {
            if (!Get_EmployeeHired(id, out EmployeeData_Hired employee))
                return;

            if(employee.EmployeeType == EmployeeType.Caregiver)
            {
                if (!Get_CaregiverInstance(id, out CharacterInstance_Employee_Caregiver caregiver))
                    return;

                caregivers.Remove(caregiver);
                caregiver.Do_SelfDestruct();
            }

        }

        private void do_StartCaregiverSimulation()
        {
            // This local shadows the caregivers field; the spawn callback below uses
            // this.caregivers for the live list.
            var caregivers = Get_EmployeesHired(EmployeeType.Caregiver);

            if (caregivers.Count() == 0)
                return;

            List<Instance_Horse> horses = Singleton<HorseManager>.Instance.Get_Horses().ToList();

            List<Instance_Paddock> paddocks = Singleton<BuildingManager>.Instance.Get_Buildings<Instance_Paddock>().ToList();

            //determine horses to care for by productivity
            Dictionary<EmployeeData_Hired, List<Instance_Horse>> careDict = new Dictionary<EmployeeData_Hired, List<Instance_Horse>>();
            // Caregivers take horses from the front of the list while productivity remains. For
            // example, with productivity 10, a horse that spends 4 leaves 6 for the next one. If
            // care fails, the horse stays at the front (but is still listed for this caregiver),
            // so the next caregiver starts with it. Each caregiver is capped at 100 horses.
            foreach (var caregiver in caregivers)
            {
                careDict.Add(caregiver, new List<Instance_Horse>());
                int productivity = caregiver.Get_Productivity();

                int count = 0;
                while (horses.Count > 0 && productivity> 0)
                {
                    HorseData_Stabled horseData = horses[0].Get_HorseData();
                    careDict[caregiver].Add(horses[0]);

                    if(!horseData.Do_EmployeeCare(paddocks, productivity, out int spent))
                    {
                        break;
                    }

                    horses.RemoveAt(0);
                    productivity -= spent;

                    count++;
                    if (count == 100)
                    {
                        Debug.LogError("Ehm wtf");
                        break;
                    }
                }
            }

            // Runs after all care has been applied so the status check sees the updated horses.
            Singleton<HorseManager>.Instance.Do_CheckExclemationStatus();

            foreach (var caregiverData in caregivers)
            {
                // Each caregiver spawns at a start time of 0 to 5 on the game clock. The callback
                // registers the instance, gives it its data and horse list, and only then starts
                // its behaviour. Every caregiver was added to careDict above, so the lookup finds
                // a list.
                Singleton<CharacterManager>.Instance.Get_Character<CharacterInstance_Employee_Caregiver>(caregiverData, GameTime.FromStart(UnityEngine.Random.Range(0, 6)), (instance) =>
                {
                    this.caregivers.Add(instance);
                    instance.Do_SetEmployeeData(caregiverData);

                    careDict.TryGetValue(caregiverData, out List<Instance_Horse> horses);
                    instance.Do_SetHorsesToCareFor(horses);
                    instance.Do_StartBehaviour();
                });
            }
        }
        #endregion

        /// <summary>
        /// Each minute step is passed to every vacancy so applicant arrival timers tick down.
        /// </summary>
        private void on_MinuteStep()
        {
            foreach (var vacancy in vacancies)
                vacancy.On_MinuteStep();
        }
    }
}
