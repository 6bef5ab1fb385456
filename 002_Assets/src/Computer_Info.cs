/*
 * Fills a computer info screen with a snapshot of the stable business: building counts and
 * capacities, pension and personal horse counts, hired caregivers and trainers with their
 * productivity, the rider count, and stored hay and straw. The values are read from the building,
 * customer, horse and employee manager singletons and written into the assigned text fields. The
 * snapshot is taken each time the screen is about to be shown, so the numbers do not change while
 * the screen stays open.
 */
using UnityEngine;
using TMPro;

using MiriNor;

namespace SELTAVEL
{
    public class Computer_Info : Computer_Screen
    {
		#region INSPECTOR FIELDS
		[Header("Info"), SerializeField] private TextMeshProUGUI stableBuildingsText;
		[SerializeField] private TextMeshProUGUI stableCapacityText;
		[SerializeField] private TextMeshProUGUI pensionHorseCountText;
		[SerializeField] private TextMeshProUGUI personalHorseCountText;
		[SerializeField] private TextMeshProUGUI paddockBuildingsText;
		[SerializeField] private TextMeshProUGUI paddockCapacityText;
		[SerializeField] private TextMeshProUGUI riderCountText;
		[SerializeField] private TextMeshProUGUI caregiverCountText;
		[SerializeField] private TextMeshProUGUI caregiverProductivityText;
		[SerializeField] private TextMeshProUGUI trainerCountText;
		[SerializeField] private TextMeshProUGUI trainerProductivityText;
		[SerializeField] private TextMeshProUGUI storageBuildingsText;
		[SerializeField] private TextMeshProUGUI storageCapacityText;
		[SerializeField] private TextMeshProUGUI hayCountText;
		[SerializeField] private TextMeshProUGUI strawCountText;
		#endregion //INSPECTOR FIELDS

		#region SCREEN METHODS
		/// <summary>
		/// The base runs first so the object is active before its labels are filled; the values are
		/// read again on every show.
		/// </summary>
		protected override void on_BeforeShow()
		{
			base.on_BeforeShow();
			do_SetInfo();
		}
		#endregion //SCREEN METHODS

		#region METHODS
		/// <summary>
		/// Each label gets its value's default ToString, with no units or separators added. Every
		/// manager Instance is dereferenced directly, so all four managers must exist when the
		/// screen opens.
		/// </summary>
		private void do_SetInfo()
		{
			stableBuildingsText.text = BuildingManager.Instance.Get_BuildingCount<Instance_Stable>().ToString();
			stableCapacityText.text = BuildingManager.Instance.Get_StableCapacity().ToString();
			paddockBuildingsText.text = BuildingManager.Instance.Get_BuildingCount<Instance_Paddock>().ToString();
			paddockCapacityText.text = BuildingManager.Instance.Get_PaddockCapacity().ToString();
			riderCountText.text = CustomerManager.Instance.Get_CustomerCount(CustomerType.Rider).ToString();
			storageBuildingsText.text = BuildingManager.Instance.Get_BuildingCount<Instance_Storage>().ToString();
			storageCapacityText.text = BuildingManager.Instance.Get_StorageCapacity().ToString();
			pensionHorseCountText.text = HorseManager.Instance.Get_HorseCount(HorseType.Pension).ToString();
			personalHorseCountText.text = HorseManager.Instance.Get_HorseCount(HorseType.Personal).ToString();
			caregiverCountText.text = EmployeeManager.Instance.Get_EmployeeHiredCount(EmployeeType.Caregiver).ToString();
			trainerCountText.text = EmployeeManager.Instance.Get_EmployeeHiredCount(EmployeeType.Trainer).ToString();
			caregiverProductivityText.text = EmployeeManager.Instance.Get_Productivity(EmployeeType.Caregiver).ToString();
			trainerProductivityText.text = EmployeeManager.Instance.Get_Productivity(EmployeeType.Trainer).ToString();
			// Only the first and third out values are used, as the hay and straw units; the other
			// two are discarded.
			BuildingManager.Instance.Get_StorageNumbers(out int hayUnits, out _, out int strawUnits, out _);
			hayCountText.text = hayUnits.ToString();
			strawCountText.text = strawUnits.ToString();
		}
		#endregion //METHODS
	}
}
