/*
 * Shows a hired employee's details, with one entry point per role. Each Do_SetWindow overload
 * stores the employee and fills the name, hire date, weekly salary and portrait through
 * do_SetBasics. It then sets the productivity text for that role and shows only that role's
 * labels. The follow button closes the window and aims the camera at the employee; the fire button
 * shows the fire cost and asks for confirmation before firing.
 */
using MiriNor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class Window_Employee : Window
    {
        [Header("Character window")]
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private LocalizationText hiredDateText;
        [SerializeField] private TextMeshProUGUI productivityText;
        [SerializeField] private TextMeshProUGUI salaryText;
        [SerializeField] private GameObject[] caregiverLabels;
        [SerializeField] private GameObject[] trainerLabels;
        [SerializeField] private MH_Button followButton;
        [SerializeField] private MH_Button fireButton;
        [SerializeField] private RawImage portraitImage;

        private CharacterInstance_Employee employee;

        protected override void Awake()
        {
            base.Awake();
            followButton.onInteracted.AddListener(on_FollowButton);
            fireButton.onInteracted.AddListener(on_FireButton);
        }

        public void Do_SetWindow(CharacterInstance_Employee_Trainer trainer)
        {
            this.employee = trainer;

            var data = employee.EmployeeData;
            do_SetBasics(data);
            // Trainers show today's ride blocks against a fixed 4, for example "3 / 4".
            productivityText.text = string.Format("{0} / {1}", trainer.Get_RideBlocksToday(), 4);

            // Only the trainer labels end up visible; the caregiver overload does the reverse.
            for (int i = 0; i < caregiverLabels.Length; i++)
            {
                caregiverLabels[i].SetActive(false);
            }
            for (int i = 0; i < trainerLabels.Length; i++)
            {
                trainerLabels[i].SetActive(true);
            }
        }

        public void Do_SetWindow(CharacterInstance_Employee_Caregiver caregiver)
        {
            this.employee = caregiver;
            var data = employee.EmployeeData;
            do_SetBasics(data);
            productivityText.text = data.Get_Productivity().ToString();

            for (int i = 0; i < caregiverLabels.Length; i++)
            {
                caregiverLabels[i].SetActive(true);
            }
            for (int i = 0; i < trainerLabels.Length; i++)
            {
                trainerLabels[i].SetActive(false);
            }
        }

        /// <summary>
        /// The employee field must be assigned before this runs, because the portrait is read from
        /// employee.CharacterModel.
        /// </summary>
        private void do_SetBasics(EmployeeData_Hired employeeData)
        {
            nameText.text = employeeData.CharacterName;
            hiredDateText.Do_SetText(employeeData.HiredOnDate.Get_Text());
            salaryText.text = FinanceManager.Do_FormatMoney(employeeData.WeeklySalary);

            portraitImage.texture = employee.CharacterModel.CharacterPortrait;
        }

        private void on_FollowButton()
        {
            do_Close();
            CameraControls.Instance.Do_LookAtTransform(employee.CharacterModel.transform, zoomPercentage: 0.8f);
        }

        private void on_FireButton()
        {
            var data = employee.EmployeeData;
            Window_Popup.Show(new LocString("Localization_Computer", "[COMP_EMPLOYEE_FIRE]", 
            employee.CharacterIdentity.CharacterName, FinanceManager.Do_FormatMoney(data.Get_FireCost())),
            on_FireConfirm, null, false);

            void on_FireConfirm()
            {
                // Destroys this window immediately instead of animating it out, and only then
                // fires the employee.
                WindowManager.Instance.Do_CloseWindow(this, true);
                EmployeeManager.Instance.Do_FireEmployee(data);
            }
        }
    }
}
