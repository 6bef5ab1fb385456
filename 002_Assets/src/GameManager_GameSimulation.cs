using MiriNor;
using NaughtyAttributes;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SELTAVEL
{
	public class GameManager_GameSimulation : GameManagerBase
	{
		[SerializeField]
		private EditorSaveFile saveFile;
		[SerializeField]
		private bool autoSave;

		[SerializeField]
		private string[] newCompletedLessons;

		[SerializeField]
		private string saveFileJson;

		protected virtual void Start()
		{
			do_Load();
		}

		public override void Do_SaveGameState()
		{
			if (autoSave)
			{
				do_EditorSave();
			}
		}

		protected virtual async void do_Load()
		{
			await LocalizationManager.Do_LoadLocalization(true);

			SaveFile file = null;

			if (saveFile != null)
			{
				file = saveFile.Get();
			}

			do_LoadSaveFile(file, LoadType.Simulated);
			do_StartSimulation();
		}

		[Button("Save")]
		private void do_EditorSave()
		{
			if (saveFile == null)
			{
				return;
			}

			var file = do_CreateSaveFile();

			saveFile.Do_Save(file);
		}

		[Button("Copy Json to SaveFile")]
		protected void do_CopyToSaveFile()
		{
			SaveFile file = JsonUtility.FromJson<SaveFile>(saveFileJson);
			saveFile.Do_Save(file);
		}

		protected override void do_CheckNewCompletedLessons()
		{
		}

		#region CHEATS

		[Button("Add Money")]
		protected void do_AddMoney()
		{
			Singleton<FinanceManager>.Instance.Do_AddMoney(100000, FinancialHistoryType.CHEAT);
		}

		[Button("Add pension")]
		protected void do_AddPension()
		{
			CustomerData data = new CustomerData(CustomerType.Pension, 1);

			Singleton<CustomerManager>.Instance.Do_AcceptNewCustomer(data, null, false);
		}

		[Button("Add rider")]
		protected void do_AddRider()
		{
			CustomerData data = new CustomerData(CustomerType.Rider, 0);

			Singleton<CustomerManager>.Instance.Do_AcceptNewCustomer(data, null, false);
		}

		[Button("Add horse")]
		protected void do_AddHorse()
		{
			var horseData = Singleton<HorseManager>.Instance.get_NewAvailableHorse();

			Singleton<HorseManager>.Instance.Do_BuyHorse(horseData, null, null);
		}

		[Button("Add trainer")]
		protected void do_AddTrainer()
		{
			var data = new EmployeeData_Available(EmployeeType.Trainer, Singleton<TimeManager>.Instance.CurrentDay, 1);
			Singleton<EmployeeManager>.Instance.Do_HireEmployee(data, 1);
		}

		[Button("Add caregiver")]
		protected void do_AddCaregiver()
		{
			var data = new EmployeeData_Available(EmployeeType.Caregiver, Singleton<TimeManager>.Instance.CurrentDay, 1);
			Singleton<EmployeeManager>.Instance.Do_HireEmployee(data, 1);
		}

		[Button("Empty manure")]
		protected void do_EmptyManure()
		{
			var manurestorages = Singleton<BuildingManager>.Instance.Get_Buildings<Instance_ManureStorage>();
			foreach (var item in manurestorages)
			{
				item.Do_EmptyStorage();
			}
		}

		[Button("Fill hay and straw")]
		protected void do_FillHayAndStraw()
		{
			var hstorages = Singleton<BuildingManager>.Instance.Get_Buildings<Instance_Storage>();
			foreach (var item in hstorages)
			{
				item.Do_AddResource(item.CapacityLeft);
			}
		}

		[Button("Create social media post")]
		protected void do_CreateSocialMediaPost()
		{
			Singleton<CustomerManager>.Instance.Do_AddNewSocialMediaPost();
			int popularityToAdd = new System.Random(Singleton<TimeManager>.Instance.CurrentDay).Next(6, 10);
			Singleton<CustomerManager>.Instance.Do_ModifyPopularity(popularityToAdd);
		}

		#endregion
	}
}
