/*
 * Tests game rules that need little or no scene. Clock time counts in ten-minute steps, and the
 * calendar has 4 months of 4 weeks. Percentages are thousandths clamped to a whole, VAT brackets
 * follow the kind of money, and the building database prices stages and filters them by saved
 * unlocks. App versions compare by three numeric parts.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SELTAVEL;
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    /// <summary>The game's rules that need no scene: time, money, buildings, versions.</summary>
    public class RulesTests
    {
        [Fact]
        public void GameTime_counts_ten_minute_steps_and_compares()
        {
            // 7 steps of ten minutes add 70 minutes to 9:00, giving 10:10. Adding 11 steps adds
            // 110 minutes, giving 12:00.
            var time = new GameTime(9, 7);                       // 7 steps carry into the hour
            Assert.Equal("10:10", time.Get_StringClockStyle());
            time.Do_AddMinuteSteps(11);
            Assert.Equal("12:00", time.Get_StringClockStyle());
            time.Do_RemoveMinuteSteps(1);
            Assert.Equal("11:50", time.Get_StringClockStyle());

            Assert.True(GameTime.DayStartTime.Get_IsBefore(time));
            Assert.True(GameTime.DayEndTime.Get_IsAfter(time));
            // 49 steps, 490 minutes, lie between 11:50 and the day's end time.
            Assert.Equal(49, GameTime.DayEndTime.Get_TimeSpan(time).Get_TotalMinuteSteps());
            Assert.Equal("19:00", new GameTime(19, 0).Get_StringClockStyle());
            Assert.True(GameTime.Null.Get_IsNull());
        }

        [Fact]
        public void GameDate_has_four_months_of_four_weeks()
        {
            var date = new GameDate(1, 3, 27);                   // last day of a year
            // A year is 4 × 28 = 112 days. Year 1, month 3, day 27 is 112 + 84 + 27 = 223, the
            // last day before year 2.
            Assert.Equal(2 * 112 - 1, date.Get_TotalDays());
            date.Do_AddDay();
            Assert.Equal(new GameDate(2, 0, 0), date);
            // Day 25 plus 5 is day 30 of the year, which is 28 + 2: month 1, day 2.
            Assert.Equal(new GameDate(0, 1, 2), new GameDate(0, 0, 25) + 5);
            // Day 10 is 10 mod 7 = 3 in the week.
            Assert.Equal(3, new GameDate(10).Get_DayOfWeek());
            // Day 114 (112 + 2) minus day 84 (3 × 28) gives 30.
            Assert.Equal(30, new GameDate(1, 0, 2).Get_DaysSince(new GameDate(0, 3, 0)));
            Assert.True(new GameDate(0, 2, 0).CompareTo(new GameDate(0, 1, 27)) > 0);
        }

        [Fact]
        public void Percentage_is_clamped_to_thousand_points()
        {
            Assert.Equal(1000, new Percentage(1500).PointsValue);
            Assert.Equal(0, new Percentage(-3).PointsValue);
            // A float is read as a fraction of one, so 0.25 becomes 250 points.
            Assert.Equal(250, new Percentage(0.25f).PointsValue);
            // 136 points show as 13.6%, written with this culture's comma. Without the decimals
            // flag, 250 shows as a whole "25%".
            Assert.Equal("13,6%", new Percentage(136).Get_PercentageString(true));
            Assert.Equal("25%", new Percentage(250).Get_PercentageString());
            // The reversed value is 1000 - 250 = 750.
            Assert.Equal(750, new Percentage(250).Get_ReversedPointsValue());
        }

        [Fact]
        public void VAT_brackets_follow_the_kind_of_money()
        {
            Assert.Equal(VatType.TwentyOneTwoThirds, VAT.Get_Type(FinancialHistoryType.Inc_Rec_Pension));
            Assert.Equal(VatType.Nine, VAT.Get_Type(FinancialHistoryType.Inc_Rec_Riders));
            Assert.Equal(VatType.TwentyOne, VAT.Get_Type(FinancialHistoryType.Exp_Construction));
            Assert.Equal(VatType.NONE, VAT.Get_Type(FinancialHistoryType.Inc_Grandma));

            // With the flag false, 100 is taken as excluding VAT, so 21% adds 21. With it true,
            // 121 already includes the 21 and excluded comes to 100.
            Assert.Equal(21, VAT.Get_VAT(100, VatType.TwentyOne, false, out int excluded));
            Assert.Equal(100, excluded);
            Assert.Equal(21, VAT.Get_VAT(121, VatType.TwentyOne, true, out excluded));
            Assert.Equal(100, excluded);
            // The NONE bracket adds no VAT, and excluded equals the full amount.
            Assert.Equal(0, VAT.Get_VAT(500, VatType.NONE, true, out excluded));
            Assert.Equal(500, excluded);
        }

        [Fact]
        public void BuildingDatabase_prices_builds_upgrades_and_filters_by_unlock()
        {
            Assert.Equal(10000, BuildingDatabase.Get_BuildCost("storage_0"));
            // A later stage's build cost equals the upgrade cost from the stage before it.
            Assert.Equal(22500, BuildingDatabase.Get_BuildCost("shed_1"));          // the difference with shed_0
            Assert.Equal(22500, BuildingDatabase.Get_UpgradeCost("shed_0"));
            // The last shed stage has no upgrade, shown by -1.
            Assert.Equal(-1, BuildingDatabase.Get_UpgradeCost("shed_2"));
            Assert.True(BuildingDatabase.Get_CanUpgrade("storage_0", out string next));
            Assert.Equal("storage_1", next);
            Assert.Equal("4x4", BuildingDatabase.Get_Entry("storage_0").sizeString);

            Game.Fresh();
            var unlocks = Game.Add<UnlockManager>();
            // The unlocks are written in the same list and data-key form the UnlockManager reads
            // from a save: the storage unlock and the stage-1 unlock.
            var saved = new SavableList_Json<SavedUnlock>("unlocks");
            saved.Do_AddValue(new SavedUnlock { unlockType = UnlockType.Buildings_Storage, earnedOnDay = 3 });
            saved.Do_AddValue(new SavedUnlock { unlockType = UnlockType.Buildings_Stage1, earnedOnDay = 4 });
            var data = new SaveFileData("unlockmanager");
            saved.Do_Save(data);
            var save = new SaveFile();
            save.Do_AddData(data);
            unlocks.Do_ReadData(save);

            // Only entries whose unlocks are present are buildable. The stage-1 unlock allows
            // shed_1, but storage_1 still needs an unlock of its own.
            var buildable = BuildingDatabase.Get_BuildableEntries(0).Select(e => e.typeID).ToList();
            Assert.Contains("storage_0", buildable);                         // unlocked
            Assert.DoesNotContain("manure_0", buildable);                     // not unlocked
            Assert.DoesNotContain("storage_1", buildable);                    // stage 1 needs its own unlock
            Assert.Contains("shed_1", buildable);                             // the next shed stage, with the stage unlock
            Assert.DoesNotContain("shed_2", buildable);
            // The viewable list with argument 1 does include storage_1, which the buildable list
            // above leaves out.
            Assert.Contains("storage_1", BuildingDatabase.Get_ViewableEntries(1).Select(e => e.typeID));
        }

        [Fact]
        public void AppVersion_compares_three_numbers()
        {
            // Parts compare as numbers, so 10 beats 9 where a text comparison would not.
            Assert.True(new AppVersion("1.10.0").Get_IsSameOrNewer(new AppVersion("1.9.9")));
            Assert.False(new AppVersion("1.2.3").Get_IsSameOrNewer(new AppVersion("1.2.4")));
            Assert.True(new AppVersion("2.0.0").Get_IsSameOrOlder(new AppVersion("2.0.0")));
            // Fewer than three parts, or a part that is not a number, give a null version.
            Assert.True(new AppVersion("1.2").isNull);
            Assert.True(new AppVersion("1.x.3").isNull);

            Game.Fresh();
            // Get_IsValidVersion compares its bounds with this host version, the same value
            // Application.version returns below.
            UnityHost.Version = "1.4.2";
            Assert.True(AppVersion.Get_IsValidVersion("1.4.0", "1.5.0"));
            // A minimum above 1.4.2, or a maximum below it, rejects the current version. An empty
            // bound is left open.
            Assert.False(AppVersion.Get_IsValidVersion("1.4.3", ""));
            Assert.False(AppVersion.Get_IsValidVersion("", "1.4.1"));
            Assert.True(AppVersion.Get_IsValidVersion("", ""));              // no bounds: shown to every version
            Assert.Equal("1.4.2", new AppVersion(Application.version).ToString());
        }
    }
}
