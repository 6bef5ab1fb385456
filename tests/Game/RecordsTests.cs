/*
 * Tests saved game records and the care timers. Letters, mortgages and schedule data are written
 * to a SaveFile under data keys, turned into bytes and read back. Mortgages draw money, start
 * repaying after a set number of weeks and pay off an annuity weekly, driven by the TimeManager's
 * days. A stabled horse's water timer moves through care phases minute step by minute step and
 * costs health when neglected.
 */
using System.Collections.Generic;
using System.Linq;
using SELTAVEL;
using Xunit;

namespace Tests.Game
{
    /// <summary>Saved records of the game: mortgages, letters, the horses' care timers.</summary>
    public class RecordsTests
    {
        /// <summary>
        /// Starts a fresh world with a TimeManager and advances it the given number of days.
        /// Mortgages and letters in these tests read the current day from it.
        /// </summary>
        static TimeManager time_AtDay(int day)
        {
            Game.Fresh();
            var time = Game.Add<TimeManager>();
            for (int i = 0; i < day; i++) time.Do_SetToNextDay();
            return time;
        }

        [Fact]
        public void Records_survive_the_save_file_as_json_bytes()
        {
            time_AtDay(0);
            var letters = new List<Letter>
            {
                Letter.Reward_Money(4, "Oma", new LocString("Localization_Events", "[LETTER_REWARD]", "500"), 500, FinancialHistoryType.Inc_Reward),
                new Letter(6, "Bank", LocString.SKIP("Welkom")),
            };
            // Delivers only the first letter, so after the round trip one reads as Delivered and
            // the other as NotDelivered.
            letters[0].Do_Deliver();
            // 160 points is 16% a year. The mortgage starts at day 2 and repaying waits 2 weeks: 2
            // + 2 × 7 gives the PaymentStartDay of 16 checked below.
            var mortgage = new Mortgage(100000, new Percentage(160), MortgageType.Annuity, 2, 2, 10);
            // Drawing 30000 of the 100000 leaves 70000 to draw and 30000 to repay.
            mortgage.Do_PayWithMortgage(30000);

            var save = new SaveFile();
            ReadWriteUtility.Do_WriteData(letters, save);
            ReadWriteUtility.Do_WriteData(new[] { mortgage }, save);
            // The overload with an explicit key stores these records apart from the ones under
            // Mortgage.dataKey.
            ReadWriteUtility.Do_WriteData(new[] { new Mortgage(5000, new Percentage(100), MortgageType.Annuity, 0, 1, 4) }, "mortgage_old", save);
            ReadWriteUtility.Do_WriteData(new[] { new ScheduleData_Delivery(true, 3, new[] { new Delivery(StorageType.Hay, 40), new Delivery(StorageType.Straw, 25) }) }, save);
            ReadWriteUtility.Do_WriteData(new[] { new ScheduleData_Mail(letters[1]) }, save);
            // Serializing to bytes and back checks that every record survives the full save
            // format, not just the in-memory SaveFile.
            SaveFile loaded = SaveFile.Do_DeserializeFromBytes(SaveFile.Do_SerializeToBytes(save));

            // Ordering by DeliveredDay puts the day-4 reward letter first and the day-6 welcome
            // letter second.
            var readLetters = ReadWriteUtility.Do_ReadData<Letter>(Letter.dataKey, loaded).OrderBy(l => l.DeliveredDay).ToList();
            Assert.Equal(2, readLetters.Count);
            Assert.Equal(LetterStatus.Delivered, readLetters[0].Status);
            Assert.Equal("[LETTER_REWARD]", readLetters[0].Get_LocString().key);
            Assert.Equal(new[] { "500" }, readLetters[0].Get_LocString().parameters);
            Assert.Equal(LetterStatus.NotDelivered, readLetters[1].Status);     // a new letter waits for the postman
            // LocString.SKIP keeps "Welkom" as literal text, so skipLoc is set and the key holds
            // that text.
            Assert.True(readLetters[1].Get_LocString().skipLoc);
            Assert.Equal("Welkom", readLetters[1].Get_LocString().key);

            Mortgage readMortgage = Assert.Single(ReadWriteUtility.Do_ReadData<Mortgage>(Mortgage.dataKey, loaded));
            Assert.Equal(MortgagePhase.Open, readMortgage.MortgagePhase);
            Assert.Equal(MortgageType.Annuity, readMortgage.MortgageType);
            Assert.Equal(160, readMortgage.InterestPerYear.PointsValue);
            Assert.Equal(70000, readMortgage.AmountLeft);
            Assert.Equal(30000, readMortgage.AmountToRepay);
            Assert.Equal(16, readMortgage.PaymentStartDay);
            Assert.Equal(5000, Assert.Single(ReadWriteUtility.Do_ReadData<Mortgage>("mortgage_old", loaded)).AmountTotal);   // kept under its own key

            // The keyless writes above are read back under these lowercase type-based keys.
            var delivery = Assert.Single(ReadWriteUtility.Do_ReadData<ScheduleData_Delivery>("scheduledata_delivery", loaded));
            Assert.True(delivery.IsSpeedDelivery);
            Assert.Equal(new[] { (StorageType.Hay, 40), (StorageType.Straw, 25) }, delivery.Get_Deliveries().Select(d => (d.type, d.amount)).OrderBy(d => d.type));
            Letter mailed = Assert.Single(Assert.Single(ReadWriteUtility.Do_ReadData<ScheduleData_Mail>("scheduledata_mail", loaded)).Get_Letters());
            Assert.Equal(6, mailed.DeliveredDay);
            Assert.Equal("Welkom", mailed.Get_LocString().key);
        }

