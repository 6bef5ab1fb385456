/*
 * Tracks every horse the player owns, every horse offered for sale and every owned horse whose
 * scene object went missing, together with the scene objects spawned for owned horses, which are
 * matched to their data by ID. Records are loaded and saved through ReadWriteUtility. Owned horses
 * get their scene objects through Do_InstantiateHorse, and Do_DataCheck then moves any without one
 * into the lost list and places them again. New horses are spawned at once but join the owned list
 * only when HorsePlacer reports them placed. Minute, start-of-day and end-of-day ticks are passed
 * on to each owned horse, and each end of day refreshes the sale list.
 */
using UnityEngine;
using MiriNor;
using System.Linq;
using System.Collections.Generic;
using System;

namespace SELTAVEL {
/// <summary>
/// Singleton that also takes the day start and day end hooks, each called with the day number.
/// </summary>
public class HorseManager : Singleton<HorseManager>, IStartOfDay, IEndOfDay {
    /// <summary>
    /// Besides naming the variant count, this is the number of sale listings that each end of day
    /// tops the market back up toward.
    /// </summary>
    public const int horseVariants = 8;
    /// <summary>
    /// Price per point of ride productivity, so a horse with productivity 3 is worth 900.
    /// </summary>
    private const int basePersonalHorsePrice = 300;
    /// <summary>
    /// Save key of the lost list, used both when reading and when writing it.
    /// </summary>
    private const string lostHorsesKey = "horses_lost";
    /// <summary>
    /// Saved flag that is set once the service-care quest has been triggered, after which the check
    /// returns at once.
    /// </summary>
    private const string serviceCareFlag = "played_servicecare_tutorial";
    
    /// <summary>
    /// Every newly spawned horse starts at this position and rotation.
    /// </summary>
    [SerializeField] Transform spawnPoint;
    /// <summary>
    /// Indexed by horse variant; Get_Avatar checks the bounds before indexing.
    /// </summary>
    [SerializeField] Texture2D[] horseAvatars;
    [SerializeField] Texture2D emptyAvatar;
    /// <summary>
    /// Searched by prefab key, which comes from each horse's data.
    /// </summary>
    [SerializeField] Instance_Horse[] prefabs;
    
    /// <summary>
    /// Owned horses; stats, sell prices, ticks and saving all read this list.
    /// </summary>
    List<HorseData_Stabled> horsesStabled = new List<HorseData_Stabled>();
    List<HorseData_Available> horsesAvailable = new List<HorseData_Available>();
    /// <summary>
    /// Owned horses whose scene object was missing; saved under their own key so they survive a
    /// reload until placed again.
    /// </summary>
    List<HorseData_Stabled> horsesLost = new List<HorseData_Stabled>();
    /// <summary>
    /// Scene objects of owned horses, looked up by the ID of their data.
    /// </summary>
    List<Instance_Horse> horsesInstances = new List<Instance_Horse>();
    
    protected override void Awake() {
        base.Awake();
        // Removed again in OnDestroy, so a destroyed manager no longer receives minute steps.
        TimeManager.onNewMinuteStep.AddListener(on_MinuteStep);
    }
    protected override void OnDestroy() {
        base.OnDestroy();
        TimeManager.onNewMinuteStep.RemoveListener(on_MinuteStep);
    }
    
