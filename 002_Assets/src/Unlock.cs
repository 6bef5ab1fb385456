/*
 * Holds a fixed catalogue of unlocks that a player can buy with talent points, groups the
 * catalogue into tiers by minimum level, and keeps each player's earned buffs, unlocks and point
 * totals in savable fields. Unlock builds each catalogue entry fresh from a private factory, and
 * Get_PurchaseableUnlocks sorts those entries into UnlockTier objects. UnlockManager runs the
 * flow: completed lessons add unclaimed talent points, Do_ClaimTalentPoints makes them spendable,
 * and Do_BuyUnlock spends them through Do_AddUnlock. Do_AddUnlock records the unlock with the
 * current day and can register a quest or a unicorn. Every ownership check reads the lists'
 * caches, so Do_ReadData must run before those checks can see loaded data.
 */
using System.Collections.Generic;
using System.Linq;
using SELTAVEL.PortfolioApp;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    /// <summary>
    /// A catalogue entry for one UnlockType. Instances come from the private factories below, and
    /// each lookup returns a new object rather than a shared one.
    /// </summary>
    public class Unlock
    {
        /// <summary>
        /// Key that Get_Unlock switches on and that UnlockManager stores in SavedUnlock records.
        /// </summary>
        public UnlockType unlockType;
        public LocString unlockName;
        public LocString unlockGroup;
        public LocString unlockDescription;
        /// <summary>The quest that becomes available on bought; empty if there's no quest.</summary> 
        public string associatedQuestID;
        /// <summary>
        /// Level 0 keeps the entry out of every tier in Get_PurchaseableUnlocks. Any other value
        /// picks the tier whose minimumLevel matches it exactly.
        /// </summary>
        public int minimumLevel;
        /// <summary>
        /// Chooses whether Get_PurchaseableUnlocks puts the entry in its tier's requiredUnlocks or
        /// its optionalUnlocks.
        /// </summary>
        public bool isRequired;
        /// <summary>
        /// Talent points that Do_BuyUnlock needs and deducts. A cost of 0 always passes the
        /// affordability check.
        /// </summary>
        public int tokenCost;
        
        public Unlock(UnlockType unlockType, LocString unlockName, LocString unlockGroup, LocString unlockDescription, string associatedQuestID, int minimumLevel, bool isRequired, int tokenCost)
        {
            this.unlockType = unlockType;
            this.unlockName = unlockName;
            this.unlockGroup = unlockGroup;
            this.unlockDescription = unlockDescription;
            this.associatedQuestID = associatedQuestID;
            this.minimumLevel = minimumLevel;
            this.isRequired = isRequired;
            this.tokenCost = tokenCost;
        }
        
        /// <summary>
        /// Builds a blank entry for a type: null strings, no quest, level 0 (so it is in no tier)
        /// and cost 0.
        /// </summary>
        public Unlock(UnlockType unlockType)
        {
            this.unlockType = unlockType;
            unlockName = LocString.Null;
            unlockGroup = LocString.Null;
            unlockDescription = LocString.Null;
            associatedQuestID = string.Empty;
            this.minimumLevel = 0;
            isRequired = false;
            tokenCost = 0;
        }

        /// <summary>
        /// Returns false when the switch below has no case for the type. In that case the error has
        /// already been logged and the out value is null.
        /// </summary>
        public static bool Get_Unlock(UnlockType unlockType, out Unlock unlock)
        {
            unlock = Get_Unlock(unlockType);
            return unlock != null;
        }
        
        /// <summary>
        /// Maps each type to its factory. Types without a case, including None, log an error and
        /// give null, so a type added to the catalogue needs a case here and an entry in
        /// Get_Unlocks.
        /// </summary>
        public static Unlock Get_Unlock(UnlockType unlockType)
        {
            switch (unlockType)
            {
                case UnlockType.Buildings_Storage: return get_Buildings_Storage();
                case UnlockType.Buildings_ManureStorage: return get_Buildings_ManureStorage();
                case UnlockType.Buildings_StableSmall: return get_Buildings_StableSmall();
                case UnlockType.Buildings_StableBig: return get_Buildings_StableBig();
                case UnlockType.Buildings_PaddockSmall: return get_Buildings_PaddockSmall();
                case UnlockType.Buildings_PaddockBig: return get_Buildings_PaddockBig();
                case UnlockType.Buildings_Fields: return get_Buildings_Fields();
                case UnlockType.Buildings_DogHouse: return get_Buildings_DogHouse();
                case UnlockType.Buildings_Lawnmower: return get_Buildings_Lawnmower();
                case UnlockType.Buildings_Windmill: return get_Buildings_Windmill();
                case UnlockType.Buildings_Stage1: return get_Buildings_Stage1();
                case UnlockType.Buildings_Stage2: return get_Buildings_Stage2();
                case UnlockType.Decoration_Tiles: return get_Decoration_Tiles();
                case UnlockType.Decoration_Trees: return get_Decoration_Trees();
                case UnlockType.Decoration_Statues: return get_Decoration_Statues();
                case UnlockType.Decoration_Lights: return get_Decoration_Lights();
                case UnlockType.Customers_Pension: return get_Customers_Pension();
                case UnlockType.Customers_Riders: return get_Customers_Riders();
                case UnlockType.Employees_Caregivers: return get_Employees_Caregivers();
                case UnlockType.Employees_Trainers: return get_Employees_Trainers();
                case UnlockType.Service_Manure: return get_Service_Manure();
                case UnlockType.Service_ManureSpeed: return get_Service_ManureSpeed();
                case UnlockType.Service_Delivery: return get_Service_Delivery();
                case UnlockType.Service_DeliverySpeed: return get_Service_DeliverySpeed();
                case UnlockType.SocialMedia: return get_SocialMedia();
                case UnlockType.Financial_Mortgage: return get_Financial_Mortgage();
                case UnlockType.Horses_Buy: return get_Horses_Buy();
                case UnlockType.Horses_Unicorn: return get_Horses_Unicorn();
                case UnlockType.BuyLand_FirstRing: return get_BuyLand_FirstRing();
                case UnlockType.BuyLand_SecondRing: return get_BuyLand_SecondRing();
                // Callers such as Do_AddUnlock read fields of the result, so reaching this branch
                // from them leaves a null.
                default: Debug.LogError("Invalid unlock request: " + unlockType); return null;
            }
        }
        
        /// <summary>
        /// Builds all thirty entries anew on every call, and a new array each time. Their order
        /// here sets the order in which Get_PurchaseableUnlocks fills each tier's sets.
        /// </summary>
        public static IEnumerable<Unlock> Get_Unlocks()
        {
            return new Unlock[]
            {
                get_Buildings_Storage(),
                get_Buildings_ManureStorage(),
                get_Buildings_StableSmall(),
                get_Buildings_StableBig(),
                get_Buildings_PaddockSmall(),
                get_Buildings_PaddockBig(),
                get_Buildings_Fields(),
                get_Buildings_DogHouse(),
                get_Buildings_Lawnmower(),
                get_Buildings_Windmill(),
                get_Buildings_Stage1(),
                get_Buildings_Stage2(),
                get_Decoration_Tiles(),
                get_Decoration_Trees(),
                get_Decoration_Statues(),
                get_Decoration_Lights(),
                get_Customers_Pension(),
                get_Customers_Riders(),
                get_Employees_Caregivers(),
                get_Employees_Trainers(),
                get_Service_Manure(),
                get_Service_ManureSpeed(),
                get_Service_Delivery(),
                get_Service_DeliverySpeed(),
                get_SocialMedia(),
                get_Financial_Mortgage(),
                get_Horses_Buy(),
                get_Horses_Unicorn(),
                get_BuyLand_FirstRing(),
                get_BuyLand_SecondRing(),
            };
        }
        
        /// <summary>
        /// Turns saved or external type names back into catalogue entries. Enum.TryParse is
        /// case-sensitive here and also accepts numeric strings. Names that fail to parse, or types
        /// with no catalogue case, are skipped silently apart from the log in Get_Unlock.
        /// </summary>
        public static IEnumerable<Unlock> Get_Unlocks(IEnumerable<string> unlockTypes)
        {
            HashSet<Unlock> unlocks = new HashSet<Unlock>();
            foreach (var unlockStr in unlockTypes)
                if (System.Enum.TryParse(unlockStr, out UnlockType ut) && Get_Unlock(ut, out Unlock unlock))
                    unlocks.Add(unlock);
            return unlocks;
        }

        /// <summary>
        /// Makes one tier for every level from the lowest to the highest non-zero minimumLevel,
        /// including levels that have no entries, then files each entry under its level. With the
        /// current data the levels run from 2 (Employees_Caregivers, SocialMedia and others) to 7
        /// (Windmill, Unicorn, SecondRing), which gives six tiers.
        /// </summary>
        public static IEnumerable<UnlockTier> Get_PurchaseableUnlocks()
        {
            // Listed once and walked twice, so both passes see the same instances.
            var unlocks = Get_Unlocks();
            int min = int.MaxValue;
            int max = int.MinValue;
            foreach (var unlock in unlocks)
            {
                // Level-0 entries (Customers_Pension, Service_Manure and Service_Delivery) are
                // left out of both min/max and tier filling.
                if (unlock.minimumLevel == 0)
                    continue;
                min = Mathf.Min(min, unlock.minimumLevel);
                max = Mathf.Max(max, unlock.minimumLevel);
            }
            // Tier i holds level min + i. For example, with min 2 and max 7 the array has 7 - 2 +
            // 1 = 6 slots, and level 5 lands in tiers[3].
            UnlockTier[] tiers = new UnlockTier[max - min + 1];
            for (int i = 0; i < tiers.Length; i++)
                tiers[i] = new UnlockTier(min + i);
            foreach (var unlock in unlocks)
            {
                if (unlock.minimumLevel == 0)
                    continue;
                // Scans every tier rather than indexing by level - min. The minimumLevel
                // comparison is what places the entry, so exactly one tier matches.
                foreach (var tier in tiers)
                {
                    if (tier.minimumLevel != unlock.minimumLevel)
                        continue;
                    // Example: Horses_Buy (level 5, required) goes into the level-5 tier's
                    // requiredUnlocks, and Decoration_Statues (level 5, not required) goes into
                    // its optionalUnlocks.
                    if (unlock.isRequired)
                        tier.requiredUnlocks.Add(unlock);
                    else
                        tier.optionalUnlocks.Add(unlock);
                }
            }
            return tiers;
        }

        /// <summary>
        /// Arguments after the three strings are quest id, minimum level, required flag and token
        /// cost. This entry is level 3, required, and costs 1.
        /// </summary>
        private static Unlock get_Buildings_Storage()
        {
            return new Unlock(UnlockType.Buildings_Storage, 
                new LocString("Localization_Unlocks", "[UNLOCK_BUILDINGS_STORAGE_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_BUILDING]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_BUILDINGS_STORAGE_DESCRIPTION]"), 
                "quest_buildings_storage",  3,  true, 1);
        }
        
        private static Unlock get_Buildings_ManureStorage()
        {
            return new Unlock(UnlockType.Buildings_ManureStorage, 
                new LocString("Localization_Unlocks", "[UNLOCK_BUILDINGS_MANURESTORAGE_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_BUILDING]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_BUILDINGS_MANURESTORAGE_DESCRIPTION]"), 
                "quest_buildings_manurestorage",  3,  true, 1);
        }
        
        private static Unlock get_Buildings_StableSmall()
        {
            return new Unlock(UnlockType.Buildings_StableSmall, 
                new LocString("Localization_Unlocks", "[UNLOCK_BUILDINGS_STABLESMALL_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_BUILDING]"),  
                new LocString("Localization_Unlocks", "[UNLOCK_BUILDINGS_STABLESMALL_DESCRIPTION]"), 
                "quest_buildings_stablesmall", 4, true, 2);
        }
        
        private static Unlock get_Buildings_StableBig()
        {
            return new Unlock(UnlockType.Buildings_StableBig, 
                new LocString("Localization_Unlocks", "[UNLOCK_BUILDINGS_STABLEBIG_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_BUILDING]"),  
                new LocString("Localization_Unlocks", "[UNLOCK_BUILDINGS_STABLEBIG_DESCRIPTION]"), 
                "quest_buildings_stablebig", 6, true, 3);
        }
        
        private static Unlock get_Buildings_PaddockSmall()
        {
            return new Unlock(UnlockType.Buildings_PaddockSmall, 
                new LocString("Localization_Unlocks", "[UNLOCK_BUILDINGS_PADDOCKSMALL_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_BUILDING]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_BUILDINGS_PADDOCKSMALL_DESCRIPTION]"), 
                "quest_buildings_paddocksmall", 4, true, 2);
        }
        
        private static Unlock get_Buildings_PaddockBig()
        {
            return new Unlock(UnlockType.Buildings_PaddockBig, 
                new LocString("Localization_Unlocks", "[UNLOCK_BUILDINGS_PADDOCKBIG_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_BUILDING]"),
                new LocString("Localization_Unlocks", "[UNLOCK_BUILDINGS_PADDOCKBIG_DESCRIPTION]"), 
                "quest_buildings_paddockbig",  6, true, 3);
        }
        
        private static Unlock get_Buildings_Fields()
        {
            return new Unlock(UnlockType.Buildings_Fields, 
                new LocString("Localization_Unlocks", "[UNLOCK_BUILDINGS_FIELDS_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_BUILDING]"),  
                new LocString("Localization_Unlocks", "[UNLOCK_BUILDINGS_FIELDS_DESCRIPTION]"), 
                "quest_buildings_fields",  5, true, 2);
        }
        
        private static Unlock get_Buildings_DogHouse()
        {
            return new Unlock(UnlockType.Buildings_DogHouse, 
                new LocString("Localization_Unlocks", "[UNLOCK_BUILDINGS_DOGHOUSE_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_BUILDING]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_BUILDINGS_DOGHOUSE_DESCRIPTION]"), 
                "quest_buildings_doghouse",  4, false, 2);
        }
        
        private static Unlock get_Buildings_Lawnmower()
        {
            return new Unlock(UnlockType.Buildings_Lawnmower, 
                new LocString("Localization_Unlocks", "[UNLOCK_BUILDINGS_LAWNMOWER_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_BUILDING]"),  
                new LocString("Localization_Unlocks", "[UNLOCK_BUILDINGS_LAWNMOWER_DESCRIPTION]"), 
                "quest_buildings_lawnmower",  4, false, 2);
        }
        
        private static Unlock get_Buildings_Windmill()
        {
            return new Unlock(UnlockType.Buildings_Windmill, 
                new LocString("Localization_Unlocks", "[UNLOCK_BUILDINGS_WINDMILL_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_BUILDING]"),  
                new LocString("Localization_Unlocks", "[UNLOCK_BUILDINGS_WINDMILL_DESCRIPTION]"), 
                "quest_buildings_windmill",  7, false, 3);
        }

        /// <summary>
        /// Stage1 and Stage2 are also read by Get_HasBuildingStageUnlocked to gate building stages
        /// 1 and 2.
        /// </summary>
        private static Unlock get_Buildings_Stage1()
        {
            return new Unlock(UnlockType.Buildings_Stage1, 
                new LocString("Localization_Unlocks", "[UNLOCK_BUILDINGS_STAGE1_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_BUILDING]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_BUILDINGS_STAGE1_DESCRIPTION]"), 
                "quest_buildings_stage1", 4, false, 2);
        }
        
        private static Unlock get_Buildings_Stage2()
        {
            return new Unlock(UnlockType.Buildings_Stage2, 
                new LocString("Localization_Unlocks", "[UNLOCK_BUILDINGS_STAGE2_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_BUILDING]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_BUILDINGS_STAGE2_DESCRIPTION]"), 
                "quest_buildings_stage2", 6, false, 3);
        }
        
        private static Unlock get_Decoration_Tiles()
        {
            return new Unlock(UnlockType.Decoration_Tiles, 
                new LocString("Localization_Unlocks", "[UNLOCK_DECORATION_TILES_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_DECORATION]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_DECORATION_TILES_DESCRIPTION]"), 
                "quest_decoration_tiles",  3, false, 2);
        }
        
        private static Unlock get_Decoration_Trees()
        {
            return new Unlock(UnlockType.Decoration_Trees, 
                new LocString("Localization_Unlocks", "[UNLOCK_DECORATION_TREES_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_DECORATION]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_DECORATION_TREES_DESCRIPTION]"), 
                "quest_decoration_trees",  3, false, 2);
        }
        
        private static Unlock get_Decoration_Statues()
        {
            return new Unlock(UnlockType.Decoration_Statues, 
                new LocString("Localization_Unlocks", "[UNLOCK_DECORATION_STATUES_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_DECORATION]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_DECORATION_STATUES_DESCRIPTION]"), 
                "quest_decoration_statues", 5, false, 3);
        }
        
        private static Unlock get_Decoration_Lights()
        {
            return new Unlock(UnlockType.Decoration_Lights, 
                new LocString("Localization_Unlocks", "[UNLOCK_DECORATION_LIGHTS_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_DECORATION]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_DECORATION_LIGHTS_DESCRIPTION]"), 
                "quest_decoration_lights", 5, false, 3);
        }
        
        /// <summary>
        /// Level 0 and an empty quest id, so this entry is in no tier and buying it registers no
        /// quest. Service_Manure and Service_Delivery are set up the same way.
        /// </summary>
        private static Unlock get_Customers_Pension()
        {
            return new Unlock(UnlockType.Customers_Pension, 
                new LocString("Localization_Unlocks", "[UNLOCK_CUSTOMERS_PENSION_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_CUSTOMERS]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_CUSTOMERS_PENSION_DESCRIPTION]"), 
                string.Empty, 0, false, 0);
        }
        
        private static Unlock get_Customers_Riders()
        {
            return new Unlock(UnlockType.Customers_Riders, 
                new LocString("Localization_Unlocks", "[UNLOCK_CUSTOMERS_RIDERS_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_CUSTOMERS]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_CUSTOMERS_RIDERS_DESCRIPTION]"), 
                "quest_customers_riders",  6,  true, 1);
        }
        
        private static Unlock get_Employees_Caregivers()
        {
            return new Unlock(UnlockType.Employees_Caregivers, 
                new LocString("Localization_Unlocks", "[UNLOCK_EMPLOYEES_CAREGIVERS_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_EMPLOYEES]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_EMPLOYEES_CAREGIVERS_DESCRIPTION]"), 
                "quest_employees_caregivers",  2,  true, 1);
        }
        
        private static Unlock get_Employees_Trainers()
        {
            return new Unlock(UnlockType.Employees_Trainers, 
                new LocString("Localization_Unlocks", "[UNLOCK_EMPLOYEES_TRAINERS_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_EMPLOYEES]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_EMPLOYEES_TRAINERS_DESCRIPTION]"), 
                "quest_employees_trainers",  5,  true, 2);
        }
        
        private static Unlock get_Service_Manure()
        {
            return new Unlock(UnlockType.Service_Manure, 
                new LocString("Localization_Unlocks", "[UNLOCK_SERVICE_MANURE_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_ACCESS]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_SERVICE_MANURE_DESCRIPTION]"), 
                string.Empty, 0,  false, 0);
        }
        
        private static Unlock get_Service_ManureSpeed()
        {
            return new Unlock(UnlockType.Service_ManureSpeed, 
                new LocString("Localization_Unlocks", "[UNLOCK_SERVICE_MANURESPEED_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_ACCESS]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_SERVICE_MANURESPEED_DESCRIPTION]"), 
                "quest_service_manurespeed", 2, false, 1);
        }
        
        private static Unlock get_Service_Delivery()
        {
            return new Unlock(UnlockType.Service_Delivery, 
                new LocString("Localization_Unlocks", "[UNLOCK_SERVICE_DELIVERY_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_ACCESS]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_SERVICE_DELIVERY_DESCRIPTION]"), 
                string.Empty, 0, false, 0);
        }
        
        private static Unlock get_Service_DeliverySpeed()
        {
            return new Unlock(UnlockType.Service_DeliverySpeed, 
                new LocString("Localization_Unlocks", "[UNLOCK_SERVICE_DELIVERYSPEED_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_ACCESS]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_SERVICE_DELIVERYSPEED_DESCRIPTION]"), 
                "quest_service_deliveryspeed", 2, false, 1);
        }
        
        private static Unlock get_SocialMedia()
        {
            return new Unlock(UnlockType.SocialMedia, 
                new LocString("Localization_Unlocks", "[UNLOCK_SOCIALMEDIA_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_ACCESS]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_SOCIALMEDIA_DESCRIPTION]"), 
                "quest_socialmedia", 2, true, 1);
        }
        
        private static Unlock get_Financial_Mortgage()
        {
            return new Unlock(UnlockType.Financial_Mortgage, 
                new LocString("Localization_Unlocks", "[UNLOCK_FINANCIAL_MORTGAGE_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_ACCESS]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_FINANCIAL_MORTGAGE_DESCRIPTION]"), 
                "quest_financial_mortgage",  3,  true, 1);
        }
        
        private static Unlock get_Horses_Buy()
        {
            return new Unlock(UnlockType.Horses_Buy, 
                new LocString("Localization_Unlocks", "[UNLOCK_HORSES_BUY_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_ACCESS]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_HORSES_BUY_DESCRIPTION]"), 
                "quest_horses_buy",  5,  true, 2);
        }
        
        /// <summary>
        /// Besides the usual recording, Do_AddUnlock gives HorseManager an available unicorn when
        /// this type is added. At cost 5 it is one of the dearest entries, behind only
        /// BuyLand_SecondRing at 6.
        /// </summary>
        private static Unlock get_Horses_Unicorn()
        {
            return new Unlock(UnlockType.Horses_Unicorn, 
                new LocString("Localization_Unlocks", "[UNLOCK_HORSES_UNICORN_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_ACCESS]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_HORSES_UNICORN_DESCRIPTION]"), 
                "quest_horses_unicorn",  7, false, 5);
        }
        
        private static Unlock get_BuyLand_FirstRing()
        {
            return new Unlock(UnlockType.BuyLand_FirstRing, 
                new LocString("Localization_Unlocks", "[UNLOCK_BUYLAND_FIRSTRING_NAME]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_ACCESS]"), 
                new LocString("Localization_Unlocks", "[UNLOCK_BUYLAND_FIRSTRING_DESCRIPTION]"), 
                "quest_buyland_firstring",  6,   false, 4);
        }
        
        private static Unlock get_BuyLand_SecondRing()
        {
            return new Unlock(UnlockType.BuyLand_SecondRing, 
                new LocString("Localization_Unlocks", "[UNLOCK_BUYLAND_SECONDRING_NAME]"),
                new LocString("Localization_Unlocks", "[UNLOCK_GROUP_ACCESS]"),
                new LocString("Localization_Unlocks", "[UNLOCK_BUYLAND_SECONDRING_DESCRIPTION]"), 
                "quest_buyland_secondring",  7,   false, 6);
        }
    }

    /// <summary>
    /// One level's group of catalogue entries, filled only by Get_PurchaseableUnlocks. The sets
    /// start empty, so a level with no entries still gets a tier whose sets stay empty.
    /// </summary>
    public class UnlockTier
    {
        public int minimumLevel;
        public HashSet<Unlock> requiredUnlocks;
        public HashSet<Unlock> optionalUnlocks;

        public UnlockTier(int minimumLevel)
        {
            this.minimumLevel = minimumLevel;
            this.requiredUnlocks = new();
            this.optionalUnlocks = new();
        }
    }
    
    /// <summary>
    /// Single shared owner of a player's talent points, buffs, unlocks and completed lessons. Each
    /// Savable field carries its own storage key, and ReadWriteUtility reads and writes them under
    /// dataKey.
    /// </summary>
    public class UnlockManager : Singleton<UnlockManager>
    {
        /// <summary>
        /// Key under which ReadWriteUtility stores this manager's data in a SaveFile.
        /// </summary>
        const string dataKey = "unlockmanager";
        
        /// <summary>
        /// Points the player can spend now. Do_ClaimTalentPoints raises it and Do_BuyUnlock lowers
        /// it.
        /// </summary>
        SavableInt talentPoints = new SavableInt("talentpoints", 0);
        /// <summary>
        /// Points earned from lessons or Do_AddTokens that wait for Do_ClaimTalentPoints before
        /// they can be spent.
        /// </summary>
        SavableInt unclaimedTalentPoints = new SavableInt("unclaimed_talentpoints", 0);
        /// <summary>
        /// Running total of points spent in Do_BuyUnlock. It only ever grows here.
        /// </summary>
        SavableInt spentTalentPoints = new SavableInt("spent_talentpoints", 0);
        
        SavableList_Json<SavedBuff> buffs = new SavableList_Json<SavedBuff>("buffs");
        SavableList_Json<SavedUnlock> unlocks = new SavableList_Json<SavedUnlock>("unlocks");

        /// <summary>
        /// App identifiers of lessons already credited, so that each lesson pays its points only
        /// once.
        /// </summary>
        SavableList_String completedLessons = new SavableList_String("lessons_completed");
        
        /// <summary>
        /// Day number set by Do_MarkTalentPointReminder.
        /// </summary>
        SavableInt lastTalentPointReminder = new SavableInt("talentpoint_reminder");
        
        
        public int TalentPoints => talentPoints.value;
        public int UnclaimedTalentPoints => unclaimedTalentPoints.value;
        public int LastTalentPointReminder => lastTalentPointReminder.value;
        
        #region Read/Write
        /// <summary>
        /// The caches are refreshed after the read because every Get_Has check and Get_Earned
        /// method reads the caches, not the raw lists.
        /// </summary>
        public void Do_ReadData(SaveFile saveFile)
        {
            ReadWriteUtility.Do_ReadData(dataKey, this, saveFile);
            buffs.Do_Cache();
            unlocks.Do_Cache();
        }
        
        public void Do_WriteData(SaveFile saveFile)
        {
            ReadWriteUtility.Do_WriteData(dataKey, this, saveFile);
        }
        #endregion

        #region Buffs and Unlocks
        /// <returns>True: we have the buffType, False: we don't</returns>
        public bool Get_HasBuff(BuffType buffType)
        {
            // None counts as already owned, so callers can use None for "no requirement". It also
            // means Do_AddBuff(None) returns false and stores nothing.
            if (buffType == BuffType.None)
                return true;
            foreach (var buff in buffs.cache)
                if (buff.buffType == buffType)
                    return true;
            return false;
        }

        /// <returns>True: we have the unlockType, False: we don't</returns>
        public bool Get_HasUnlock(UnlockType unlockType)
        {
            // None counts as owned for the same reason as in Get_HasBuff, so Do_AddUnlock(None)
            // returns false before it reaches the catalogue lookup.
            if (unlockType == UnlockType.None)
                return true;
            foreach (var unlock in unlocks.cache)
                if (unlock.unlockType == unlockType)
                    return true;
            return false;
        }
        
        /// <param name="stage">0=base, 1=stage1, 2=stage2</param>
        public bool Get_HasBuildingStageUnlocked(int stage)
        {
            // Stage 0 needs no unlock. Any stage outside 0 to 2 logs the number and counts as
            // locked.
            switch (stage)
            {
                case 0: return true;
                case 1: return Get_HasUnlock(UnlockType.Buildings_Stage1);
                case 2: return Get_HasUnlock(UnlockType.Buildings_Stage2);
                default: Debug.LogError(stage); return false;
            }
        }
        
        public bool Get_HasBuildingUnlock(UnlockType buildingType, int buildingStage)
        {
            // Both the building type and the stage must be owned. For example, a type owned at
            // stage 2 still fails until Buildings_Stage2 is owned.
            return Get_HasUnlock(buildingType) && Get_HasBuildingStageUnlocked(buildingStage);
        }
        
        /// <summary>
        /// Hands out the live cache, not a copy.
        /// </summary>
        public IEnumerable<SavedBuff> Get_EarnedBuffs()
        {
            return buffs.cache;
        }
        
        public IEnumerable<SavedUnlock> Get_EarnedUnlocks()
        {
            return unlocks.cache;
        }

        public bool Get_HasAllUnlocks()
        {
            return false;
        }
        
        /// <summary>
        /// Returns the first matching record. The out value is null when there is no match, and the
        /// result is false.
        /// </summary>
        public bool Get_EarnedUnlock(UnlockType unlockType, out SavedUnlock savedUnlock)
        {
            foreach (var unlock in unlocks.cache)
                if (unlock.unlockType == unlockType)
                {
                    savedUnlock = unlock;
                    return true;
                }
            savedUnlock = null;
            return false;
        }
        #endregion

        #region Talent points
        /// <summary>
        /// Pays talent points once for each newly completed lesson, and only after the tutorial is
        /// finished. The day is captured before the await so that results arriving after a day
        /// change, or after TimeManager is gone, are dropped. Those lessons are not recorded yet,
        /// so a later call can still credit them.
        /// </summary>
        public async Awaitable Do_CompletedLessonsCheck()
        {
            if (!Singleton<QuestManager>.Instance.Get_IsTutorialFinished())
                return;
            
            var startDay = Singleton<TimeManager>.Instance.CurrentDay;
            // The 50f argument is passed straight to LessonUtility.
            var completedLessons = await LessonUtility.GetCompletedLessonsAsync(50f);
            if (Singleton<TimeManager>.Instance == null || Singleton<TimeManager>.Instance.CurrentDay != startDay)
                return;
            int tokensToAdd = 0;
            // A local that shadows the field and holds only the current lesson's points. The
            // spendable total is not changed here.
            int talentPoints = 0;
            foreach (var lesson in completedLessons)
            {
                talentPoints = lesson.TalentPoints;
                // Example: lesson A (2 points) is already listed and lesson B (3 points) is new,
                // so only B is recorded and tokensToAdd ends at 3.
                if (!this.completedLessons.Get_ContainsValue(lesson.AppIdentifier))
                {
                    tokensToAdd += talentPoints;
                    this.completedLessons.Do_AddValue(lesson.AppIdentifier);
                }
            }
            
            unclaimedTalentPoints.value += tokensToAdd;
            
            // QuestManager is notified only when new points arrived. The unclaimed total has
            // already been updated either way.
            if (tokensToAdd == 0)
                return;
            Singleton<QuestManager>.Instance.Do_GiveTalentPoints();
        }

        /// <summary>
        /// Moves the whole unclaimed balance into the spendable balance. For example, 3 unclaimed
        /// and 4 spendable become 0 and 7. Calling it again with nothing unclaimed changes nothing.
        /// </summary>
        public void Do_ClaimTalentPoints()
        {
            talentPoints.value += unclaimedTalentPoints.value;
            unclaimedTalentPoints.value = 0;
            Singleton<ResourceUI>.Instance.On_TalentPointsUpdated();
        }
        #endregion

        #region Events
        /// <summary>Called when the player earns something</summary>
        /// <param name="buffType">What was earned</param>
        /// <returns>True: we added it, False: we already had it</returns>
        public bool Do_AddBuff(BuffType buffType)
        {
            // The duplicate check is what keeps a money reward from being paid twice.
            if (Get_HasBuff(buffType))
                return false;
            var day = Singleton<TimeManager>.Instance.CurrentDay;
            SavedBuff savedBuff = new SavedBuff{ buffType = buffType, earnedOnDay = day};
            // The record stores the current day, which is why TimeManager must exist when this
            // runs.
            buffs.Do_AddValue(savedBuff, true);

            // Either money buff pays 20000 once, logged as a reward income.
            if (buffType == BuffType.Give_Money1 || buffType == BuffType.Give_Money2)
                Singleton<FinanceManager>.Instance.Do_AddMoney(20000, FinancialHistoryType.Inc_Reward);
            
            return true;
        }
        
        /// <summary>Called in the app when the player tries to unlock something</summary>
        /// <param name="unlock">What is being unlocked</param>
        /// <returns>True: unlocked, False: not enough talent points or already had it</returns>
        public bool Do_BuyUnlock(Unlock unlock)
        {
            // Affordability is checked first, so a purchase the player cannot afford leaves
            // everything unchanged.
            if (talentPoints.value < unlock.tokenCost)
                return false;

            // Points are deducted only after the unlock was actually added, so buying something
            // already owned costs nothing. Example: with 5 points, buying Horses_Unicorn (cost 5)
            // leaves 0 spendable and adds 5 to the spent total.
            if (!Do_AddUnlock(unlock.unlockType))
                return false;
            
            talentPoints.value -= unlock.tokenCost;
            spentTalentPoints.value += unlock.tokenCost;
            Singleton<ResourceUI>.Instance.On_TalentPointsUpdated();
            return true;
        }

        /// <param name="unlockType">What was earned</param>
        /// <returns>True: we added it, False: we already had it</returns>
        public bool Do_AddUnlock(UnlockType unlockType)
        {
            // Also returns false for None, because Get_HasUnlock treats None as owned.
            if (Get_HasUnlock(unlockType))
                return false;
            
            var day = Singleton<TimeManager>.Instance.CurrentDay;
            SavedUnlock savedUnlock = new SavedUnlock{ unlockType = unlockType, earnedOnDay = day};
            unlocks.Do_AddValue(savedUnlock, true);

            if (unlockType == UnlockType.Horses_Unicorn)
                Singleton<HorseManager>.Instance.Do_AddAvailableUnicorn();
            
            // The catalogue is looked up again here only to find the entry's quest id. Entries
            // with an empty id, such as Service_Delivery, trigger no quest.
            Unlock unlock = Unlock.Get_Unlock(unlockType);
            // Add any associated quests
            if (!string.IsNullOrEmpty(unlock.associatedQuestID))
                Singleton<QuestManager>.Instance.Do_AddTriggerableQuest(unlock.associatedQuestID);
           
            return true;
        }
        
        /// <summary>Called when a lesson is completed and talent points are earned</summary>
        /// <param name="amount">How many talent points earned</param>
        public void Do_AddTokens(int amount)
        {
            unclaimedTalentPoints.value += amount;
            Singleton<QuestManager>.Instance.Do_GiveTalentPoints();
        }

        /// <summary>
        /// Stores today's day number, which LastTalentPointReminder exposes.
        /// </summary>
        public void Do_MarkTalentPointReminder()
        {
            lastTalentPointReminder.value = Singleton<TimeManager>.Instance.CurrentDay;
        }
        #endregion
    }
}