        [Fact]
        public void Mortgage_opens_then_repays_its_annuity_in_the_agreed_weeks()
        {
            var time = time_AtDay(0);
            // This mortgage starts at day 0 and waits 2 weeks, so repaying starts at day 14. It
            // has 10 weekly payments.
            var mortgage = new Mortgage(100000, new Percentage(160), MortgageType.Annuity, 0, 2, 10);
            mortgage.Do_PayWithMortgage(50000);
            // Only 50000 was left, so the second draw takes 50000, leaving 0 to draw and 100000 to
            // repay.
            mortgage.Do_PayWithMortgage(60000);                                  // only what is left can be drawn
            Assert.Equal(0, mortgage.AmountLeft);

            for (int i = 0; i < 13; i++) time.Do_SetToNextDay();
            // After 13 days it is day 13, one day before the start. The 14th day turns the phase
            // to Repaying.
            Assert.False(mortgage.Get_ShouldStartRepaying());
            time.Do_SetToNextDay();
            Assert.True(mortgage.Get_ShouldStartRepaying());
            Assert.Equal(MortgagePhase.Repaying, mortgage.MortgagePhase);

            mortgage.Do_WeeklyPayments(3, out int paid, out int interest);      // not the payment day
            Assert.Equal(0, paid + interest);

            var weeks = new List<(int paid, int interest)>();
            // The cap of 20 weeks stops the loop if the amount to repay never reaches zero.
            while (mortgage.AmountToRepay > 0 && weeks.Count < 20)
            {
                mortgage.Do_WeeklyPayments(mortgage.PaymentDayOfTheWeek, out paid, out interest);
                weeks.Add((paid, interest));
            }
            Assert.Equal(10, weeks.Count);
            // A year holds 4 months of 4 weeks, 16 weeks in all, so 16% a year is 1% of 100000 a
            // week.
            Assert.Equal(1000, weeks[0].interest);                              // 16% a year is 1% a week
            Assert.Equal(100000, weeks.Sum(w => w.paid));
            int annuity = weeks[0].paid + weeks[0].interest;
            // The first nine weeks pay the same annuity within 2, which allows for rounding. The
            // tenth pays whatever is left and is left out of the check.
            Assert.All(weeks.Take(9), w => Assert.InRange(w.paid + w.interest, annuity - 2, annuity));
            Assert.Equal(annuity, mortgage.Get_WeekAnnuity());

            mortgage.Do_MarkAsClosed();
            Assert.Equal(MortgagePhase.Closed, mortgage.MortgagePhase);
            // The time still stands at day 14, so that is the pay-off day.
            Assert.Equal(14, mortgage.PayedOffOnDay);

            // It starts at day 14 with no waiting weeks, so it is due now. Since nothing was drawn
            // it closes at once instead of repaying.
            var unused = new Mortgage(20000, new Percentage(100), MortgageType.Annuity, 14, 0, 10);
            Assert.True(unused.Get_ShouldStartRepaying());
            Assert.Equal(MortgagePhase.Closed, unused.MortgagePhase);           // nothing drawn: nothing to repay

            var interestFree = new Mortgage(10000, new Percentage(5), MortgageType.Annuity, 0, 0, 10);   // 0.5% a year: no weekly interest
            interestFree.Do_PayWithMortgage(10000);
            // With no weekly interest, the annuity is 10000 spread over 10 weeks: 1000.
            Assert.Equal(1000, interestFree.Get_WeekAnnuity());
        }

