/*
 * Tests that a played price event only changes prices from the next day on. The test advances days
 * through the TimeManager and tells the EventManager about each new day, then reads the multiplier
 * for the event's type and for an unrelated storage type.
 */
using SELTAVEL;
using UnityEngine;
using Xunit;

namespace Tests.GameRules
{
    public class EventRulesTests
    {
        [Fact]
        public void A_planned_price_event_changes_prices_from_tomorrow_for_its_duration()
        {
            UnityHost.Reset();
            UnityHost.BuildScene(() =>
            {
                new GameObject("TimeManager").AddComponent<TimeManager>();
                new GameObject("EventManager").AddComponent<EventManager>();
            });
            EventManager.Instance.Do_ReadData(new SaveFile());          // a save without event records
            // The 25 shows below as a multiplier of 1.25 for horse prices.
            var horseSale = new SaveEvent((int)EventType.PriceChange_Horses, 0, 1, 2, 0, 25, "Paardenmarkt", "");

            EventManager.Instance.Test_PlayEvent(horseSale);
            Assert.Equal(1f, EventManager.Instance.Get_ActiveEventMultiplier(EventType.PriceChange_Horses));

            void nextDay()
            {
                TimeManager.Instance.Do_SetToNextDay();
                // The EventManager is told of each new day here explicitly, in the order day
                // first, then event update.
                EventManager.Instance.On_StartOfDay(TimeManager.Instance.CurrentDay);
            }
            nextDay();
            Assert.Equal(1.25f, EventManager.Instance.Get_ActiveEventMultiplier(EventType.PriceChange_Horses), 3);
            // Hay prices stay at 1, so the event only touches its own price type.
            Assert.Equal(1f, EventManager.Instance.Get_ActiveEventMultiplier(StorageType.Hay));
            nextDay();
            Assert.Equal(1.25f, EventManager.Instance.Get_ActiveEventMultiplier(EventType.PriceChange_Horses), 3);
            nextDay();
            // On the third day the multiplier is back to 1, so the event lasted two days.
            Assert.Equal(1f, EventManager.Instance.Get_ActiveEventMultiplier(EventType.PriceChange_Horses));
        }
    }
}
