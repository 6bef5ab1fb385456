/*
 * Runs the game's day cycle and its save handling. The start-of-day and end-of-day methods call
 * the other singleton managers in a fixed order. do_CreateSaveFile writes metadata first and then
 * each manager's state into one SaveFile, and do_LoadSaveFile reads them back in nearly the same
 * order. The LoadType given to loading sets how much is read: NONE reads nothing, Barebones stops
 * after the world-building managers and disables colliders, and Simulated and Static read
 * everything. Subclasses choose where saves come from and when saving happens.
 */
using System;
using MiriNor;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SELTAVEL
{
	public abstract class GameManagerBase : Singleton<GameManagerBase>
	{
		/// <summary>
		/// Key for this manager's own data in ReadWriteUtility; writing and reading must use the
		/// same key for the data to match.
		/// </summary>
		private const string dataKey = "gamemanager";

		[SerializeField]
		protected FadeScreen fadeScreen;

		/// <summary>
		/// Template save used by do_LoadSaveFile when it gets a null or empty save.
		/// </summary>
		[SerializeField]
		protected EditorSaveFile newSaveFile;
		/// <summary>
		/// Set at the start of every do_LoadSaveFile call, NONE loads included.
		/// </summary>
		public LoadType CurrentLoadType { get; private set; }

		/// <summary>
		/// Collects the tokens taken when a Barebones load disables colliders; OnDestroy returns
		/// them.
		/// </summary>
		private ActionTokenGroup disableColliders = new ActionTokenGroup();

		protected SavableString companyName = new SavableString("company_name", "Stable Success");
		protected SavableList_String completedLessons = new SavableList_String("completed_lessons");

		public enum LoadType
		{
			NONE,
			Simulated,
			Static,
			Barebones
		}

		protected override void Awake()
		{
			base.Awake();

			// Null-conditional, so a scene without a fade screen still runs; the screen starts
			// black and do_LoadSaveFile fades it in.
			fadeScreen?.Do_ShowBlack();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Hands back any collider-disable tokens taken by a Barebones load.
			disableColliders.Do_Return();
		}

		public string Get_CompanyName()
		{
			return companyName.value;
		}

		/// <summary>
		/// Builds a new SaveFile from the current state on each call; nothing is cached.
		/// </summary>
		public SaveFile Get_Save()
		{
			return do_CreateSaveFile();
		}

		public void Do_ChangeCompanyName(string name)
		{
			companyName.value = name;
		}

		/// <summary>
		/// Empty here; subclasses decide whether and where the state is written.
		/// </summary>
		public virtual void Do_SaveGameState()
		{

		}

		#region START OF DAY

		/// <summary>
		/// Fire-and-forget entry point; a caller that needs to know when the day has finished
		/// starting should await On_StartOfDayAsync instead.
		/// </summary>
		public virtual async void On_StartOfDay()
		{
			await On_StartOfDayAsync();
		}

		public virtual async Awaitable On_StartOfDayAsync()
		{
			// The day is read once, so every manager gets the same value even though the method
			// awaits further down.
			var day = Singleton<TimeManager>.Instance.CurrentDay;

			Analytics.Do_LogStartOfDay();

			Singleton<CharacterSpawner>.Instance.On_StartOfDay(day);
			Singleton<EnvironmentManager>.Instance.On_StartOfDay(day);
			Singleton<GrassManager>.Instance.On_StartOfDay(day);
			Singleton<TimeUI>.Instance.Do_UpdateDate();

			//On_StartOfDay
			Singleton<BuildingManager>.Instance.On_StartOfDay(day);
			// Awaited, so every manager after this line runs only after the building upgrade check
			// has finished.
			await Singleton<BuildingManager>.Instance.Do_UpgradeCheck();
			Singleton<EventManager>.Instance.On_StartOfDay(day);
			Singleton<QuestManager>.Instance.On_StartOfDay(day);
			Singleton<ScheduleManager_Delivery>.Instance.On_StartOfDay(day);
			Singleton<ScheduleManager_Manure>.Instance.On_StartOfDay(day);
			Singleton<ScheduleManager_Mail>.Instance.On_StartOfDay(day);
			Singleton<ScheduleManager_Realtor>.Instance.On_StartOfDay(day);
			Singleton<ScheduleManager_Hoofsmith>.Instance.On_StartOfDay(day);
			Singleton<ScheduleManager_Doctor>.Instance.On_StartOfDay(day);
			Singleton<ScheduleManager_Grandma>.Instance.On_StartOfDay(day);
			Singleton<FinanceManager>.Instance.On_StartOfDay(day);
			Singleton<HorseManager>.Instance.On_StartOfDay(day);
			Singleton<CharacterManager>.Instance.On_StartOfDay(day);
			Singleton<CustomerManager>.Instance.On_StartOfDay(day);
			Singleton<EmployeeManager>.Instance.On_StartOfDay(day);
			Singleton<SpecialEventManager>.Instance.On_StartOfDay(day);

			//After start of day
			await Singleton<HorseManager>.Instance.Do_DataCheck();
			// Runs last, after the horse data check; empty in the base class.
			do_CheckNewCompletedLessons();
		}

		#endregion

		#region END OF DAY

		/// <summary>
		/// Calls each manager's end-of-day step, clears the image cache, then the context menus,
		/// and waits one frame before the returned Awaitable completes.
		/// </summary>
		public virtual async Awaitable On_EndOfDayAsync()
		{
			var day = Singleton<TimeManager>.Instance.CurrentDay;

			Analytics.Do_LogEndOfDay();

			Singleton<EventManager>.Instance.On_EndOfDay(day);
			Singleton<BuildingManager>.Instance.On_EndOfDay(day);
			Singleton<CharacterManager>.Instance.On_EndOfDay(day);
			Singleton<HorseManager>.Instance.On_EndOfDay(day);
			Singleton<EmployeeManager>.Instance.On_EndOfDay(day);
			Singleton<CustomerManager>.Instance.On_EndOfDay(day);
			Singleton<QuestManager>.Instance.On_EndOfDay(day);
			Singleton<ScheduleManager_Delivery>.Instance.On_EndOfDay(day);
			Singleton<ScheduleManager_Manure>.Instance.On_EndOfDay(day);
			Singleton<ScheduleManager_Mail>.Instance.On_EndOfDay(day);
			Singleton<ScheduleManager_Realtor>.Instance.On_EndOfDay(day);
			Singleton<ScheduleManager_Hoofsmith>.Instance.On_EndOfDay(day);
			Singleton<ScheduleManager_Doctor>.Instance.On_EndOfDay(day);
			Singleton<ScheduleManager_Grandma>.Instance.On_EndOfDay(day);
			Singleton<FinanceManager>.Instance.On_EndOfDay(day);
			Singleton<SpecialEventManager>.Instance.On_EndOfDay(day);
			Singleton<AvatarSpeech>.Instance.On_EndOfDay(day);
			Singleton<WindowManager>.Instance.On_EndOfDay(day);

			ImageCache.Do_ClearCache();

			//Context menus
			Singleton<BuildingContextMenu>.Instance.On_EndOfDay(day);
			Singleton<CharacterContextMenu>.Instance.On_EndOfDay(day);
			Singleton<DogContextMenu>.Instance.On_EndOfDay(day);
			Singleton<HorseContextMenu>.Instance.On_EndOfDay(day);

			await Awaitable.NextFrameAsync();
		}

		#endregion

		protected virtual SaveFileInfo get_SaveInfo()
		{
			// Metadata holds the current day and level, and the save date is stamped when the file
			// is built.
			var saveFileInfo = new SaveFileInfo(Singleton<TimeManager>.Instance.CurrentDay
												, Singleton<LevelManager>.Instance.Get_Level(), 2);
			saveFileInfo.Do_SetSaveDate();
			return saveFileInfo;
		}

		protected virtual SaveFile do_CreateSaveFile()
		{
			//Create save file
			SaveFile file = new SaveFile();

			//Save metadata first
			SaveFileInfo info = get_SaveInfo();
			// Metadata goes into the SaveFile before any manager data.
			info.Do_WriteData(file);

			//Save all data
			ReadWriteUtility.Do_WriteData(dataKey, this, file);

			// IDGenerator comes from SingletonCreator, unlike the scene singletons around it.
			SingletonCreator<IDGenerator>.Instance.Do_WriteData(file);
			Singleton<UnlockManager>.Instance.Do_WriteData(file);
			Singleton<TimeManager>.Instance.Do_WriteData(file);
			Singleton<GridManager>.Instance.Do_WriteData(file);
			Singleton<GrassManager>.Instance.Do_WriteData(file);
			Singleton<TileManager>.Instance.Do_WriteData(file);
			Singleton<CharacterManager>.Instance.Do_WriteData(file);
			Singleton<HorseManager>.Instance.Do_WriteData(file);
			Singleton<EmployeeManager>.Instance.Do_WriteData(file);
			Singleton<BuildingManager>.Instance.Do_WriteData(file);

			Singleton<ScheduleManager_Delivery>.Instance.Do_WriteData(file);
			Singleton<ScheduleManager_Manure>.Instance.Do_WriteData(file);
			Singleton<ScheduleManager_Mail>.Instance.Do_WriteData(file);
			Singleton<ScheduleManager_Realtor>.Instance.Do_WriteData(file);
			Singleton<ScheduleManager_Hoofsmith>.Instance.Do_WriteData(file);
			Singleton<ScheduleManager_Doctor>.Instance.Do_WriteData(file);
			Singleton<ScheduleManager_Grandma>.Instance.Do_WriteData(file);
			Singleton<FinanceManager>.Instance.Do_WriteData(file);
			Singleton<LogicManager>.Instance.Do_WriteData(file);
			Singleton<QuestManager>.Instance.Do_WriteData(file);
			Singleton<EventManager>.Instance.Do_WriteData(file);
			Singleton<CustomerManager>.Instance.Do_WriteData(file);
			Singleton<LevelManager>.Instance.Do_WriteData(file);

			return file;
		}

		/// <summary>
		/// Loads a save or starts a new game. Example: called with null and Simulated, it takes
		/// newSaveFile, enables interactables, reads every manager, rebuilds pathfinding, sets the
		/// time multiplier to 1 and then runs on_StartNewSave. Called with Barebones, it reads only
		/// up to BuildingManager and returns after disabling colliders.
		/// </summary>
		protected virtual void do_LoadSaveFile(SaveFile saveFile, LoadType loadType)
		{
			CurrentLoadType = loadType;

			var newSave = false;

			//Check new save
			if (saveFile == null ||
				saveFile.Get_IsEmpty())
			{
				newSave = true;

				//Get the new save file
				saveFile = newSaveFile.Get();
			}
			else
			{
				// Only existing saves are validated, and the ref lets validation replace the file;
				// the template save skips this step.
				SaveFileUpgrader.Do_Validate(ref saveFile);
			}

			//Only enable interactables for game managers that are running the game
			GameInteractable.Do_SetEnabled(loadType != LoadType.Barebones);

			//Set camera movement
			CameraControls.Instance.Do_SetCamera(new Vector2(0f, -30f), 0.5f, 0);

			//Fade screen
			fadeScreen?.Do_FadeIn();

			//Without a load type no data is loaded
			if (loadType == LoadType.NONE)
			{
				// A NONE load still sets up a new game, but it reads no data into any manager.
				if (newSave)
				{
					on_StartNewSave();
				}

				ResourceUI.Instance.On_NewPlaySession();
				return;
			}

			//Wall state
			WallState.Do_SetWallState(loadType != LoadType.Barebones, WallState.Value.Hybrid);

			//Start with loading data
			ReadWriteUtility.Do_ReadData(dataKey, this, saveFile);

			SingletonCreator<IDGenerator>.Instance.Do_ReadData(saveFile);
			Singleton<UnlockManager>.Instance.Do_ReadData(saveFile);
			// The second argument is true for Static and Barebones loads and false for Simulated
			// loads.
			Singleton<TimeManager>.Instance.Do_ReadData(saveFile, loadType != LoadType.Simulated);
			Singleton<EnvironmentManager>.Instance.Do_ReadData(saveFile);
			Singleton<GridManager>.Instance.Do_ReadData(saveFile);
			Singleton<GrassManager>.Instance.Do_ReadData(saveFile);
			Singleton<TileManager>.Instance.Do_ReadData(saveFile);
			Singleton<CharacterManager>.Instance.Do_ReadData(saveFile);
			Singleton<HorseManager>.Instance.Do_ReadData(saveFile);
			Singleton<EmployeeManager>.Instance.Do_ReadData(saveFile);
			Singleton<BuildingManager>.Instance.Do_ReadData(saveFile);

			// Barebones stops here and leaves schedules, finance, logic, quests, events, customers
			// and level unread.
			if (loadType == LoadType.Barebones)
			{
				if(newSave)
				{
					on_StartNewSave();
				}

				// Both calls add their tokens to disableColliders, which OnDestroy returns.
				GridObject.Do_DisableColliders(ref disableColliders);
				CharacterModel.Do_DisableColliders(ref disableColliders);

				return;
			}

			//Load the rest
			Singleton<ScheduleManager_Delivery>.Instance.Do_ReadData(saveFile);
			Singleton<ScheduleManager_Manure>.Instance.Do_ReadData(saveFile);
			Singleton<ScheduleManager_Mail>.Instance.Do_ReadData(saveFile);
			Singleton<ScheduleManager_Realtor>.Instance.Do_ReadData(saveFile);
			Singleton<ScheduleManager_Hoofsmith>.Instance.Do_ReadData(saveFile);
			Singleton<ScheduleManager_Doctor>.Instance.Do_ReadData(saveFile);
			Singleton<ScheduleManager_Grandma>.Instance.Do_ReadData(saveFile);
			Singleton<FinanceManager>.Instance.Do_ReadData(saveFile);
			Singleton<LogicManager>.Instance.Do_ReadData(saveFile);
			Singleton<QuestManager>.Instance.Do_ReadData(saveFile);
			Singleton<EventManager>.Instance.Do_ReadData(saveFile);
			Singleton<CustomerManager>.Instance.Do_ReadData(saveFile);
			Singleton<LevelManager>.Instance.Do_ReadData(saveFile);

			//Recheck the pathfinding
			Singleton<PathFinding>.Instance.Do_Initialize();

			//Recheck the time ui
			Singleton<TimeUI>.Instance.Do_UpdateTime();
			Singleton<TimeUI>.Instance.Do_UpdateDate();

			//Start the time again
			Singleton<TimeManager>.Instance.Do_SetTimeMultiplier(1);

			//Recheck the resource ui
			Singleton<ResourceUI>.Instance.On_NewPlaySession();

			// New-game setup runs after all data, pathfinding and UI are loaded, so it works on
			// the template's loaded state.
			if (newSave)
			{
				on_StartNewSave();
			}

			//Fix quests
			Singleton<QuestManager>.Instance.Do_MissingQuestFix();
		}

		/// <summary>
		/// Hook called at the very end of the start of day; it does nothing in the base class.
		/// </summary>
		protected virtual void do_CheckNewCompletedLessons()
		{

		}

		/// <summary>
		/// Fire-and-forget: the caller carries on while the start-of-day screen is shown.
		/// </summary>
		protected async void do_StartSimulation()
		{
			await Singleton<EndOfDayScreen>.Instance.Do_ShowStartOfDayScreen();
		}

		/// <summary>
		/// Sets the default tiles and queues the first tutorial quest; it runs only when loading
		/// found no usable save.
		/// </summary>
		protected virtual void on_StartNewSave()
		{
			Singleton<TileManager>.Instance.Do_SetDefaultTiles();

			Singleton<QuestManager>.Instance.Do_AddTriggerableQuest("quest_tutorial1");
		}
	}
}