    public void Do_ReadData(SaveFile saveFile) {
        // Existing scene horses are destroyed before the lists are replaced; the loaded horses get
        // no scene objects here.
        do_DestroyHorses();
        horsesStabled = ReadWriteUtility.Do_ReadData<HorseData_Stabled>("horse_stabled", saveFile).ToList();
        horsesAvailable = ReadWriteUtility.Do_ReadData<HorseData_Available>("horse_available", saveFile).ToList();
        horsesLost = ReadWriteUtility.Do_ReadData<HorseData_Stabled>(lostHorsesKey, saveFile).ToList();
    }
    public void Do_WriteData(SaveFile saveFile) {
        ReadWriteUtility.Do_WriteData(horsesStabled, saveFile);
        ReadWriteUtility.Do_WriteData(horsesAvailable, saveFile);
        ReadWriteUtility.Do_WriteData(horsesLost, lostHorsesKey, saveFile);
    }
    /// <summary>
    /// All stabled horses must be instantiated before this runs, or every one of them counts as
    /// lost.
    /// </summary>
    public async Awaitable Do_DataCheck() {
        //Find horses without instances
        for(int i = 0; i < horsesStabled.Count; i++) {
            // The null test also catches a listed object that Unity has already destroyed.
            if(!Get_Instance(horsesStabled[i].Get_ID(), out Instance_Horse instance) || instance == null) {
                horsesLost.Add(horsesStabled[i]);
                horsesStabled.RemoveAt(i);
                // Steps back so the element that moved into slot i is not skipped.
                i--;
            }
        }
        
        //Show a popup, then bring all the lost horses back home
        if (horsesLost.Count > 0) {
            // Set by the popup's close callback; the loop below waits one frame at a time until it
            // flips, so the main thread is not blocked.
            bool callback = false;
            void onClosed() => callback = true;
            Window_Popup.Show(new LocString("Localization", "[DEV_POPUP_GHOSTHORSES]"), onClosed);
            
            while(!callback) {
                await Awaitable.NextFrameAsync();
            }
            
            // Works on a copy because the placement callback removes horses from the lost list
            // during the loop.
            HorseData_Stabled[] findHomes = horsesLost.ToArray();
            foreach(HorseData_Stabled horse in findHomes) {
                // Reset for each horse so every placement is waited for in turn.
                callback = false;
                void onDone() => callback = true;
                
                horse.Do_ForceCaredFor();
                // Placed for free. On success Do_PlaceHorse adds it to the stabled list and it
                // leaves the lost list; on cancel it stays lost and is saved under the lost key.
                Do_PlaceHorse(horse, 0, (instance) => {
                    //Horse has been placed
                    horsesLost.Remove(horse);
                    callback = true;
                }, onDone, forceToPlace: false);
                
                while(!callback) {
                    await Awaitable.NextFrameAsync();
                }
            }
        }
    }
    
    /*==================================
    //  [PUBLIC] - Getters
    ==================================*/
    public Texture2D Get_Avatar(int variant) {
        // A bad variant is logged and gets the empty avatar instead of throwing; with 8 avatars,
        // variant 8 falls back.
        if (variant < 0 || variant >= horseAvatars.Length) {
            Debug.LogError("No avatar for horse variant: " + variant);
            return emptyAvatar;
        }
        return horseAvatars[variant];
    }
    
    //Instance
    public bool Get_Instance(ID id, out Instance_Horse horse) {
        // A null ID never matches any instance.
        if (id.Get_IsNull()) {
            horse = null;
            return false;
        }
        foreach (var h in horsesInstances) {
            if (h.Get_ID().Equals(id)) {
                horse = h;
                return true;
            }
        }
        horse = null;
        return false;
    }
    
    //Stat methods
    public int Get_HorseCount() {
        return horsesStabled.Count;
    }
    public int Get_HorseCount(HorseType type) {
        int count = 0;
        foreach (var horse in horsesStabled) {
            if (horse.Type == type) {
                count++;
            }
        }
        return count;
    }
    public int Get_HorseCount(int variant) {
        int count = 0;
        foreach (var horse in horsesStabled) {
            if (horse.Variant == variant) {
                count++;
            }
        }
        return count;
    }
    
    public int Get_CaregiverBurden() {
        int burden = 0;
        foreach(var horse in horsesStabled) {
            burden += horse.Get_CaregiverBurden();
        }
        return burden;
    }
    
    public int Get_TotalValue() {
        int productivity;
        int value = 0;
        foreach (var horse in horsesStabled) {
            // Only personal horses have a value, each worth productivity times 300.
            if (horse.Type == HorseType.Personal) {
                productivity = horse.Get_RideProductivity();
                value += get_ConstantPrice(productivity);
            }
        }
        return value;
    }
    public int Get_PersonalHorseProductivity(bool countNotCaredForHorses = true) {
        int productivity = 0;
        foreach (var horse in horsesStabled) {
            if (horse.Type == HorseType.Personal) {
                // With the default true only horses that have been cared for add to the sum;
                // passing false counts every personal horse.
                if (!countNotCaredForHorses || horse.Get_HasBeenCaredFor()) {
                    productivity += horse.Get_RideProductivity();
                }
            }
        }
        return productivity;
}
    public int Get_HorseSellPrice(HorseData_Stabled horse) {
        // Non-personal horses price at 0. For personal ones, event multipliers and random scaling
        // do not apply, unlike the buy price.
        if (horse.Type != HorseType.Personal) {
            //Can't sell this horse
            return 0;
        }
        int productivity = horse.Get_RideProductivity();
        return get_ConstantPrice(productivity);
    }
    
