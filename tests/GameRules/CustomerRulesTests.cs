/*
 * Tests a rider's price check and complaint strikes in a small world with only a TimeManager and
 * an UnlockManager. The price check gives a complaint tier with a strike count, and strikes make a
 * customer want to leave only after the pension unlock, until they fade over time.
 */
using SELTAVEL;
using UnityEngine;
using Xunit;

namespace Tests.GameRules
{
    public class CustomerRulesTests
    {
        /// <summary>
        /// Builds the two managers the customer rules read, then loads an empty save so no unlocks
        /// are earned.
        /// </summary>
        private static void World()
        {
            UnityHost.Reset();
            UnityHost.BuildScene(() =>
            {
                new GameObject("TimeManager").AddComponent<TimeManager>();
                new GameObject("UnlockManager").AddComponent<UnlockManager>();
            });
            UnlockManager.Instance.Do_ReadData(new SaveFile());           // a new game
        }

        /// <summary>
        /// Difficulty is a fraction of one, so 0 and 1 give the easiest and the hardest rider.
        /// </summary>
        private static CustomerData Rider(float difficulty) =>
            new CustomerData("Anna", Gender.Female, 1, CustomerType.Rider, new Percentage(difficulty), 0);

        [Theory]
        [InlineData(0f, 70, true, ComplaintType.BitExpensive, 1)]     // a stage 1 ride is worth 60 to an easy rider
        [InlineData(0f, 100, false, ComplaintType.VeryExpensive, 2)]
        [InlineData(0f, 200, false, ComplaintType.Unaffordable, 3)]
        [InlineData(1f, 70, true, ComplaintType.NONE, 0)]             // and 90 to the hardest
        public void Ride_price_check_gives_the_complaint_tier_and_strikes(float difficulty, int price, bool pays, ComplaintType type, int strikes)
        {
            World();
            // Stage 1 ride at the given price. A complaint text is expected exactly when the
            // complaint type is not NONE.
            bool willPay = Rider(difficulty).Do_CheckWillPayForRide(1, price, out ComplaintType complaintType, out LocString complaint, out int strikeCount);

            Assert.Equal(pays, willPay);
            Assert.Equal(type, complaintType);
            Assert.Equal(strikes, strikeCount);
            Assert.Equal(type != ComplaintType.NONE, complaint != null);
        }

        [Fact]
        public void Customer_wants_to_leave_after_too_many_strikes_until_they_fade()
        {
            World();
            CustomerData rider = Rider(0f);                             // 3 strikes allowed
            // 2 + 3 = 5 strikes, more than the 3 this rider allows.
            rider.Do_Complain(ComplaintType.VeryExpensive, LocString.Null, 2, false);
            rider.Do_Complain(ComplaintType.Unaffordable, LocString.Null, 3, false);
            Assert.False(rider.Get_WantsToLeave());                    // customers can't leave before pension is unlocked

            Assert.True(UnlockManager.Instance.Do_AddUnlock(UnlockType.Customers_Pension));
            Assert.True(rider.Get_WantsToLeave());

            // After 15 days the strikes are old enough to fade, so the rider stays again.
            for (int day = 0; day < 15; day++) TimeManager.Instance.Do_SetToNextDay();
            Assert.False(rider.Get_WantsToLeave());                    // strikes fade after two weeks
        }
    }
}
