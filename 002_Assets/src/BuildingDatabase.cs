/*
 * Holds a fixed, in-memory catalogue of building definitions and answers queries about it: lookup
 * by typeID, which entries a player may see or build, and what building or upgrading costs.
 * Visibility and buildability are both gated by a shed stage passed in by the caller, and
 * buildability also asks the UnlockManager singleton. Upgrade chains are stored as upgradeFrom and
 * upgradeTo typeID strings on each entry, and every chain or cost query resolves them through
 * Get_Entry's linear search. All state is the static array, which no shown method writes to.
 */
using System.Collections.Generic;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public static class BuildingDatabase
    {
        /// <summary>
        /// Array order is the order that every list query returns entries in. Get_Entry matches
        /// typeIDs exactly and returns the first match, so a duplicate typeID would hide the later
        /// entry. Upgrade links are resolved through Get_Entry as typeID strings, so renaming an
        /// entry means updating the links in its neighbours too.
        /// </summary>
        private static BuildingDataEntry[] dataEntries = new BuildingDataEntry[]
        {
            new BuildingDataEntry(new LocString("Localization_Buildings", "[BOARD_NAME]"), "TEST", 
                new Vector2Int(1, 3), 50),
            new BuildingDataEntry(new LocString("Localization_Buildings", "[BOARD_NAME]"), "board", 
                new Vector2Int(1, 2), 50),
            new BuildingDataEntry(new LocString("Localization_Buildings", "[MAILBOX_NAME]"), "mailbox", 
                new Vector2Int(1, 1), 25),
            new BuildingDataEntry(new LocString("Localization_Buildings", "[HOUSE_NAME]"), "house", 
                new Vector2Int(8, 6), 100000),
            
            // Sheds
            
            new BuildingDataEntry(new LocString("Localization_Buildings", "[SHED_NAME]"), "shed_0", 0,
                new Vector2Int(5, 4), 75000, false, UnlockType.NONE,
                new LocString("Localization_Buildings", "[SHED_DESCRIPTION_0]"), 0, "", "shed_1", 0, 4, 2),
            new BuildingDataEntry(new LocString("Localization_Buildings", "[SHED_NAME]"), "shed_1", 1,
                new Vector2Int(5, 4), 97500, true, UnlockType.NONE,
                new LocString("Localization_Buildings", "[SHED_DESCRIPTION_1]"), 2, "shed_0", "shed_2", 20, 3, 2),
            new BuildingDataEntry(new LocString("Localization_Buildings", "[SHED_NAME]"), "shed_2", 2,
                new Vector2Int(5, 4), 123750, true, UnlockType.NONE,
                new LocString("Localization_Buildings", "[SHED_DESCRIPTION_2]"), 2, "shed_1", "", 50, 1, 3),
            
            // Storage
            
            new BuildingDataEntry(new LocString("Localization_Buildings", "[STORAGE_NAME]"), "storage_0", 0,
                new Vector2Int(4, 4), 10000, true, UnlockType.Buildings_Storage,
                new LocString("Localization_Buildings", "[STORAGE_DESCRIPTION_0]"), 1, "", "storage_1", 0, 0, 0),
            new BuildingDataEntry(new LocString("Localization_Buildings", "[STORAGE_NAME]"), "storage_1", 1,
                new Vector2Int(4, 4), 20000, true, UnlockType.Buildings_Storage,
                new LocString("Localization_Buildings", "[STORAGE_DESCRIPTION_1]"), 1, "storage_0", "storage_2", 10, 0, 1),
            new BuildingDataEntry(new LocString("Localization_Buildings", "[STORAGE_NAME]"), "storage_2", 2,
                new Vector2Int(4, 4), 50000, true, UnlockType.Buildings_Storage,
                new LocString("Localization_Buildings", "[STORAGE_DESCRIPTION_2]"), 1, "storage_1", "", 25, 0, 4),
            
            // Manure
            
            new BuildingDataEntry(new LocString("Localization_Buildings", "[MANURE_NAME]"), "manure_0", 0,
                new Vector2Int(5, 6), 20000, true, UnlockType.Buildings_ManureStorage,
                new LocString("Localization_Buildings", "[MANURE_DESCRIPTION_0]"), 1, "", "manure_1", 0, 0, 0),
            new BuildingDataEntry(new LocString("Localization_Buildings", "[MANURE_NAME]"), "manure_1", 1,
                new Vector2Int(5, 6), 30000, true, UnlockType.Buildings_ManureStorage,
                new LocString("Localization_Buildings", "[MANURE_DESCRIPTION_1]"), 1, "manure_0", "manure_2", 10, 0, 1),
            new BuildingDataEntry(new LocString("Localization_Buildings", "[MANURE_NAME]"), "manure_2", 2,
                new Vector2Int(5, 6), 60000, true, UnlockType.Buildings_ManureStorage,
                new LocString("Localization_Buildings", "[MANURE_DESCRIPTION_2]"), 1, "manure_1", "", 25, 0, 4),
            
            // Stables
            
            new BuildingDataEntry(new LocString("Localization_Buildings", "[STABLE_SMALL_NAME]"), "stable_small_0", 0,
                new Vector2Int(12, 6), 125000, true, UnlockType.Buildings_StableSmall,
                new LocString("Localization_Buildings", "[STABLE_SMALL_DESCRIPTION_0]"), 1, "", "stable_small_1", 5, 15, 5),
            new BuildingDataEntry(new LocString("Localization_Buildings", "[STABLE_SMALL_NAME]"), "stable_small_1", 1,
                new Vector2Int(12, 6), 162500, true, UnlockType.Buildings_StableSmall,
                new LocString("Localization_Buildings", "[STABLE_SMALL_DESCRIPTION_1]"), 2, "stable_small_0", "stable_small_2", 15, 10, 8),
            new BuildingDataEntry(new LocString("Localization_Buildings", "[STABLE_SMALL_NAME]"), "stable_small_2", 2,
                new Vector2Int(12, 6), 206250, true, UnlockType.Buildings_StableSmall,
                new LocString("Localization_Buildings", "[STABLE_SMALL_DESCRIPTION_2]"), 2, "stable_small_1", "", 40, 5, 10),
            
            new BuildingDataEntry(new LocString("Localization_Buildings", "[STABLE_BIG_NAME]"), "stable_big_0", 0,
                new Vector2Int(15, 10), 200000, true, UnlockType.Buildings_StableBig,
                new LocString("Localization_Buildings", "[STABLE_BIG_DESCRIPTION_0]"), 2, "", "stable_big_1", 15, 25, 10),
            new BuildingDataEntry(new LocString("Localization_Buildings", "[STABLE_BIG_NAME]"), "stable_big_1", 1,
                new Vector2Int(15, 10), 260000, true, UnlockType.Buildings_StableBig,
                new LocString("Localization_Buildings", "[STABLE_BIG_DESCRIPTION_1]"),3, "stable_big_0", "stable_big_2", 45, 15, 15),
            new BuildingDataEntry(new LocString("Localization_Buildings", "[STABLE_BIG_NAME]"), "stable_big_2", 2,
                new Vector2Int(15, 10), 330000, true, UnlockType.Buildings_StableBig,
                new LocString("Localization_Buildings", "[STABLE_BIG_DESCRIPTION_2]"), 3, "stable_big_1", "", 120, 5, 20),
            
            // Paddocks
            
            new BuildingDataEntry(new LocString("Localization_Buildings", "[PADDOCK_SMALL_NAME]"), "paddock_small_0", 0,
                new Vector2Int(6, 6), 3000, true, UnlockType.Buildings_PaddockSmall,
                new LocString("Localization_Buildings", "[PADDOCK_SMALL_DESCRIPTION_0]"), 1, "", "paddock_small_1", 0, 0, 1),
            new BuildingDataEntry(new LocString("Localization_Buildings", "[PADDOCK_SMALL_NAME]"), "paddock_small_1", 1,
                new Vector2Int(6, 6), 3900, true, UnlockType.Buildings_PaddockSmall,
                new LocString("Localization_Buildings", "[PADDOCK_SMALL_DESCRIPTION_1]"), 1, "paddock_small_0", "paddock_small_2", 10, 0, 1),
            new BuildingDataEntry(new LocString("Localization_Buildings", "[PADDOCK_SMALL_NAME]"), "paddock_small_2", 2,
                new Vector2Int(6, 6), 4950, true, UnlockType.Buildings_PaddockSmall,
                new LocString("Localization_Buildings", "[PADDOCK_SMALL_DESCRIPTION_2]"), 1, "paddock_small_1", "", 30, 0, 1),
            
            new BuildingDataEntry(new LocString("Localization_Buildings", "[PADDOCK_BIG_NAME]"), "paddock_big_0", 0,
                new Vector2Int(12, 6), 5000, true, UnlockType.Buildings_PaddockBig,
                new LocString("Localization_Buildings", "[PADDOCK_BIG_DESCRIPTION_0]"), 2, "", "paddock_big_1", 0, 0, 2),
            new BuildingDataEntry(new LocString("Localization_Buildings", "[PADDOCK_BIG_NAME]"), "paddock_big_1", 1,
                new Vector2Int(12, 6), 6500,true, UnlockType.Buildings_PaddockBig,
                new LocString("Localization_Buildings", "[PADDOCK_BIG_DESCRIPTION_1]"),2, "paddock_big_0", "paddock_big_2", 20, 0, 2),
            new BuildingDataEntry(new LocString("Localization_Buildings", "[PADDOCK_BIG_NAME]"), "paddock_big_2", 2,
                new Vector2Int(12, 6), 8250, true, UnlockType.Buildings_PaddockBig,
                new LocString("Localization_Buildings", "[PADDOCK_BIG_DESCRIPTION_2]"), 2, "paddock_big_1", "", 60, 0, 2),
            
            // Fields
            
            new BuildingDataEntry(new LocString("Localization_Buildings", "[FIELD_NAME]"), "field_0", 0,
                new Vector2Int(20, 14), 20000, true, UnlockType.Buildings_Fields,
                new LocString("Localization_Buildings", "[FIELD_DESCRIPTION_0]"), 2, "", "field_1", 0, 0, 3),
            new BuildingDataEntry(new LocString("Localization_Buildings", "[FIELD_NAME]"), "field_1", 1,
                new Vector2Int(20, 14), 26000, true, UnlockType.Buildings_Fields,
                new LocString("Localization_Buildings", "[FIELD_DESCRIPTION_1]"), 2, "field_0", "field_2", 30, 0, 3),
            new BuildingDataEntry(new LocString("Localization_Buildings", "[FIELD_NAME]"), "field_2", 2,
                new Vector2Int(20, 14), 33000, true, UnlockType.Buildings_Fields,
                new LocString("Localization_Buildings", "[FIELD_DESCRIPTION_2]"), 2, "field_1", "", 90, 0, 3),
            
            // Other
            
            new BuildingDataEntry(new LocString("Localization_Buildings", "[WINDMILL_NAME]"), "windmill", 0,
                new Vector2Int(4, 4), 10000, true, UnlockType.Buildings_Windmill,
                new LocString("Localization_Buildings", "[WINDMILL_DESCRIPTION]"), 3, "", "", 0, -120, 10),
            
            // Decorations
            
            new BuildingDataEntry(new LocString("Localization_Buildings", "[STATUE_BRONZE_NAME]"), "deco_statue_horse_bronze", 0,
                new Vector2Int(1, 2), 10000, false, UnlockType.Decoration_Statues,
                new LocString("Localization_Buildings", "[STATUE_DESCRIPTION]"), -1, "", "", 50, 0, 0),
            new BuildingDataEntry(new LocString("Localization_Buildings", "[STATUE_SILVER_NAME]"), "deco_statue_horse_silver", 0,
                new Vector2Int(1, 2), 20000, false, UnlockType.Decoration_Statues,
                new LocString("Localization_Buildings", "[STATUE_DESCRIPTION]"), -1, "", "", 100, 0, 0),
            new BuildingDataEntry(new LocString("Localization_Buildings", "[STATUE_GOLD_NAME]"), "deco_statue_horse_gold", 0,
                new Vector2Int(1, 2), 30000, false, UnlockType.Decoration_Statues,
                new LocString("Localization_Buildings", "[STATUE_DESCRIPTION]"), -1, "", "", 150, 0, 0),
            new BuildingDataEntry(new LocString("Localization_Buildings", "[STATUE_STONE_NAME]"), "deco_statue_horse_stone", 0,
                new Vector2Int(1, 2), 5000, true, UnlockType.Decoration_Statues,
                new LocString("Localization_Buildings", "[STATUE_DESCRIPTION]"), -1, "", "", 20, 0, 0),
            new BuildingDataEntry(new LocString("Localization_Buildings", "[STATUE_GLASS_NAME]"), "deco_statue_horse_glass", 0,
                new Vector2Int(1, 2), 20000, true, UnlockType.Decoration_Statues,
                new LocString("Localization_Buildings", "[STATUE_DESCRIPTION]"), -1, "", "", 50, 0, 0),
            
            new BuildingDataEntry(new LocString("Localization_Buildings", "[TREE_SMALL_NAME]"), "deco_tree_pine_small", 0,
                new Vector2Int(1, 1), 200, true, UnlockType.Decoration_Trees,
                new LocString("Localization_Buildings", "[TREE_DESCRIPTION]"), -1, "", "", 5, 0, 0),
            new BuildingDataEntry(new LocString("Localization_Buildings", "[TREE_BIG_NAME]"), "deco_tree_pine_big", 0,
                new Vector2Int(2, 2), 1000, true, UnlockType.Decoration_Trees,
                new LocString("Localization_Buildings", "[TREE_DESCRIPTION]"), -1, "", "", 25, 0, 0),
            
            new BuildingDataEntry(new LocString("Localization_Buildings", "[LAMP_WOOD_NAME]"), "deco_lamp_wood", 0,
                new Vector2Int(1, 1), 300, true, UnlockType.Decoration_Lights,
                new LocString("Localization_Buildings", "[LAMP_DESCRIPTION]"), -1, "", "", 10, 1, 0),
            new BuildingDataEntry(new LocString("Localization_Buildings", "[LAMP_METAL_NAME]"), "deco_lamp_metal", 0,
                new Vector2Int(1, 1), 500, true, UnlockType.Decoration_Lights,
                new LocString("Localization_Buildings", "[LAMP_DESCRIPTION]"), -1, "", "", 20, 1, 0),
            
            new BuildingDataEntry(new LocString("Localization_Buildings", "[WELL_NAME]"), "deco_well", 0,
                new Vector2Int(2, 2), 1000, true, UnlockType.LOCKED,
                new LocString("Localization_Buildings", "[WELL_DESCRIPTION]"), -1, "", "", 50, 0, 0),
            
            new BuildingDataEntry(new LocString("Localization_Buildings", "[DOGHOUSE_NAME]"), "doghouse", 0,
                new Vector2Int(2, 3), 50, true, UnlockType.Buildings_DogHouse,
                new LocString("Localization_Buildings", "[DOGHOUSE_DESCRIPTION]"), -1, "", "", 50, 0, 0),
            
            new BuildingDataEntry(new LocString("Localization_Buildings", "[LAWNMOWER_NAME]"), "lawnmowerbase", 0,
                new Vector2Int(1, 1), 200, true, UnlockType.Buildings_Lawnmower,
                new LocString("Localization_Buildings", "[LAWNMOWER_DESCRIPTION]"), -1, "", "", 50, 2, 0),
            new BuildingDataEntry(new LocString("Localization_Buildings", "[LAWNMOWERPRO_NAME]"), "lawnmowerpro", 0,
                new Vector2Int(1, 1), 500, true, UnlockType.Buildings_Lawnmower,
                new LocString("Localization_Buildings", "[LAWNMOWERPRO_DESCRIPTION]"), -1, "", "", 100, 2, 0),
            
            new BuildingDataEntry(new LocString("Localization_Buildings", "[CONSTRUCTION_NAME]"), "under_construction", new Vector2Int(0, 0), 0),
        };
        
        /// <summary>
        /// Returns the backing array itself, so enumeration follows table order and includes
        /// entries whose canBuild is false.
        /// </summary>
        public static IEnumerable<BuildingDataEntry> Get_AllEntries()
        {
            return dataEntries;
        }
        
        /// <summary>
        /// Builds a fresh list on each call, keeping table order, with only entries that pass every
        /// check in Get_CanConstructBuilding for the given shed stage.
        /// </summary>
        public static IEnumerable<BuildingDataEntry> Get_BuildableEntries(int shedStage)
        {
            List<BuildingDataEntry> result = new List<BuildingDataEntry>();
            
            foreach (BuildingDataEntry entry in dataEntries)
            {
                // This can query UnlockManager once per entry that gets past the stage checks, so
                // the result depends on unlock state at the moment of the call.
                if (Get_CanConstructBuilding(entry, shedStage))
                    result.Add(entry);
            }

            return result;
        }
        
        /// <summary>
        /// Same walk as Get_BuildableEntries but filtered by Get_CanViewBuilding, so the result is
        /// always a superset of the buildable list for the same shedStage.
        /// </summary>
        public static IEnumerable<BuildingDataEntry> Get_ViewableEntries(int shedStage)
        {
            List<BuildingDataEntry> result = new List<BuildingDataEntry>();
            
            foreach (BuildingDataEntry entry in dataEntries)
            {
                if (Get_CanViewBuilding(entry, shedStage))
                    result.Add(entry);
            }

            return result;
        }
        
        /// <summary>
        /// Checks run in order and stop at the first failure: the canBuild flag, then the stage
        /// gate against shedStage, then the unlock lookup. The unlock lookup is last, so entries
        /// that fail a cheap local check never reach the singleton.
        /// </summary>
        public static bool Get_CanConstructBuilding(BuildingDataEntry dataEntry, int shedStage)
        {
            if (!dataEntry.canBuild)
                return false;
            
            // Entries whose stage is at or below shedStage pass this gate whatever their type.
            // Only higher stages need the special case below.
            if (shedStage < dataEntry.stage)
            {
                // Any typeID containing "shed_" may run one stage ahead of the current shed stage,
                // which lets the next shed stage be offered. Example: with shedStage 0, a shed
                // entry at stage 1 passes because 0+1 is not below 1. A shed entry at stage 2
                // fails because 1 is below 2. A non-shed entry at stage 1 fails here.
                if (!dataEntry.typeID.Contains("shed_"))
                    return false;
                if (shedStage+1 < dataEntry.stage)
                    return false;
            }
            
            // The entry's own stage is passed along with its unlock type, so an unlock may depend
            // on the stage as well as the unlock type.
            if (!Singleton<UnlockManager>.Instance.Get_HasBuildingUnlock(dataEntry.buildUnlock, dataEntry.stage))
                return false;

            return true;
        }
        
        /// <summary>
        /// Mirrors Get_CanConstructBuilding without the unlock check. An entry can therefore be
        /// viewable but not buildable when its unlock is missing. Keep the stage logic of the two
        /// methods in step when changing either one.
        /// </summary>
        public static bool Get_CanViewBuilding(BuildingDataEntry dataEntry, int shedStage)
        {
            if (!dataEntry.canBuild)
                return false;
            
            if (shedStage < dataEntry.stage)
            {
                if (!dataEntry.typeID.Contains("shed_"))
                    return false;
                if (shedStage+1 < dataEntry.stage)
                    return false;
            }
            
            return true;
        }
        
        /// <summary>
        /// Linear search by exact, case-sensitive typeID. The null check in Get_UpgradeCost only
        /// matters for callers passing an entry directly, since every return path here creates or
        /// returns an entry.
        /// </summary>
        public static BuildingDataEntry Get_Entry(string typeID)
        {
            // Null, empty or whitespace ids return a newly constructed default entry without
            // logging. Chain queries reach this path when an entry has a blank upgradeFrom or
            // upgradeTo.
            if (string.IsNullOrWhiteSpace(typeID))
                return new BuildingDataEntry();
            
            for (int i = 0; i < dataEntries.Length; i++)
            {
                if (dataEntries[i].typeID == typeID)
                    return dataEntries[i];
            }
            
            // A non-blank id with no match is logged as an error using the id itself as the
            // message. A default entry is then returned, so callers keep running on default field
            // values instead of failing.
            Debug.LogError(typeID);
            return new BuildingDataEntry();
        }
        
        /// <summary>
        /// The out value is always assigned, even when the result is false. For an unknown typeID
        /// it holds whatever upgradeFrom a default-constructed entry has.
        /// </summary>
        public static bool Get_IsUpgraded(string typeID, out string upgradeFrom)
        {
            BuildingDataEntry dataEntry = Get_Entry(typeID);
            
            upgradeFrom = dataEntry.upgradeFrom;
            
            return !string.IsNullOrWhiteSpace(upgradeFrom);
        }
        
        /// <summary>
        /// Like Get_IsUpgraded but follows the forward link. The out value is set on every call,
        /// and the result is true only when it holds a non-blank typeID.
        /// </summary>
        public static bool Get_CanUpgrade(string typeID, out string upgradeTo)
        {
            BuildingDataEntry dataEntry = Get_Entry(typeID);
            
            upgradeTo = dataEntry.upgradeTo;
            
            return !string.IsNullOrWhiteSpace(upgradeTo);
        }
        
        /// <summary>
        /// Convenience overload. An unknown typeID still goes through Get_Entry, so it logs an
        /// error and is then priced from the default entry's fields.
        /// </summary>
        public static int Get_UpgradeCost(string typeID)
        {
            return Get_UpgradeCost(Get_Entry(typeID));
        }
        
        /// <summary>
        /// Returns -1 for a null entry or one with no upgradeTo, so callers must treat negative
        /// values as "no upgrade" rather than as a price. Otherwise the cost is the difference in
        /// value between the next stage and this one. Example: value 20000 with a next stage valued
        /// 30000 gives 10000.
        /// </summary>
        public static int Get_UpgradeCost(BuildingDataEntry entry)
        {
            if (entry == null)
                return -1;
            
            if (string.IsNullOrWhiteSpace(entry.upgradeTo))
                return -1;

            // If upgradeTo names an id missing from the table, Get_Entry logs it and the default
            // entry's value is used in the subtraction.
            return Get_Entry(entry.upgradeTo).value - entry.value;
        }
        
        /// <summary>
        /// The cost of placing an entry is its full value when it starts a chain, and otherwise
        /// only the step from the previous stage. When the previous entry's upgradeTo points back
        /// to this one, this gives the same number as Get_UpgradeCost on that previous entry.
        /// </summary>
        public static int Get_BuildCost(string typeID)
        {
            BuildingDataEntry entry = Get_Entry(typeID);
            
            // Entries with a blank upgradeFrom start a chain, or stand alone, so they cost their
            // whole value.
            if (string.IsNullOrWhiteSpace(entry.upgradeFrom))
                return entry.value;
            else
            {
                // A previous typeID missing from the table is logged by Get_Entry, and the default
                // entry's value is subtracted instead.
                BuildingDataEntry previousEntry = Get_Entry(entry.upgradeFrom);
                // Example: an entry valued 26000 whose upgradeFrom entry is valued 20000 costs
                // 6000 to build here.
                return entry.value - previousEntry.value;
            }
        }
    }
}
