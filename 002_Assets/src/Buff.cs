/*
 * Maps each BuffType value to a Buff that pairs the type with a localized name and description,
 * building a new instance on every lookup. Callers go through one of the two Get_Buff overloads:
 * the switch routes a listed type to a private factory that creates two LocStrings from the
 * Localization_Unlocks table, and an unlisted type is logged as an error and yields null. The out
 * overload wraps the same lookup so callers can branch on success instead of checking for null.
 * Nothing is cached or shared between calls.
 */
using UnityEngine;

namespace SELTAVEL {
    /// <summary>
    /// Holds a buff's identity and display texts only; it carries no effect values of its own, so
    /// buffType is the one field that tells buffs apart.
    /// </summary>
    public class Buff {
        /// <summary>
        /// Public and writable; since every Get_Buff call returns a fresh object, changing it on
        /// one instance never affects another lookup.
        /// </summary>
        public BuffType buffType;
        /// <summary>
        /// Stored as a LocString, not a resolved string; the factories below fill it from the
        /// Localization_Unlocks table with a bracketed _NAME key.
        /// </summary>
        public LocString buffName;
        /// <summary>
        /// Filled the same way with the matching _DESCRIPTION key.
        /// </summary>
        public LocString buffDescription;

        /// <summary>
        /// Stores the three arguments as given, with no checks; a null LocString passed here stays
        /// null in the field.
        /// </summary>
        public Buff(BuffType buffType, LocString buffName, LocString buffDescription) {
            this.buffType = buffType;
            this.buffName = buffName;
            this.buffDescription = buffDescription;
        }
        
        /// <summary>
        /// Returns true and the Buff for a listed type; for an unlisted type buff is set to null,
        /// false is returned, and the error from the other overload is still logged. Example: if
        /// (Buff.Get_Buff(t, out var b)) guards any use of b.
        /// </summary>
        public static bool Get_Buff(BuffType buffType, out Buff buff) {
            buff = Get_Buff(buffType);

            return buff != null;
        }
        
        /// <summary>
        /// Dispatches on buffType to one factory per case, and every case returns directly, so
        /// reaching the code after the switch means the value matched no case, such as an enum
        /// member not added here or an integer cast to BuffType outside its defined values.
        /// </summary>
        public static Buff Get_Buff(BuffType buffType) {
            switch (buffType) {
                // Base
                case BuffType.Boost_CustomerSatisfaction1: return get_Boost_Boost_CustomerSatisfaction1();
                // Tiers 1 and 2 are separate enum values, each with its own factory and its own
                // localization keys, so a new tier needs a case here and a matching factory below.
                case BuffType.Boost_CustomerSatisfaction2: return get_Boost_Boost_CustomerSatisfaction2();
                case BuffType.Boost_Popularity1: return get_Boost_Boost_Popularity1();
                case BuffType.Boost_Popularity2: return get_Boost_Boost_Popularity2();
                case BuffType.Boost_Appeal1: return get_Boost_Boost_Appeal1();
                case BuffType.Boost_Appeal2: return get_Boost_Boost_Appeal2();
                case BuffType.Boost_StorageCapacity1: return get_Boost_Boost_StorageCapacity1();
                case BuffType.Boost_StorageCapacity2: return get_Boost_Boost_StorageCapacity2();
                case BuffType.Boost_VacancyResponses1: return get_Boost_Boost_VacancyResponses1();
                case BuffType.Boost_VacancyResponses2: return get_Boost_Boost_VacancyResponses2();
                case BuffType.Boost_HorseHappiness1: return get_Boost_Boost_HorseHappiness1();
                case BuffType.Boost_HorseHappiness2: return get_Boost_Boost_HorseHappiness2();
                case BuffType.Boost_HorseHealth1: return get_Boost_Boost_HorseHealth1();
                case BuffType.Boost_HorseHealth2: return get_Boost_Boost_HorseHealth2();
                case BuffType.Lower_MortgageInterest1: return get_Lower_MortgageInterest1();
                case BuffType.Lower_MortgageInterest2: return get_Lower_MortgageInterest2();
                
                // Bonus
                case BuffType.Give_Money1: return get_Give_Money1();
                case BuffType.Give_Money2: return get_Give_Money2();
                case BuffType.Discount_StrawHay: return get_Discount_StrawHay();
                case BuffType.Discount_Tiles: return get_Discount_Tiles();
                case BuffType.Discount_Construction: return get_Discount_Construction();
                case BuffType.Discount_Land: return get_Discount_Land();
                case BuffType.Discount_Manure: return get_Discount_Manure();
                case BuffType.Discount_Horses: return get_Discount_Horses();
                case BuffType.Discount_Vacancies: return get_Discount_Vacancies();
                case BuffType.Discount_Doctor: return get_Discount_Doctor();
                case BuffType.Discount_Hoofsmith: return get_Discount_Hoofsmith();
            }
            
            // The enum value is appended to the message, printing its name or, for an undefined
            // value, its number; the method then returns null rather than throwing, so callers of
            // this overload must check the result.
            Debug.LogError("Invalid buff request: " + buffType);
            return null;
        }

