/*
 * Unlock identifiers grouped by name prefix (buildings, decoration, customers, employees,
 * services, finance, horses, land), numbered without gaps from 0 to 31.
 */
namespace SELTAVEL
{
    /// <summary>API-compatible enum for UnlockType_Enum.</summary>
    public enum UnlockType
    {
        NONE = 0,
        /// <summary>
        /// Alias with the same value as NONE, so both names compare equal and stand for 0.
        /// </summary>
        None = NONE,
        /// <summary>
        /// LOCKED (1) is distinct from NONE (0); the feature-specific values begin at 2.
        /// </summary>
        LOCKED = 1,
        Buildings_Storage = 2,
        Buildings_ManureStorage = 3,
        Buildings_StableSmall = 4,
        Buildings_StableBig = 5,
        Buildings_PaddockSmall = 6,
        Buildings_PaddockBig = 7,
        Buildings_Fields = 8,
        Buildings_DogHouse = 9,
        Buildings_Lawnmower = 10,
        Buildings_Windmill = 11,
        Buildings_Stage1 = 12,
        Buildings_Stage2 = 13,
        Decoration_Tiles = 14,
        Decoration_Trees = 15,
        Decoration_Statues = 16,
        Decoration_Lights = 17,
        Customers_Pension = 18,
        Customers_Riders = 19,
        Employees_Caregivers = 20,
        Employees_Trainers = 21,
        Service_Manure = 22,
        Service_ManureSpeed = 23,
        Service_Delivery = 24,
        Service_DeliverySpeed = 25,
        SocialMedia = 26,
        Financial_Mortgage = 27,
        Horses_Buy = 28,
        Horses_Unicorn = 29,
        BuyLand_FirstRing = 30,
        BuyLand_SecondRing = 31
    }
}
