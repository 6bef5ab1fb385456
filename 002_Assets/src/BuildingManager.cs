/*
 * Tracks the game's buildings through the instances collection inherited from SingletonManager and
 * answers queries over it: lookups and counts by type ID, runtime type or database stage, summed
 * value and appeal, and pooled storage, paddock, stable and manure figures. Storage and manure
 * changes choose storages in a sorted order; subtraction and manure addition plan every amount
 * before applying any, while resource addition fills storages as it goes. Saving writes the
 * manager's own data under dataKey followed by one "building" entry per building, and loading
 * destroys current instances before rebuilding from those entries. Day events go to a snapshot of
 * the instances, and upgrades play as a camera-led sequence that rebuilds each finished building
 * from its own written record.
 */
using MiriNor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELTAVEL
{
    /// <summary>
    /// Both day hooks are implemented here so that every building receives each start-of-day and
    /// end-of-day call through this manager.
    /// </summary>
    public class BuildingManager : SingletonManager<BuildingManager, Instance_Building>, IEndOfDay, IStartOfDay
    {
        /// <summary>
        /// Key under which ReadWriteUtility stores this manager's own fields, kept separate from
        /// the per-building "building" entries.
        /// </summary>
        public const string dataKey = "buildingmanager";
        public const string underConstructionPrefabKey = "under_construction";

        /// <summary>
        /// Persisted counter saved under its own key; in this class it is raised only by
        /// Do_LogBuildingPainted and read only by Get_BuildingsPaintedCount.
        /// </summary>
        private SavableInt buildingsPaintedCount = new SavableInt("buildings_painted_count");

        /// <summary>
        /// A building must both match the type ID and be a T. When none match, the method returns
        /// false and buildings is an empty set, not null.
        /// </summary>
        public bool Get_Buildings<T>(string typeID, out IEnumerable<T> buildings) where T : Instance_Building
        {
            HashSet<T> allBuildings = new HashSet<T>();
            foreach (var building in instances)
            {
                if (building.TypeID != typeID) continue;
                if (building is T t) allBuildings.Add(t);
            }
            buildings = allBuildings;
            return buildings.Count() != 0;
        }

        /// <summary>
        /// Matches on the exact runtime type through GetType, so subclasses of a listed type are
        /// left out, unlike the generic overloads, which test with is. With no types passed, the
        /// result is always false.
        /// </summary>
        public bool Get_Buildings(out IEnumerable<Instance_Building> buildings, params Type[] types)
        {
            HashSet<Instance_Building> allBuildings = new HashSet<Instance_Building>();
            List<Type> typeList = types.ToList();
            foreach (var building in instances)
            {
                if (typeList.Contains(building.GetType()))
                {
                    allBuildings.Add(building);
                }
            }
            buildings = allBuildings;
            return allBuildings.Count != 0;
        }

        /// <summary>
        /// Uses an is test, so buildings of any subclass of T are included.
        /// </summary>
        public bool Get_Buildings<T>(out IEnumerable<T> buildings) where T : Instance_Building
        {
            HashSet<T> allBuildings = new HashSet<T>();
            foreach (var building in instances)
            {
                if (building is T t) allBuildings.Add(t);
            }
            buildings = allBuildings;
            return buildings.Count() != 0;
        }
        /// <summary>
        /// The bool result is dropped, and the returned set is never null, only possibly empty.
        /// </summary>
        public IEnumerable<T> Get_Buildings<T>() where T : Instance_Building
        {
            Get_Buildings(out IEnumerable<T> buildings);
            return buildings;
        }
        /// <summary>
        /// Returns the first match in the enumeration order of instances; on no match the out value
        /// is null.
        /// </summary>
        public bool Get_FirstBuilding<T>(out T building) where T : Instance_Building
        {
            foreach (var b in instances)
            {
                if (b is T t)
                {
                    building = t;
                    return true;
                }
            }
            building = null;
            return false;
        }

        public int Get_BuildingCount()
        {
            return instances.Count;
        }
        /// <summary>
        /// Counts buildings whose TypeID is any of the given IDs; with no IDs the count is 0. A
        /// call with a single string binds to the string overload below rather than here.
        /// </summary>
        public int Get_BuildingCount(params string[] typeIDs)
        {
            int count = 0;
            foreach (var building in instances)
            {
                if (typeIDs.Contains(building.TypeID)) count++;
            }
            return count;
        }
        /// <summary>
        /// Does one BuildingDatabase lookup per building and compares that entry's stage field, so
        /// the cost grows with the building count.
        /// </summary>
        public int Get_BuildingCount(int stage)
        {
            int count = 0;
            foreach ( var building in instances)
            {
                if (BuildingDatabase.Get_Entry(building.TypeID).stage == stage) count++;
            }
            return count;
        }
        /// <summary>
        /// T is unconstrained, so an interface or any base type can be counted, not only building
        /// classes.
        /// </summary>
        public int Get_BuildingCount<T>()
        {
            int count = 0;
            foreach (var building in instances)
            {
                if (building is T) count++;
            }
            return count;
        }
        public int Get_BuildingCount(string typeID)
        {
            // Delegates the match to Get_CustomCount with a TypeID predicate.
            return Get_CustomCount((Instance_Building building) => building.TypeID == typeID);
        }
        public int Get_BuildingsPaintedCount()
        {
            return buildingsPaintedCount.value;
        }

        /// <summary>
        /// Builds a fresh record with a new ID from IDGenerator and sends it through
        /// do_Instantiate, the same path loading uses, so a new building starts exactly as a saved
        /// one with these four values would.
        /// </summary>
        public Instance_Building Get_NewBuilding(string typeID, int buildTime, string buildType)
        {
            SaveFileData saveData = new SaveFileData("building",
                new SaveFileValue("id", MiriNor.SingletonCreator<IDGenerator>.Instance.Get_NewID()),
                new SaveFileValue("type", typeID),
                new SaveFileValue("buildtime", buildTime),
                new SaveFileValue("buildtype", buildType)
                );
            return do_Instantiate(saveData);
        }
        /// <summary>
        /// The upgrade routine calls this to recreate a building from the data it has just written.
        /// </summary>
        public Instance_Building Get_NewBuilding(SaveFileData saveData)
        {
           return do_Instantiate(saveData);
        }

        /// <summary>
        /// Counts buildings per type first so each type's database value is looked up once and
        /// multiplied. For example, three buildings of a type worth 50 and one worth 200 give 3*50
        /// + 1*200 = 350.
        /// </summary>
        public int Get_TotalValue()
        {
            Dictionary<string, int> amountPerType = new Dictionary<string, int>();
            foreach ( var building in instances) 
            {
                if (!amountPerType.ContainsKey(building.TypeID)) amountPerType.Add(building.TypeID, 0);
                amountPerType[building.TypeID]++;
            }
            int total = 0;
            foreach ( var entry in amountPerType )
            {
                total += BuildingDatabase.Get_Entry(entry.Key).value * entry.Value;
            }
            return total;
        }
        /// <summary>
        /// Adds each building's database appeal, one lookup per building; with no buildings the
        /// result is 0.
        /// </summary>
        public int Get_Appeal()
        {
            int appeal = 0;
            foreach (var building in instances)
            {
                appeal += BuildingDatabase.Get_Entry(building.TypeID).appeal;
            }
            return appeal;
        }
        #region GridApplication

        /// <summary>
        /// Reads size and grid transforms from the prefab's Movement component rather than from a
        /// placed instance, so a footprint is available for a type before any building of it
        /// exists.
        /// </summary>
        public IEnumerable<GridAreaTransform> Get_PrefabGridAreaTransforms(string prefabKey, out Vector2Int size)
        {
            get_Prefab(prefabKey, out Instance_Building b);
            size = b.Movement.Get_Size();
            return b.Movement.Get_GridAreaTransforms();
        }
        #endregion
        #region IReadWrite
        /// <summary>
        /// Existing instances are destroyed first so a load replaces the current buildings instead
        /// of adding to them. The manager's own data is then read, and each "building" entry is
        /// instantiated.
        /// </summary>
        public void Do_ReadData(SaveFile saveFile)
        {
            do_DestroyInstances();
            ReadWriteUtility.Do_ReadData(dataKey, this, saveFile);
            foreach (var saveData in saveFile.Get_AllSaveData("building"))
            {
                do_Instantiate(saveData);
            }
        }

        /// <summary>
        /// A building is saved only when its own Do_WriteData reports success. All entries go under
        /// the same "building" key that Do_ReadData reads back.
        /// </summary>
        public void Do_WriteData(SaveFile saveFile)
        {
            ReadWriteUtility.Do_WriteData(dataKey, this, saveFile);
            HashSet<SaveFileData> datas = new HashSet<SaveFileData>();
            foreach (var building in instances)
            {
                if (building.Do_WriteData(out SaveFileData data)) datas.Add(data);
            }
            saveFile.Do_AddData("building", datas);
        }
        #endregion

        /// <summary>
        /// Every building is added to the mask except those in toExclude, which Contains compares
        /// against each building.
        /// </summary>
        public void Do_UpdateGridMask(GridMask gridMask, params GridObject[] toExclude)
        {
           foreach (Instance_Building building in instances)
            {
                if (!toExclude.Contains(building))
                    gridMask.Do_AddGridObject(building);
            }
        }

        public void Do_LogBuildingPainted()
        {
            buildingsPaintedCount.value += 1;
        }

        /// <summary>
        /// Only buildings whose BuildTimeLeft is exactly 0 are collected. If there are none, the
        /// method returns before the routine takes any input or pause tokens.
        /// </summary>
        public async Awaitable Do_UpgradeCheck()
        {
            HashSet<Instance_Building> buildingsToUpgrade = new HashSet<Instance_Building>();
            foreach ( Instance_Building b in instances )
            {
                if (b.BuildTimeLeft != 0) continue;
                buildingsToUpgrade.Add(b);
            }
            if (buildingsToUpgrade.Count == 0) return;
            await routine_BuildingUpgrades(buildingsToUpgrade);
        }
        #region IStartEndOfDay
        public void On_StartOfDay(int day)
        {
           // The loop runs over a copy, so a callback that changes the instance collection does
           // not break the iteration.
           foreach ( var b in instances.ToArray()) b.On_StartOfDay(day);
        }

        public void On_EndOfDay(int day)
        {
            foreach (var b in instances.ToArray()) b.On_EndOfDay(day);
        }
        #endregion
        #region SingletonManager Prefab
        protected override string get_PrefabKey(SaveFileData saveData)
        {
            // The prefab is chosen by the record's "type" value, and a record without one yields
            // the empty string as the key.
            return saveData.Get_Value("type", "");
        }
        #endregion

        #region Storage
        /// <summary>
        /// Sums the stored amount and maximum capacity of the storages whose StoredType equals the
        /// requested type.
        /// </summary>
        public void Get_StorageNumbers(StorageType type, out int count, out int capacity)
        {
            Get_Buildings(out IEnumerable<Instance_Storage> storages);
            count = 0;  
            capacity = 0;
            foreach( var s in storages)
            {
                if (s.StoredType != type) continue;
                count += s.StoredAmount;
                capacity += s.Get_MaxCapacity();
            }
        }

        // FOR LEGACY
        public void Get_StorageNumbers(out int hayCount, out int hayCapacity, out int strawCount, out int strawCapacity)
        {
            Get_Buildings(out IEnumerable<Instance_Storage> storages);
            hayCount = 0;
            strawCount = 0;
            hayCapacity = 0;
            strawCapacity = 0;
            foreach (var s in storages)
            {
                // A storage marked NONE that still holds an amount is passed to Do_FixStorage
                // before being classified; one that holds nothing is skipped. After the fix, it
                // counts toward hay or straw only if its type became one of them.
                if (s.StoredType == StorageType.NONE)
                {
                    if (s.StoredAmount == 0) continue;
                    s.Do_FixStorage();
                }
                if (s.StoredType == StorageType.Hay)
                {
                    hayCount += s.StoredAmount;
                    hayCapacity += s.Get_MaxCapacity();
                }
                else if (s.StoredType == StorageType.Straw)
                {
                    strawCount += s.StoredAmount;
                    strawCapacity += s.Get_MaxCapacity();
                }
            }
        }

        public int Get_StorageCapacity()
        {
            // Sums the maximum capacity of every storage, whatever its type or fill level.
            Get_Buildings(out IEnumerable<Instance_Storage> storages);
            int totalCapacity = 0;
            foreach (var s in storages)
            {
                totalCapacity += s.Get_MaxCapacity();
            }
            return totalCapacity;
        }

        /// <summary>
        /// Only storages whose type matches exactly are returned; unlike Get_SortedStorage, empty
        /// storages of other types are left out.
        /// </summary>
        public IEnumerable<Instance_Storage> Get_Storages(StorageType type)
        {
            HashSet<Instance_Storage> storages = new HashSet<Instance_Storage>();
            foreach (var b in instances)
            {
                if (b is not Instance_Storage s || s.StoredType != type) continue;
                storages.Add(s);
            }
            return storages;
        }
        /// <summary>
        /// Keeps storages of the requested type plus every empty storage of any other type, sorted
        /// ascending by stored amount. For example, amounts 30, 0 and 10 come out as 0, 10, 30, so
        /// empty storages come first.
        /// </summary>
        public IEnumerable<Instance_Storage> Get_SortedStorage(StorageType type)
        {
            IEnumerable<Instance_Storage> allStorages = Get_Buildings<Instance_Storage>();
            List<Instance_Storage> sortedStorages = new List<Instance_Storage>();
            foreach (Instance_Storage s in allStorages)
            {
                if (s.StoredType == type)
                {
                    sortedStorages.Add(s);
                }
                else if (s.StoredAmount == 0) 
                {
                    sortedStorages.Add(s);
                }
            }
            sortedStorages.Sort((Instance_Storage a, Instance_Storage b) => a.StoredAmount - b.StoredAmount);
            return sortedStorages;
        }
        /// <summary>
        /// Subtracts each matching storage's remaining room from amount and returns true as soon as
        /// the room covers it. Empty storages of another type are not counted as room, and with no
        /// storage of the type the result is false even for 0.
        /// </summary>
        public bool Get_CanStoreResources(StorageType type, int amount)
        {
            var storage = Get_Buildings<Instance_Storage>();
            foreach (Instance_Storage s in storage)
            {
                if (s.StoredType != type) continue;
                amount -= s.CapacityLeft;
                if (amount <= 0) return true;
            }
            return false;
        }

        /// <summary>
        /// Plans first, then applies: storages are drained from least to most filled, and nothing
        /// changes until the whole amount is covered, so a shortfall returns false with every
        /// storage untouched. For example, taking 25 from storages holding 10 and 20 takes 10, then
        /// 15. Amounts of 0 or less succeed without any change.
        /// </summary>
        public bool Do_SubtractResources(int amount, StorageType type)
        {
            if (amount <= 0) return true;
            List<(Instance_Storage, int)> subtractPerStorage = new List<(Instance_Storage, int)>();
            var sortedStorage = Get_SortedStorage(type);
            int checkAmount = amount;
            foreach (Instance_Storage s in sortedStorage)
            {
                // Empty storages are skipped here, including the empty other-typed ones that
                // Get_SortedStorage adds.
                if (s.StoredAmount == 0) continue;
                if (s.StoredAmount >= amount)
                {
                    subtractPerStorage.Add((s, amount));
                    amount = 0;
                    break;
                }
                subtractPerStorage.Add((s, s.StoredAmount));
                amount -= s.StoredAmount;
            }
            if (amount > 0) return false;
            foreach (var sAndAmount in subtractPerStorage)
            {
                sAndAmount.Item1.Do_SubtractResource(sAndAmount.Item2);
            }

            // ResourceUI is notified only on the path where the subtraction has been applied.
            Singleton<ResourceUI>.Instance.On_ResourceUpdated(type);

            return true;
        }

        /// <summary>
        /// The first pass uses Get_SortedStorage(type), which already includes empty storages of
        /// other types. The second pass offers the leftover to the storages listed for NONE.
        /// Amounts added in either pass stay in place even when the method finally returns false.
        /// </summary>
        public bool Do_AddResources(int amount, StorageType type)
        {
            if (amount <= 0) return false;
            if (type == StorageType.NONE) return false;
            var sortedStorage = Get_SortedStorage(type);
            // The out argument overwrites amount with the leftover, so the second pass only tries
            // to place what did not fit in the first.
            if (do_AddResources(sortedStorage, amount, type, out amount)) return true;
            sortedStorage = Get_SortedStorage(StorageType.NONE);
            if (do_AddResources(sortedStorage, amount, type, out amount)) return true;
            Debug.Log("FOUND NO STORAGE(S) TO ADD TO");
            return false;
        }
        /// <summary>
        /// Fills each storage in the given order up to its remaining room and reports what did not
        /// fit. For example, 40 into storages with room 15 and 30 adds 15 and then 25, leaving 0.
        /// </summary>
        private bool do_AddResources(IEnumerable<Instance_Storage> sortedStorage, int amount, StorageType type, out int leftOver)
        {
            foreach (var s in sortedStorage)
            {
                if (s.CapacityLeft == 0) continue;
                int amountToAdd = Mathf.Min(s.CapacityLeft, amount);
                amount -= amountToAdd;
                s.Do_AddResource(amountToAdd);
                if (amount == 0) break;  
            }
            leftOver = amount;
            return leftOver == 0;
        }
        #endregion

        #region Paddocks
        public int Get_PaddockCapacity()
        {
            Get_Buildings(out IEnumerable<Instance_Paddock> paddocks);
            int totalCapacity = 0;
            foreach(var p in paddocks)
            {
                // Sums the maximum horse count of every paddock, regardless of how many horses are
                // in it.
                totalCapacity += p.Get_MaxHorseCount();
            }
            return totalCapacity;
        }

        /// <summary>
        /// Returns the first paddock with room in the set's enumeration order, or null and false
        /// when all are full or there are none.
        /// </summary>
        public bool Get_HasEmptyPaddockSpot(out Instance_Paddock paddock)
        {
            Get_Buildings(out IEnumerable<Instance_Paddock> paddocks);
            foreach(var p in paddocks)
            {
                if (!p.Get_HasRoom()) continue;
                paddock = p;
                return true;
            }
            paddock = null;
            return false;
        }
        #endregion
        #region Stables
        public int Get_StableCapacity()
        {
            Get_Buildings(out IEnumerable<Instance_Stable> stables);
            int totalCapacity = 0;
            foreach(var s in stables)
            {
                totalCapacity += s.Get_MaxHorseCount();
            }
            return totalCapacity;
        }
        /// <summary>
        /// Finds the stable whose Get_Horse reports the horse; the horse it returns is not used.
        /// </summary>
        public bool Get_StableOfHorse(ID horseID, out Instance_Stable stable)
        {
            Get_Buildings(out IEnumerable<Instance_Stable> stables);
            foreach( var s in stables)
            {
                if (!s.Get_Horse(horseID, out Instance_Horse horse)) continue;
                stable = s;
                return true;
            }
            stable = null;
            return false;
        }
        /// <summary>
        /// Free slots are each stable's maximum minus its current horse count, summed over all
        /// stables.
        /// </summary>
        public int Get_AvailableHorseCapacity()
        {
            int totalCapacity = 0;
            Get_Buildings(out IEnumerable<Instance_Stable> stables);
            foreach (var s in stables)
            {
                totalCapacity += s.Get_MaxHorseCount() - s.Get_HorseCount();
            }
            return totalCapacity;
        }
        #endregion

        #region Manure
        /// <summary>
        /// Sorted in descending order of stored amount, so Do_AddManure fills the fullest manure
        /// storage first.
        /// </summary>
        public IEnumerable<Instance_ManureStorage> Get_SortedManureStorage()
        {
            List<Instance_ManureStorage> sortedStorage = new List<Instance_ManureStorage>();
            foreach (Instance_Building b in instances)
            {
                if (b is not Instance_ManureStorage m) continue;
                sortedStorage.Add(m);
            }
            sortedStorage.Sort((Instance_ManureStorage a, Instance_ManureStorage b) => b.StoredAmount - a.StoredAmount);
            return sortedStorage;
        }
        public int Get_ManureCount()
        {
            int count = 0;
            foreach(var b in instances)
            {
                if (b is not Instance_ManureStorage m) continue;
                count += m.StoredAmount;
            }
            return count;
        }
        /// <summary>
        /// Plans the split before applying it. The part that fits is added and true is returned
        /// even if some of the amount is left over; for example, 30 into storages with room 20 and
        /// 5 adds 20 and 5 and leaves 5 unplaced. Amounts of 0 or less succeed without any change.
        /// </summary>
        public bool Do_AddManure(int amount)
        {
            if (amount <= 0) return true;
            List<(Instance_ManureStorage, int)> addPerStorage = new List<(Instance_ManureStorage, int)>();
            var sortedStorage = Get_SortedManureStorage();
            int checkAmount = amount;
            foreach (Instance_ManureStorage s in sortedStorage)
            {
                if (s.CapacityLeft == 0) continue;
                if (s.CapacityLeft >= amount)
                {
                    addPerStorage.Add((s, amount));
                    amount = 0;
                    break;
                }
                addPerStorage.Add((s, s.CapacityLeft));
                amount -= s.CapacityLeft;
            }
            // The method fails only when no storage took anything, which happens when the
            // remaining amount still equals the original.
            if (amount == checkAmount) return false;
            foreach (var sAndAmount in addPerStorage)
            {
                sAndAmount.Item1.Do_AddToStorage(sAndAmount.Item2);
            }
            return true;
        }
        #endregion
        #region Shed
        /// <summary>
        /// Takes the highest stage among the sheds' data entries; with no sheds the result is 0.
        /// </summary>
        public int Get_HighestShedStage()
        {
            int stage = 0;
            var sheds = Get_Buildings<Instance_Shed>();
            foreach( var shed in sheds)
            {
                var data = shed.Get_DataEntry();
                if (data.stage > stage) stage = data.stage;
            }
            return stage;
        }
        #endregion

        #region Mail
        /// <summary>
        /// Passes the unread-mail check on to each mailbox building.
        /// </summary>
        public void Do_CheckUnreadMail()
        {
            var mailboxes = Get_Buildings<Instance_Mailbox>();
            foreach (var mb in mailboxes)
            {
                mb.Do_CheckUnreadMail();
            }
        }
        #endregion
        /// <summary>
        /// Holds an input-disable token and a time-pause token for the whole sequence and returns
        /// both at the end. One callback flag alternates for each building: the camera arrival sets
        /// it true, the despawn clears it, and the spawn sets it true again, so each wait loop
        /// depends on the previous phase having left the flag in the opposite state.
        /// </summary>
        private async Awaitable routine_BuildingUpgrades(IEnumerable<Instance_Building> buildingsToUpgrade)
        {
            ActionToken input = null;
            ActionToken time = null;
            Singleton<InputManager>.Instance.disableInput.Do_RefreshToken(ref input);
            Singleton<TimeManager>.Instance.pauseTokenKeeper.Do_RefreshToken(ref time);
            foreach ( var b in buildingsToUpgrade)
            {
                bool callback = false;
                Singleton<CameraControls>.Instance.Do_LookAtTransform(b.Movement.Get_MiddlePoint(), zoomPercentage: 0.5f, timeMultiplier: 0.7f, reachedTransformCallback: () => callback = true);
                while (!callback) await Awaitable.NextFrameAsync();
                b.Do_DespawnAnimation(() => callback = false);
                while (callback) await Awaitable.NextFrameAsync();
                // The old building is hidden rather than destroyed here, because its data is still
                // needed after the pause.
                b.gameObject.SetActive(false);
                await Awaitable.WaitForSecondsAsync(0.5f);

                // The upgrade is finished before the data is written, so the recreated instance is
                // built from the upgraded record, with its prefab chosen by that record's type
                // value.
                b.Do_FinishUpgrading();
                // The success value of the write is not checked before the old instance is
                // destroyed.
                b.Do_WriteData(out SaveFileData saveData);
                Do_DestroyInstance(b);
                var building = Get_NewBuilding(saveData);
                building.Do_SpawnAnimation(() => callback = true);
                while (!callback) await Awaitable.NextFrameAsync();
                await Awaitable.WaitForSecondsAsync(0.5f);
            }
            input.Do_Return();
            time.Do_Return();
        }
    }
}