        // Base
        private static Buff get_Boost_Boost_CustomerSatisfaction1() { return new Buff(BuffType.Boost_CustomerSatisfaction1, new LocString("Localization_Unlocks", "[BUFF_BOOST_CUSTOMERSATISFACTION1_NAME]"), new LocString("Localization_Unlocks", "[BUFF_BOOST_CUSTOMERSATISFACTION1_DESCRIPTION]")); }
        /// <summary>
        /// Each factory builds a new Buff and two new LocStrings, all pointing into the
        /// Localization_Unlocks table with bracketed upper-case keys ending in _NAME or
        /// _DESCRIPTION. Changing a key string here changes which table entry the buff's wording
        /// comes from.
        /// </summary>
        private static Buff get_Boost_Boost_CustomerSatisfaction2() { return new Buff(BuffType.Boost_CustomerSatisfaction2, new LocString("Localization_Unlocks", "[BUFF_BOOST_CUSTOMERSATISFACTION2_NAME]"), new LocString("Localization_Unlocks", "[BUFF_BOOST_CUSTOMERSATISFACTION2_DESCRIPTION]")); }
        private static Buff get_Boost_Boost_Popularity1() { return new Buff(BuffType.Boost_Popularity1, new LocString("Localization_Unlocks", "[BUFF_BOOST_POPULARITY1_NAME]"), new LocString("Localization_Unlocks", "[BUFF_BOOST_POPULARITY1_DESCRIPTION]")); }
        private static Buff get_Boost_Boost_Popularity2() { return new Buff(BuffType.Boost_Popularity2, new LocString("Localization_Unlocks", "[BUFF_BOOST_POPULARITY2_NAME]"), new LocString("Localization_Unlocks", "[BUFF_BOOST_POPULARITY2_DESCRIPTION]")); }
        private static Buff get_Boost_Boost_Appeal1() { return new Buff(BuffType.Boost_Appeal1, new LocString("Localization_Unlocks", "[BUFF_BOOST_APPEAL1_NAME]"), new LocString("Localization_Unlocks", "[BUFF_BOOST_APPEAL1_DESCRIPTION]")); }
        private static Buff get_Boost_Boost_Appeal2() { return new Buff(BuffType.Boost_Appeal2, new LocString("Localization_Unlocks", "[BUFF_BOOST_APPEAL2_NAME]"), new LocString("Localization_Unlocks", "[BUFF_BOOST_APPEAL2_DESCRIPTION]")); }
        private static Buff get_Boost_Boost_StorageCapacity1() { return new Buff(BuffType.Boost_StorageCapacity1, new LocString("Localization_Unlocks", "[BUFF_BOOST_STORAGECAPACITY1_NAME]"), new LocString("Localization_Unlocks", "[BUFF_BOOST_STORAGECAPACITY1_DESCRIPTION]")); }
        private static Buff get_Boost_Boost_StorageCapacity2() { return new Buff(BuffType.Boost_StorageCapacity2, new LocString("Localization_Unlocks", "[BUFF_BOOST_STORAGECAPACITY2_NAME]"), new LocString("Localization_Unlocks", "[BUFF_BOOST_STORAGECAPACITY2_DESCRIPTION]")); }
        private static Buff get_Boost_Boost_VacancyResponses1() {return new Buff(BuffType.Boost_VacancyResponses1, new LocString("Localization_Unlocks", "[BUFF_BOOST_VACANCYRESPONSES1_NAME]"), new LocString("Localization_Unlocks", "[BUFF_BOOST_VACANCYRESPONSES1_DESCRIPTION]")); }
        private static Buff get_Boost_Boost_VacancyResponses2() {return new Buff(BuffType.Boost_VacancyResponses2, new LocString("Localization_Unlocks", "[BUFF_BOOST_VACANCYRESPONSES2_NAME]"), new LocString("Localization_Unlocks", "[BUFF_BOOST_VACANCYRESPONSES2_DESCRIPTION]")); }
        private static Buff get_Boost_Boost_HorseHappiness1() { return new Buff(BuffType.Boost_HorseHappiness1, new LocString("Localization_Unlocks", "[BUFF_BOOST_HORSEHAPPINESS1_NAME]"), new LocString("Localization_Unlocks", "[BUFF_BOOST_HORSEHAPPINESS1_DESCRIPTION]")); }
        private static Buff get_Boost_Boost_HorseHappiness2() { return new Buff(BuffType.Boost_HorseHappiness2, new LocString("Localization_Unlocks", "[BUFF_BOOST_HORSEHAPPINESS2_NAME]"), new LocString("Localization_Unlocks", "[BUFF_BOOST_HORSEHAPPINESS2_DESCRIPTION]")); }
        private static Buff get_Boost_Boost_HorseHealth1() { return new Buff(BuffType.Boost_HorseHealth1, new LocString("Localization_Unlocks", "[BUFF_BOOST_HORSEHEALTH1_NAME]"), new LocString("Localization_Unlocks", "[BUFF_BOOST_HORSEHEALTH1_DESCRIPTION]")); }
        private static Buff get_Boost_Boost_HorseHealth2() { return new Buff(BuffType.Boost_HorseHealth2, new LocString("Localization_Unlocks", "[BUFF_BOOST_HORSEHEALTH2_NAME]"), new LocString("Localization_Unlocks", "[BUFF_BOOST_HORSEHEALTH2_DESCRIPTION]")); }
        /// <summary>
        /// Mortgage keys follow the enum name, with LOWER in place of BOOST.
        /// </summary>
        private static Buff get_Lower_MortgageInterest1() { return new Buff(BuffType.Lower_MortgageInterest1, new LocString("Localization_Unlocks", "[BUFF_LOWER_MORTGAGEINTEREST1_NAME]"), new LocString("Localization_Unlocks", "[BUFF_LOWER_MORTGAGEINTEREST1_DESCRIPTION]")); }
        private static Buff get_Lower_MortgageInterest2() { return new Buff(BuffType.Lower_MortgageInterest2, new LocString("Localization_Unlocks", "[BUFF_LOWER_MORTGAGEINTEREST2_NAME]"), new LocString("Localization_Unlocks", "[BUFF_LOWER_MORTGAGEINTEREST2_DESCRIPTION]")); }