    //Data & Instances
    public IEnumerable<Instance_Horse> Get_Horses() {
        // Returns the live list; the filtered overloads below build new sets.
        return horsesInstances;
    }
    public IEnumerable<Instance_Horse> Get_Horses(HorseType type) {
        HashSet<Instance_Horse> matches = new HashSet<Instance_Horse>();
        foreach(Instance_Horse h in horsesInstances) {
            if (h.Get_HorseData().Type == type) {
                matches.Add(h);
            }
        }
        return matches;
    }
    public IEnumerable<HorseData_Stabled> Get_StabledHorseData() {
        return horsesStabled;
    }
    public IEnumerable<HorseData_Stabled> Get_StabledHorseData(HorseType type) {
        HashSet<HorseData_Stabled> matches = new HashSet<HorseData_Stabled>();
        foreach(HorseData_Stabled h in horsesStabled) {
            if (h.Type == type) {
                matches.Add(h);
            }
        }
        return matches;
    }
    
    /// <summary>
    /// Same search as get_HorseDataStabled but logs nothing when the ID is missing.
    /// </summary>
    public bool Get_StabledHorseData(ID id, out HorseData_Stabled data) {
        foreach (var h in horsesStabled) {
            if (h.Get_ID().Equals(id)) {
                data = h;
                return true;
            }
        }
        data = null;
        return false;
    }
    public IEnumerable<HorseData_Available> Get_AvailableHorseData() {
        return horsesAvailable;
    }
    public bool Get_AvailableHorse(ID id, out HorseData_Available horse) {
        return id.Get_Match(horsesAvailable, out horse);
    }
    
    //Statistics
    public int Get_CaredForHorses() {
        int count = 0;
        foreach(HorseData_Stabled h in horsesStabled) {
            if (h.Get_HasBeenCaredFor()) {
                count++;
            }
        }
        return count;
    }
    public int Get_CaredForHorsesByPlayer() {
        int count = 0;
        foreach(HorseData_Stabled h in horsesStabled) {
            if (h.Get_HasBeenCaredFor() && h.Get_HasBeenCaredForByPlayer()) {
                count++;
            }
        }
        return count;
    }
    
    /*==================================
    //  [INTERFACE] - Usage
    ==================================*/
    public bool Do_InstantiateHorse(ID id, HorseArea_Stable stableArea, out Instance_Horse horse) {
        // Fails for IDs not in the stabled list, which the helper logs.
        if (!get_HorseDataStabled(id, out HorseData_Stabled data)) {
            horse = null;
            return false;
        }
        // Stops a second scene object being spawned for the same record.
        if (data.IsInstantiated) {
            Debug.LogError("Horse is already instantiated");
            horse = null;
            return false;
        }
        
        horse = do_Instantiate(data);
        data.Do_MarkAsInstantiated();
        
        //Register
        horsesInstances.Add(horse);
        //Ready
        horse.Do_SetStableArea(stableArea, informArea: true);
        return true;
    }
    /// <summary>
    /// Takes data and object out of both lists, then destroys the object.
    /// </summary>
    public bool Do_RemovePensionHorse(Instance_Horse horse, bool playerChoice) {
        HorseData_Stabled data = horse.Get_HorseData();
        if (data.Type != HorseType.Pension) {
            Debug.LogError("Can only remove pension horses through this method");
            return false;
        }
        
        Debug.LogError("Log analytics");
        horsesStabled.Remove(data);
        horsesInstances.Remove(horse);
        horse.Do_SelfDestruct();
        return true;
    }
    public bool Do_SellPersonalHorse(HorseData_Stabled horse) {
        if (horse.Type != HorseType.Personal) {
            Debug.LogError("Can only sell personal horses");
            return false;
        }
        
        Debug.LogError("Log analytics");
        // The price is read before the horse is destroyed, and the money is added first.
        int value = Get_HorseSellPrice(horse);
        FinanceManager.Instance.Do_AddMoney(value, FinancialHistoryType.Inc_SellHorse);
        
        Do_DestroyHorseCompletely(horse);
        return true;
    }
    