        [Fact]
        public void Daily_care_goes_from_satisfied_to_neglected_and_costs_health()
        {
            time_AtDay(0);
            // The UnlockManager is given an empty save before the horse is made.
            Game.Add<UnlockManager>().Do_ReadData(new SaveFile());            // a new game: nothing earned yet
            Game.Add<HorseManager>();
            var horse = new HorseData_Stabled(HorseType.Personal, 0, HorseCareProfile.Get_PersonalCareProfile());
            // Reads only the water timer's phase and discards the time left.
            HorseCarePhase phase() { horse.Get_TimerState(HorseCareType.Water, out var p, out _); return p; }
            void steps(int n) { for (int i = 0; i < n; i++) horse.On_MinuteStep(); }

            Assert.Equal(HorseCarePhase.Satisfied, phase());
            Assert.Equal(ExclemationState.NONE, horse.Get_ExclemationState());
            int health = horse.Get_Health().PointsValue;
            // Ending a day while satisfied raises health.
            horse.On_EndOfDay(0);
            Assert.True(horse.Get_Health().PointsValue > health);             // cared for: the day does it good

            // A new day resets the water timer, so the horse needs attention.
            horse.On_StartOfDay(1);
            Assert.Equal(HorseCarePhase.NeedsAttention, phase());
            Assert.Equal(ExclemationState.Yellow, horse.Get_ExclemationState());
            // 50 minute steps keep it at NeedsAttention, and the 51st makes it Overdue, with the
            // exclamation turning from yellow to red.
            steps(50);
            Assert.Equal(HorseCarePhase.NeedsAttention, phase());
            steps(1);
            Assert.Equal(HorseCarePhase.Overdue, phase());
            Assert.Equal(ExclemationState.Red, horse.Get_ExclemationState());
            health = horse.Get_Health().PointsValue;
            // 51 more steps make the water timer Neglected, and health drops below what it was
            // when the timer became overdue.
            steps(51);
            Assert.Equal(HorseCarePhase.Neglected, phase());
            Assert.True(horse.Get_Health().PointsValue < health);
            Assert.False(horse.Get_HasBeenCaredFor());

            horse.Get_TimerState(HorseCareType.Dentist, out HorseCarePhase dentist, out GameTime left);
            Assert.Equal(HorseCarePhase.Satisfied, dentist);                    // long care lasts 56 days
            // A day is 144 ten-minute steps (24 hours × 6), so more than 55 days are left on the
            // dentist timer.
            Assert.True(left.Get_TotalMinuteSteps() > 55 * 144);
        }
    }
}