        // Bonus
        private static Buff get_Give_Money1() { return new Buff(BuffType.Give_Money1, new LocString("Localization_Unlocks", "[BUFF_BOOST_GIVEMONEY1_NAME]"), new LocString("Localization_Unlocks", "[BUFF_BOOST_GIVEMONEY1_DESCRIPTION]")); }
        /// <summary>
        /// The Give_Money keys use a BUFF_BOOST_GIVEMONEY prefix rather than one built from the
        /// enum name, so searching the table for GIVE_MONEY will not find them.
        /// </summary>
        private static Buff get_Give_Money2() { return new Buff(BuffType.Give_Money2, new LocString("Localization_Unlocks", "[BUFF_BOOST_GIVEMONEY2_NAME]"), new LocString("Localization_Unlocks", "[BUFF_BOOST_GIVEMONEY2_DESCRIPTION]")); }
        /// <summary>
        /// Discount factories have no tier suffix; each maps one enum value to one key pair.
        /// </summary>
        private static Buff get_Discount_StrawHay() { return new Buff(BuffType.Discount_StrawHay, new LocString("Localization_Unlocks", "[BUFF_DISCOUNT_STRAWHAY_NAME]"), new LocString("Localization_Unlocks", "[BUFF_DISCOUNT_STRAWHAY_DESCRIPTION]")); }
        private static Buff get_Discount_Tiles() { return new Buff(BuffType.Discount_Tiles, new LocString("Localization_Unlocks", "[BUFF_DISCOUNT_TILES_NAME]"), new LocString("Localization_Unlocks", "[BUFF_DISCOUNT_TILES_DESCRIPTION]")); }
        private static Buff get_Discount_Construction() { return new Buff(BuffType.Discount_Construction, new LocString("Localization_Unlocks", "[BUFF_DISCOUNT_CONSTRUCTION_NAME]"), new LocString("Localization_Unlocks", "[BUFF_DISCOUNT_CONSTRUCTION_DESCRIPTION]")); }
        private static Buff get_Discount_Land() { return new Buff(BuffType.Discount_Land, new LocString("Localization_Unlocks", "[BUFF_DISCOUNT_LAND_NAME]"), new LocString("Localization_Unlocks", "[BUFF_DISCOUNT_LAND_DESCRIPTION]")); }
        private static Buff get_Discount_Manure() { return new Buff(BuffType.Discount_Manure, new LocString("Localization_Unlocks", "[BUFF_DISCOUNT_MANURE_NAME]"), new LocString("Localization_Unlocks", "[BUFF_DISCOUNT_MANURE_DESCRIPTION]")); }
        private static Buff get_Discount_Horses() { return new Buff(BuffType.Discount_Horses, new LocString("Localization_Unlocks", "[BUFF_DISCOUNT_HORSES_NAME]"), new LocString("Localization_Unlocks", "[BUFF_DISCOUNT_HORSES_DESCRIPTION]")); }
        private static Buff get_Discount_Vacancies() { return new Buff(BuffType.Discount_Vacancies, new LocString("Localization_Unlocks", "[BUFF_DISCOUNT_VACANCIES_NAME]"), new LocString("Localization_Unlocks", "[BUFF_DISCOUNT_VACANCIES_DESCRIPTION]")); }
        private static Buff get_Discount_Doctor() { return new Buff(BuffType.Discount_Doctor, new LocString("Localization_Unlocks", "[BUFF_DISCOUNT_DOCTOR_NAME]"), new LocString("Localization_Unlocks", "[BUFF_DISCOUNT_DOCTOR_DESCRIPTION]")); }
        /// <summary>
        /// A new BuffType needs both a factory here and a case in the Get_Buff switch, or lookups
        /// for it log an error and return null.
        /// </summary>
        private static Buff get_Discount_Hoofsmith() { return new Buff(BuffType.Discount_Hoofsmith, new LocString("Localization_Unlocks", "[BUFF_DISCOUNT_HOOFSMITH_NAME]"), new LocString("Localization_Unlocks", "[BUFF_DISCOUNT_HOOFSMITH_DESCRIPTION]")); }
    }
}
