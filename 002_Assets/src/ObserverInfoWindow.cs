/*
 * Fills a statistics window for the user being observed by reading each game manager once, when
 * the window starts. Start runs five fill steps: name and date, finances, customers and horses,
 * employees, and buildings. It then calls layout.BuildLayout. The displayed name comes from
 * ObserverManager, so that manager must already hold the observed user. Employee totals come from
 * do_GetValues, a static helper that sums over the hired employees of one type.
 */
using System.Collections.Generic;
using System.Linq;
using MiriNor;
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
	public class ObserverInfoWindow : Window
	{
		[Header( "Observer Info" )]
		[SerializeField]
		private SimpleLayout layout;

		[SerializeField]
		private TextMeshProUGUI nameText;

		[SerializeField]
		private TextMeshProUGUI dateText;

		[Space]
		[SerializeField]
		private TextMeshProUGUI moneyText;

		[SerializeField]
		private TextMeshProUGUI companyValueText;

		[SerializeField]
		private GameObject mortgageArea;

		[SerializeField]
		private TextMeshProUGUI mortgageStartDateText;

		[SerializeField]
		private TextMeshProUGUI mortgageEndDateText;

		[SerializeField]
		private TextMeshProUGUI mortgageTotalValueText;

		[SerializeField]
		private TextMeshProUGUI mortgageValueLeftText;

		[SerializeField]
		private TextMeshProUGUI canRenewMortgageText;

		[Space]
		[SerializeField]
		private TextMeshProUGUI pensionHorseCountText;

		[SerializeField]
		private TextMeshProUGUI personalHorseCountText;

		[SerializeField]
		private TextMeshProUGUI personalHorseProductivityText;

		[SerializeField]
		private TextMeshProUGUI riderCountText;

		[SerializeField]
		private TextMeshProUGUI popularityScoreText;

		[SerializeField]
		private TextMeshProUGUI customerSatisfactionScoreText;

		[SerializeField]
		private TextMeshProUGUI appealScoreText;

		[Space]
		[SerializeField]
		private TextMeshProUGUI caregiverCountText;

		[SerializeField]
		private TextMeshProUGUI caregiverProductivityText;

		[SerializeField]
		private TextMeshProUGUI caregiverSalaryText;

		[SerializeField]
		private TextMeshProUGUI trainerCountText;

		[SerializeField]
		private TextMeshProUGUI trainerProductivityText;

		[SerializeField]
		private TextMeshProUGUI trainerSalaryText;

		[Space]
		[SerializeField]
		private TextMeshProUGUI stableCountText;

		[SerializeField]
		private TextMeshProUGUI stableCapacityText;

		[SerializeField]
		private TextMeshProUGUI paddockCountText;

		[SerializeField]
		private TextMeshProUGUI paddockCapacityText;

		[SerializeField]
		private TextMeshProUGUI storageCountText;

		[SerializeField]
		private TextMeshProUGUI storageCapacityText;

		[SerializeField]
		private TextMeshProUGUI hayCountText;

		[SerializeField]
		private TextMeshProUGUI strawCountText;

		/// <summary>
		/// Runs once, when Unity first enables the component; the window shows a snapshot and does
		/// not refresh later.
		/// </summary>
		private void Start()
		{
			this.do_SetBaseInfo();
			this.do_SetFinanceText();
			this.do_SetCustomerInfo();
			this.do_SetEmployeeInfo();
			this.do_SetBuildingInfo();

			// Called last, after all five fill steps have assigned their texts.
			this.layout.BuildLayout();
		}

		private void do_SetBaseInfo()
		{
			// Get_SaveFileName reads the observed user's display name, which ObserverManager sets
			// only after OnSelectedNode has loaded that user. If the window opens before then,
			// this line throws a NullReferenceException.
			this.nameText.text = ObserverManager.ObserverInstance.Get_SaveFileName();
			if ( string.IsNullOrEmpty( this.nameText.text ) )
			{
				// A null or empty display name is replaced by a fixed heading, so the name field
				// never stays blank.
				this.nameText.text = "Statistieken";
			}

			this.dateText.text = Singleton<TimeManager>.Instance.CurrentDate.Get_String();
		}

		private void do_SetFinanceText()
		{
			Debug.LogError( "TODO" );
			int mortgageValueLeft = 0;
			int mortgageTotalValue = 0;
			GameDate mortgageStartDate = GameDate.Null;
			GameDate mortgageEndDate = GameDate.Null;
			bool canRenew = false;

			// A mortgage counts as present only when its total value is nonzero.
			bool hasMortgage = mortgageTotalValue != 0;

			// The company value is the sum of two totals, buildings plus horses; for example,
			// 40000 in buildings and 25000 in horses gives 65000. Cash on hand is shown separately
			// and is not part of this sum.
			int companyValue = Singleton<BuildingManager>.Instance.Get_TotalValue() + Singleton<HorseManager>.Instance.Get_TotalValue();

			this.moneyText.text = FinanceManager.Do_FormatMoney( Singleton<FinanceManager>.Instance.Money );
			this.companyValueText.text = FinanceManager.Do_FormatMoney( companyValue );

			// Hiding the area and returning early leaves the mortgage texts unassigned whenever no
			// mortgage is present.
			this.mortgageArea.SetActive( hasMortgage );
			if ( hasMortgage == false )
			{
				return;
			}

			this.mortgageStartDateText.text = mortgageStartDate.Get_String();
			this.mortgageEndDateText.text = mortgageEndDate.Get_String();

			this.mortgageTotalValueText.text = FinanceManager.Do_FormatMoney( mortgageTotalValue );
			this.mortgageValueLeftText.text = FinanceManager.Do_FormatMoney( mortgageValueLeft );
			this.canRenewMortgageText.text = canRenew ? "Ja" : "Nee";
		}

		private void do_SetCustomerInfo()
		{
			this.personalHorseCountText.text = Singleton<HorseManager>.Instance.Get_HorseCount( HorseType.Personal ).ToString();
			this.personalHorseProductivityText.text = Singleton<HorseManager>.Instance.Get_PersonalHorseProductivity().ToString();
			this.pensionHorseCountText.text = Singleton<HorseManager>.Instance.Get_HorseCount( HorseType.Pension ).ToString();

			this.riderCountText.text = Singleton<CustomerManager>.Instance.Get_CustomerCount( CustomerType.Rider ).ToString();
			// Each of these three scores is shown through Get_PercentageString, while counts use
			// plain ToString.
			this.popularityScoreText.text = Singleton<CustomerManager>.Instance.Get_Popularity().Get_PercentageString();
			this.customerSatisfactionScoreText.text = Singleton<CustomerManager>.Instance.Get_CustomerSatisfaction().Get_PercentageString();
			this.appealScoreText.text = Singleton<CustomerManager>.Instance.Get_Appeal().Get_PercentageString();
		}

		private void do_SetEmployeeInfo()
		{
			// The same three locals are reused for both employee types; each do_GetValues call
			// overwrites all of them.
			int count;
			int productivity;
			int salary;

			do_GetValues( EmployeeType.Caregiver, out count, out productivity, out salary );
			this.caregiverCountText.text = count.ToString();
			this.caregiverProductivityText.text = productivity.ToString();
			// Salary is a sum of weekly salaries, so it shows the weekly cost for that employee
			// type.
			this.caregiverSalaryText.text = FinanceManager.Do_FormatMoney( salary );

			do_GetValues( EmployeeType.Trainer, out count, out productivity, out salary );
			this.trainerCountText.text = count.ToString();
			this.trainerProductivityText.text = productivity.ToString();
			this.trainerSalaryText.text = FinanceManager.Do_FormatMoney( salary );
		}

		private void do_SetBuildingInfo()
		{
			int hay;
			int straw;
			int bedding;
			int food;

			this.stableCountText.text = Singleton<BuildingManager>.Instance.Get_BuildingCount<Instance_Stable>().ToString();
			this.stableCapacityText.text = Singleton<BuildingManager>.Instance.Get_StableCapacity().ToString();

			this.paddockCountText.text = Singleton<BuildingManager>.Instance.Get_BuildingCount<Instance_Paddock>().ToString();
			this.paddockCapacityText.text = Singleton<BuildingManager>.Instance.Get_PaddockCapacity().ToString();

			this.storageCountText.text = Singleton<BuildingManager>.Instance.Get_BuildingCount<Instance_Storage>().ToString();
			this.storageCapacityText.text = Singleton<BuildingManager>.Instance.Get_StorageCapacity().ToString();

			// The out parameters are ordered hay, bedding, straw, food, so straw is the third
			// argument, not the second. Only hay and straw are displayed.
			Singleton<BuildingManager>.Instance.Get_StorageNumbers( out hay, out bedding, out straw, out food );
			this.hayCountText.text = hay.ToString();
			this.strawCountText.text = straw.ToString();
		}

		/// <summary>
		/// Aggregates the hired employees of one type. Count is the number of employees, and
		/// productivity and weekly salary are running sums. For example, two trainers with
		/// productivity 3 and 5 and salaries 100 and 150 give count 2, productivity 8 and salary
		/// 250. With no hired employees of that type, all three results are 0.
		/// </summary>
		internal static void do_GetValues( EmployeeType type, out int count, out int productivity, out int salary )
		{
			IEnumerable<EmployeeData_Hired> hired = Singleton<EmployeeManager>.Instance.Get_EmployeesHired( type );
			count = hired.Count();

			productivity = 0;
			salary = 0;
			foreach ( EmployeeData_Hired employee in hired )
			{
				productivity += employee.Get_Productivity();
				salary += employee.WeeklySalary;
			}
		}
	}
}
