/*
 * Integer-backed enums matching the API's enum types. Every member has an explicit value, so
 * reordering the declarations does not change the numbers exchanged. Several enums give a second
 * name to an existing value (None, Action, Default, PlaceAll, Unbuildable, NotRequired,
 * Stablemate). These names are interchangeable in code, and Enum.ToString for such a value may
 * return either name, so compare values rather than their text. Most enums use NONE = 0 as their
 * default. EmployeeType, Gender, GridAreaPermission and HorseType do not, so an unset field of
 * those types holds a real member.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace SELTAVEL
{
    /// <summary>API-compatible enum for BuffType_Enum.</summary>
    public enum BuffType
    {
        NONE = 0,
        None = NONE,
        Boost_CustomerSatisfaction1 = 1,
        Boost_CustomerSatisfaction2 = 2,
        Boost_Popularity1 = 3,
        Boost_Popularity2 = 4,
        Boost_Appeal1 = 5,
        Boost_Appeal2 = 6,
        Boost_StorageCapacity1 = 7,
        Boost_StorageCapacity2 = 8,
        Boost_VacancyResponses1 = 9,
        Boost_VacancyResponses2 = 10,
        Boost_HorseHappiness1 = 11,
        Boost_HorseHappiness2 = 12,
        Boost_HorseHealth1 = 13,
        Boost_HorseHealth2 = 14,
        Lower_MortgageInterest1 = 15,
        Lower_MortgageInterest2 = 16,
        Give_Money1 = 17,
        Give_Money2 = 18,
        Discount_StrawHay = 19,
        Discount_Tiles = 20,
        Discount_Construction = 21,
        Discount_Land = 22,
        Discount_Manure = 23,
        Discount_Horses = 24,
        Discount_Vacancies = 25,
        Discount_Doctor = 26,
        Discount_Hoofsmith = 27
    }

    /// <summary>API-compatible enum for CharacterType_Enum.</summary>
    public enum CharacterType
    {
        NONE = 0,
        NPC = 1,
        Customer_Pension = 2,
        Customer_Rider = 3,
        Employee_Caregiver = 4,
        Employee_Trainer = 5
    }

    /// <summary>API-compatible enum for ComplaintType_Enum.</summary>
    public enum ComplaintType
    {
        NONE = 0,
        BitExpensive = 1,
        VeryExpensive = 2,
        Unaffordable = 3,
        NoRideAvailable = 4,
        HorseNotCaredFor = 5
    }

    /// <summary>API-compatible enum for ComputerProgram_Enum.</summary>
    public enum ComputerProgram
    {
        NONE = 0,
        SocialMedia = 1,
        Info = 2,
        Employees = 3,
        Financials = 4,
        Bank = 5,
        Certificates = 6,
        Deliveries = 7,
        Customers = 8,
        Portfolio = 9,
        Lessons = 10,
        CameraRoll = 11
    }

    /// <summary>API-compatible enum for CustomerType_Enum.</summary>
    public enum CustomerType
    {
        NONE = 0,
        Pension = 1,
        Rider = 2
    }

    /// <summary>API-compatible enum for EmployeeType_Enum.</summary>
    public enum EmployeeType
    {
        /// <summary>
        /// There is no NONE member, so default(EmployeeType) is Caregiver and an unset value cannot
        /// be told apart from a real one.
        /// </summary>
        Caregiver = 0,
        Trainer = 1
    }

    /// <summary>API-compatible enum for EventType_Enum.</summary>
    public enum EventType
    {
        NONE = 0,
        PriceChange_Hay = 1,
        PriceChange_Straw = 2,
        PriceChange_Construction = 3,
        PriceChange_Horses = 4,
        EmployeeAbsent_Caregiver = 5,
        Cost_Doctor = 6,
        Cost_Permit = 7
    }

    /// <summary>API-compatible enum for ExclemationState_Enum.</summary>
    public enum ExclemationState
    {
        NONE = 0,
        None = NONE,
        Blue = 1,
        /// <summary>
        /// Action and Blue are the same value, 1.
        /// </summary>
        Action = Blue,
        Yellow = 2,
        Orange = 3,
        Red = 4
    }

    /// <summary>API-compatible enum for FinancialHistoryType_Enum.</summary>
    public enum FinancialHistoryType
    {
        NONE = 0,
        Default = NONE,
        CHEAT = 1,
        Exp_Rec_Wage = 2,
        Exp_Firing = 3,
        Exp_Construction = 4,
        Exp_Rec_Hay = 5,
        Exp_Rec_Straw = 6,
        Exp_BuyHorse = 7,
        Exp_Rec_MortgagePayment = 8,
        Exp_Rec_MortgageInterest = 9,
        Exp_Rec_Energy = 10,
        Exp_Rec_Insurance = 11,
        Exp_Other = 12,
        /// <summary>
        /// Values are not grouped by their Exp or Inc prefix. A range test such as 13 to 18 for
        /// income would miss Inc_Grandma (25) and Inc_Reward (26), so classify by member, not by
        /// numeric range.
        /// </summary>
        Inc_Rec_Pension = 13,
        Inc_Rec_Riders = 14,
        Inc_SellHorse = 15,
        Inc_Loan = 16,
        Inc_Other = 17,
        Inc_Certificate = 18,
        Exp_Doctor = 19,
        Exp_Permit = 20,
        Exp_BuyLand = 21,
        Exp_Delivery = 22,
        Exp_Rec_ManureRemoval = 23,
        Exp_Vacancy = 24,
        Inc_Grandma = 25,
        Inc_Reward = 26,
        Exp_VAT = 27
    }

    /// <summary>API-compatible enum for GameMode_Enum.</summary>
    public enum GameMode
    {
        NONE = 0,
        /// <summary>
        /// Unlike in FinancialHistoryType, Default here is 1 and distinct from NONE.
        /// </summary>
        Default = 1,
        Demo = 2
    }

    /// <summary>API-compatible enum for Gender_Enum.</summary>
    public enum Gender
    {
        /// <summary>
        /// There is no NONE member, so default(Gender) is Male.
        /// </summary>
        Male = 0,
        Female = 1
    }

    /// <summary>API-compatible enum for GrandmaVisitReason_Enum.</summary>
    public enum GrandmaVisitReason
    {
        NONE = 0,
        /// <summary>
        /// Values 1 to 9 have no name. Casting such a number yields a value for which
        /// Enum.IsDefined is false.
        /// </summary>
        Bailout = 10
    }

    /// <summary>API-compatible enum for GridAreaPermission_Enum.</summary>
    public enum GridAreaPermission
    {
        Buildable = 0,
        /// <summary>
        /// PlaceAll shares 0 with Buildable, and Unbuildable shares 1 with Tileable, so code cannot
        /// tell these pairs apart.
        /// </summary>
        PlaceAll = Buildable,
        Tileable = 1,
        Unbuildable = Tileable,
        Walkable = 2,
        BlockAll = 3
    }

    /// <summary>API-compatible enum for HorseCarePhase_Enum.</summary>
    public enum HorseCarePhase
    {
        NONE = 0,
        /// <summary>
        /// NotRequired is NONE, which is 0 and the default of this enum.
        /// </summary>
        NotRequired = NONE,
        Satisfied = 1,
        NeedsAttention = 2,
        Overdue = 3,
        Neglected = 4
    }

    /// <summary>API-compatible enum for HorseCareType_Enum.</summary>
    public enum HorseCareType
    {
        NONE = 0,
        PrimaryFood = 1,
        PowerFood = 2,
        Water = 3,
        RemoveManure = 4,
        PlaceStraw = 5,
        Brush = 6,
        Dentist = 7,
        HoofSmith = 8,
        Deworming = 9,
        OutsideTime = 10
    }

    /// <summary>API-compatible enum for HorseState_Enum.</summary>
    public enum HorseState
    {
        NONE = 0,
        InStable = 1,
        InPaddock = 2,
        InField = 3
    }

    /// <summary>API-compatible enum for HorseType_Enum.</summary>
    public enum HorseType
    {
        Personal = 0,
        /// <summary>
        /// Stablemate and Personal are both 0, which is the default of HorseType.
        /// </summary>
        Stablemate = Personal,
        Pension = 1
    }
}