    /// <summary>
    /// The listed price is scaled by the active horse price event and rounded, so 900 at 1.2 costs
    /// 1080. Money is only taken once placement finishes; the listing is removed only if the
    /// payment succeeds.
    /// </summary>
    public void Do_BuyHorse(HorseData_Available dataAvailable, Action<Instance_Horse> onPlaced, Action onCancelled) {
        int day_Current = TimeManager.Instance.CurrentDay;
        HorseData_Stabled data = new HorseData_Stabled(
            dataAvailable,
            day_Current,
            HorseCareProfile.Get_PersonalCareProfile()
            );
        
        float multiplier_horsePrice = EventManager.Instance.Get_ActiveEventMultiplier(EventType.PriceChange_Horses);
        int price = Mathf.RoundToInt(dataAvailable.Price * multiplier_horsePrice);
        
        Do_PlaceHorse(data, 
            price, 
            onPlaced: (instance) => {
                if (FinanceManager.Instance.Do_SubtractMoney(price, FinancialHistoryType.Exp_BuyHorse)) {
                    //Can afford this horse
                    horsesAvailable.Remove(dataAvailable);
                    onPlaced?.Invoke(instance);
                }
                else {
                    Window_Popup.Show(new LocString("Localization", "[NOMONEY]"));
                    // Placement already registered the horse, so this removes it from both lists
                    // and destroys it.
                    Do_DestroyHorseCompletely(instance);
                    onCancelled?.Invoke();
                }
            }, 
            onCancelled, forceToPlace: false);
    }
    /// <summary>
    /// Pension horses get the pension care profile and are placed for free.
    /// </summary>
    public void Do_AddPensionHorse(CustomerData customer, Action<Instance_Horse> onPlaced, Action onCancelled, bool forceToPlace) {
        int day_Current = TimeManager.Instance.CurrentDay;
        HorseData_Stabled data = new HorseData_Stabled(
            HorseType.Pension,
            TimeManager.Instance.CurrentDay,
            HorseCareProfile.Get_PensionCareProfile()
            );
            
        Do_PlaceHorse(data, 0, onPlaced, onCancelled, forceToPlace);
    }
    public void Do_PlaceHorse(HorseData_Stabled data, int price, Action<Instance_Horse> onPlaced, Action onCancelled, bool forceToPlace) {
        // Spawned at once at the spawn point; nothing is registered until HorsePlacer reports the
        // horse bought.
        Instance_Horse instance = do_Instantiate(data);
        
        //Attempt to buy
        HorsePlacer.Instance.Do_BuyHorse(
            instance, price, 
            onCancelled: () => {
                //Destroy instance
                instance.Do_SelfDestruct();
                // A cancelled placement destroys the temporary object before the caller is told.
                onCancelled?.Invoke();
            },
            onBought: () => {
                //Register as stabled
                horsesStabled.Add(data);
                horsesInstances.Add(instance);
                onPlaced?.Invoke(instance);
            }, forceToPlace
        );
    }
    
    //Horse destruction
    public bool Do_DestroyHorseInstance(ID id) {
        // Only the scene object goes; the data stays in the stabled list.
        if (!Get_Instance(id, out Instance_Horse instance)) {
            //No instance for this horse
            return false;
        }
        return Do_DestroyHorseInstance(instance);
    }
    public bool Do_DestroyHorseInstance(Instance_Horse instance) {
        if (instance == null) {
            return false;
        }
        //Destroy horse instance
        horsesInstances.Remove(instance);
        instance.Do_SelfDestruct();
        Debug.Log("Destroyed horse");
        return true;
    }
    public bool Do_DestroyHorseCompletely(ID id) {
        if (!get_HorseDataStabled(id, out HorseData_Stabled data)) {
            return false;
        }
        return Do_DestroyHorseCompletely(data);
    }
    public bool Do_DestroyHorseCompletely(Instance_Horse instance) {
        if (instance == null) {
            return false;
        }
        //Destroy horse instance and data
        HorseData_Stabled data = instance.Get_HorseData();
        horsesInstances.Remove(instance);
        horsesStabled.Remove(data);
        
        instance.Do_SelfDestruct();
        return true;
    }
    /// <summary>
    /// Tells the horse's stable to drop it from its tasks before destroying the object; the data is
    /// removed even when no object exists.
    /// </summary>
    public bool Do_DestroyHorseCompletely(HorseData_Stabled data) {
        if (data == null) {
            return false;
        }
        //Destroy horse instance and data
        if (Get_Instance(data.Get_ID(), out Instance_Horse instance)) {
            if (instance.Get_Stable(out Instance_Stable mainStable)) {
                //Remove from stable tasks
                mainStable.On_HorseWasRemoved(instance.Get_ID());
            }
            //Destroy instance
            horsesInstances.Remove(instance);
            instance.Do_SelfDestruct();
        }
        horsesStabled.Remove(data);
        return true;
    }
    
    public void Do_CheckExclemationStatus(ID id) {
        // Only horses with a scene object are checked.
        if (Get_Instance(id, out Instance_Horse instance)) {
            instance.Do_CheckExclemationStatus();
        }
    }
    public void Do_CheckExclemationStatus() {
        foreach(var horse in horsesInstances) {
            horse.Do_CheckExclemationStatus();
        }
    }
    
    /*==================================
    //  [PUBLIC] - Debug
    ==================================*/
    public void Do_AddAvailableUnicorn() {
        // Variant range (0, 1) and a price fixed at 6 × 300 = 1800, whatever the productivity
        // argument says.
        HorseData_Available horse = new HorseData_Available(
            HorseType.Personal,
            new Vector2Int(0, 1),
            4,
            TimeManager.Instance.CurrentDay,
            7,
            get_ConstantPrice(6)
        );
        horsesAvailable.Add(horse);
    }
    
    /*==================================
    //  [INTERFACE] - Syncronization
    ==================================*/
    public void On_StartOfDay(int day) {
        // Loops over a copy so the list can change during the callbacks without breaking the loop.
        foreach(HorseData_Stabled horse in horsesStabled.ToArray()) {
            horse.On_StartOfDay(day);
        }
        // Runs after the per-horse updates so care phases reflect the new day.
        do_ServiceCareCheck();
    }
    public void On_EndOfDay(int day) {
        foreach(HorseData_Stabled horse in horsesStabled.ToArray()) {
            horse.On_EndOfDay(day);
        }
        do_UpdateAvailableHorses();
    }
    
    /*==================================
    //  [PRIVATE] - Utility
    ==================================*/
    //Getters
    bool get_HorseDataStabled(ID id, out HorseData_Stabled horseData) {
        foreach (var h in horsesStabled) {
            if (h.Get_ID().Equals(id)) {
                horseData = h;
                return true;
            }
        }
        // Logs the integer value of the missing ID.
        Debug.LogError(id.Get_IntValue());
        horseData = null;
        return false;
    }
    public HorseData_Available get_NewAvailableHorse() {
        // Integer range gives 1 to 3, so the base price is 300 to 900.
        int productivity = UnityEngine.Random.Range(1, 4);
        int price = get_ConstantPrice(productivity);
        
        //Generate random price
        float scale = UnityEngine.Random.Range(0.85f, 1.15f);
        // Scaled by ±15% and then cut 20% by the discount buff; productivity 2 at scale 1.1 gives
        // 660, then 528.
        price = Mathf.RoundToInt(price * scale);
        if (UnlockManager.Instance.Get_HasBuff(BuffType.Discount_Horses)) {
            price = Mathf.RoundToInt(price * 0.8f);
        }
        
        Vector2Int variants = new Vector2Int(1, HorseManager.horseVariants);
        // The unicorn unlock lowers the bottom of the variant range from 1 to 0.
        if (UnlockManager.Instance.Get_HasUnlock(UnlockType.Horses_Unicorn)) {
            variants.x = 0;
        }
        return new HorseData_Available(HorseType.Personal, 
            variants, 
            productivity, 
            TimeManager.Instance.CurrentDay,
            UnityEngine.Random.Range(1, 5),
            price);
    }
    int get_ConstantPrice(int productivity) {
        return productivity * basePersonalHorsePrice;
    }
    
    //Methods
    bool get_Prefab(string prefabKey, out Instance_Horse prefab) {
        foreach(var p in prefabs) {
            if (p.Get_PrefabKey() == prefabKey) {
                prefab = p;
                return true;
            }
        }
        Debug.LogError(prefabKey);
        prefab = null;
        return false;
    }
    
    void do_DestroyHorses() {
        foreach (var h in horsesInstances) {
            if (h == null) {
                continue;
            }
            h.Do_SelfDestruct();
        }
        horsesInstances.Clear();
    }
    
    Instance_Horse do_Instantiate(HorseData_Stabled horseData) {
        string prefabKey = horseData.Get_PrefabKey();
        // The result is not checked; a missing key is logged and leaves the prefab null.
        get_Prefab(prefabKey, out Instance_Horse prefab);
        
        //Instantiate instance
        Instance_Horse instance = Instantiate(prefab);
        instance.Do_SetData(horseData);
        instance.transform.position = spawnPoint.position;
        instance.transform.eulerAngles = spawnPoint.eulerAngles;
        
        return instance;
    }
    
    void do_UpdateAvailableHorses() {
        int day_Current = TimeManager.Instance.CurrentDay;
        
        //Remove expired horses
        for (int i = 0; i < horsesAvailable.Count; i++) {
            HorseData_Available h = horsesAvailable[i];
            // A listing expires once more days than AvailableFor have passed; listed on day 10 for
            // 3 days, it stays on day 13 and goes on day 14.
            if (day_Current - h.AvailableSince > h.AvailableFor) {
                horsesAvailable.RemoveAt(i);
                i--;
            }
        }
        
        //Spawn new horses
        int new_count = horseVariants - horsesAvailable.Count;
        for (int i = 0; i < new_count; i++) {
            //Two in three chance to spawn a new horse
            if (UnityEngine.Random.Range(0, 3) != 1) {
                horsesAvailable.Add(get_NewAvailableHorse());
            }
        }
        
        //Always make sure there are at least 2, or we'll be softlocked
        while(horsesAvailable.Count < 2) {
            horsesAvailable.Add(get_NewAvailableHorse());
        }
    }
    
    void do_ServiceCareCheck() {
        if (LogicManager.Instance.Get_SavedFlag(serviceCareFlag)) {
            //Already played this
            return;
        }
        
        bool spawnQuest = false;
        HorseCarePhase phase = HorseCarePhase.NONE;
        // The first owned horse whose dentist, hoof smith or deworming timer is in NeedsAttention,
        // Overdue or Neglected ends the search.
        foreach(HorseData_Stabled h in horsesStabled) {
            if (h.Get_TimerState(HorseCareType.Dentist, out phase, out GameTime t)) {
                if (phase == HorseCarePhase.NeedsAttention || phase == HorseCarePhase.Overdue || phase == HorseCarePhase.Neglected) {
                    spawnQuest = true;
                    break;
                }
            }
            if (h.Get_TimerState(HorseCareType.HoofSmith, out phase, out GameTime t2)) {
                if (phase == HorseCarePhase.NeedsAttention || phase == HorseCarePhase.Overdue || phase == HorseCarePhase.Neglected) {
                    spawnQuest = true;
                    break;
                }
            }
            if (h.Get_TimerState(HorseCareType.Deworming, out phase, out GameTime t3)) {
                if (phase == HorseCarePhase.NeedsAttention || phase == HorseCarePhase.Overdue || phase == HorseCarePhase.Neglected) {
                    spawnQuest = true;
                    break;
                }
            }
        }
        
        if (!spawnQuest) {
            return;
        }
        QuestManager.Instance.Do_AddTriggerableQuest("quest_servicecare");
        // Saving the flag stops the quest from being added again on later days.
        LogicManager.Instance.Do_SaveFlag(serviceCareFlag, true);
    }
    
    //Syncronization
    void on_MinuteStep() {
        // Loops over a copy, as in the daily hooks.
        foreach(HorseData_Stabled horse in horsesStabled.ToArray()) {
            horse.On_MinuteStep();
        }
    }
}
}
