/*
 * Keeps the player's money, VAT totals, a ledger of dated transactions and the list of mortgages,
 * and runs the daily, weekly and monthly bookkeeping. Every balance change goes through
 * do_AddMoney or do_SubtractMoney, which record a ledger entry, clamp the balance, raise
 * onMoneyChange, refresh the cash UI, play a sound and add the VAT share to the collected or paid
 * total. On_StartOfDay drives the schedule: mortgages every day, then wages, building costs and
 * the income check on day of week 0, and VAT settlement on day of month 0. On_EndOfDay shifts the
 * interest offered for new mortgages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MiriNor;
using UnityEngine;
using UnityEngine.Events;

namespace SELTAVEL
{
    public class FinanceManager : Singleton<FinanceManager>, IStartOfDay, IEndOfDay
    {
        public const string dataKey = "finances";
        const string oldMortgageKey = "mortgage_old";

        /// <summary>
        /// Static event raised with the new balance after loading and after every change made
        /// through the add and subtract helpers.
        /// </summary>
        public static UnityEvent<int> onMoneyChange { get; private set; } = new();

        public int Money { get { return money.value; } }

        public int CollectedVAT { get { return collectedVAT.value; } }
        public int PayedVAT { get { return payedVAT.value; } }

        private SavableInt money = new("money");

        /// <summary>
        /// Each entry packs one transaction as (day, amount, FinancialHistoryType cast to int).
        /// </summary>
        private SavableList_Vector3Int financialHistory = new("history");

        private SavableBool canAddNewMortgage = new("mortgage_canrenew", false);
        /// <summary>
        /// Interest offered for the next mortgage; it drifts at end of day in the direction held by
        /// isMortgageInterestGoingUp.
        /// </summary>
        private SavablePercentage newMortgageInterest = new("mortgage_interest", 0.4f);
        private SavableBool isMortgageInterestGoingUp = new("mortgage_interestdirection", true);

        private SavableInt collectedVAT = new("collected_vat");
        private SavableInt payedVAT = new("payed_vat");
        private List<Mortgage> mortgages = new();
        /// <summary>
        /// Mortgages moved here once fully repaid, so they are kept in the save but no longer take
        /// part in payments or limits.
        /// </summary>
        private List<Mortgage> oldMortgages = new();

        #region Saving
        public void Do_ReadData(SaveFile saveFile)
        {
            ReadWriteUtility.Do_ReadData(dataKey, this, saveFile);

            // Raised after reading so listeners show the loaded balance rather than the one from
            // before the load.
            onMoneyChange?.Invoke(money.value);

            // Mortgages are stored apart from the savable fields, so they are read with their own
            // keys after the main block.
            mortgages = ReadWriteUtility.Do_ReadData<Mortgage>("mortgage", saveFile).ToList();
            oldMortgages = ReadWriteUtility.Do_ReadData<Mortgage>(oldMortgageKey, saveFile).ToList();
        }

        public void Do_WriteData(SaveFile saveFile)
        {
            ReadWriteUtility.Do_WriteData(dataKey, this, saveFile);
            ReadWriteUtility.Do_WriteData(mortgages, saveFile);
            ReadWriteUtility.Do_WriteData(oldMortgages, oldMortgageKey, saveFile);
        }
        #endregion

        /// <summary>
        /// Each mortgage-interest buff cuts the stored value by 10% before it is mapped into the 10
        /// to 50 range. Example: a stored 0.4 with both buffs gives 0.4 × 0.9 × 0.9 = 0.324, then
        /// Lerp(10, 50, 0.324) = 22.96, which rounds to 23; with no buffs it is 26.
        /// </summary>
        public Percentage Get_NewMortgageInterest()
        {
            float value = newMortgageInterest.PercentageValue;

            if (UnlockManager.Instance.Get_HasBuff(BuffType.Lower_MortgageInterest1))
            {
                value *= 0.9f;
            }

            if (UnlockManager.Instance.Get_HasBuff(BuffType.Lower_MortgageInterest2))
            {
                value *= 0.9f;
            }

            // Mathf.Lerp clamps its factor to 0..1, so the result stays between 10 and 50 whatever
            // the stored value is.
            return new(Mathf.RoundToInt(Mathf.Lerp(10, 50, value)));
        }

        #region IStartOfDay
        public void On_StartOfDay(int day)
        {
            //We start counting at day 1
            if (day == 0) { return; }

            // Mortgages run every day after day 0, not just on the weekly payday; each mortgage is
            // handed the day of the week.
            do_PayMortgages();

            var date = TimeManager.Instance.CurrentDate;

            if (date.Get_DayOfWeek() == 0)
            {
                do_PayWeeklyWages(day);
                do_PayWeeklyCosts(day);
                do_CheckIncomeStatement(day);
            }

            if (date.Get_DayOfMonth() == 0)
            {
                Do_SettleVAT();
            }
        }
        #endregion

        #region IEndOfDay
        public void On_EndOfDay(int day)
        {
            do_SetNewInterest();
        }
        #endregion

        /// <summary>
        /// Once a day there is a chance to reverse the drift direction, then the stored interest
        /// moves by a random step that way.
        /// </summary>
        private void do_SetNewInterest()
        {
            System.Random random = new(TimeManager.Instance.CurrentDay);

            // When the roll lands on 8, the direction flips, so rises or falls persist for runs of
            // days.
            if (PredRandom.Range(0, 20) == 8)
            {
                isMortgageInterestGoingUp.BoolValue = !isMortgageInterestGoingUp.BoolValue;
            }

            int valueToAdd = PredRandom.Range(0, 30);

            if (!isMortgageInterestGoingUp.BoolValue)
            {
                valueToAdd = -valueToAdd;
            }

            newMortgageInterest.PointsValue += valueToAdd;
        }

        #region Wages & Costs
        /// <summary>
        /// Staff hired less than 7 days ago are paid in proportion to the days worked, rounded up.
        /// Example: a weekly salary of 700 hired 3 days ago costs ceil(700 / 7 × 3) = 300.
        /// </summary>
        private void do_PayWeeklyWages(int day)
        {
            int cost = 0;
            var employees = EmployeeManager.Instance.Get_EmployeesHired();
            foreach (var employee in employees)
            {
                var daysSince = TimeManager.Instance.CurrentDay - employee.HiredOnDay;
                if (daysSince < 7)
                {
                    cost += Mathf.CeilToInt(employee.WeeklySalary / 7f * daysSince);
                }
                else
                {
                    cost += employee.WeeklySalary;
                }
            }

            // Returns early so no ledger entry, analytics event or notice is made when there is no
            // one to pay.
            if (cost == 0)
            {
                return;
            }

            Analytics.Do_LogPayWages(cost, employees.Count());

            // Forced, so wages are taken even if the balance goes negative.
            Instance.Do_ForceSubtractMoney(cost, day, FinancialHistoryType.Exp_Rec_Wage);
            NotificationManager.Instance.Do_AddNotification(new Notification(TimeManager.Instance.CurrentDay, NotificationType.Info, new LocString("Localization_Events", "[FINANCE_PAYED_WAGES]", new string[] { Do_FormatMoney(cost) })));
        }

        /// <summary>
        /// Adds up the energy and insurance costs from each building's database entry and charges
        /// each total as its own ledger entry; a zero total is skipped.
        /// </summary>
        private void do_PayWeeklyCosts(int day)
        {
            var buildings = BuildingManager.Instance.Get_Instances();

            int costEnergyTotal = 0;
            int costInsuranceTotal = 0;

            foreach (var building in buildings)
            {
                var entry = BuildingDatabase.Get_Entry(building.TypeID);
                costEnergyTotal += entry.energyCosts;
                costInsuranceTotal += entry.insuranceCosts;
            }

            if (costEnergyTotal != 0)
            {
                Analytics.Do_LogPayEnergyCosts(costEnergyTotal);
                Instance.Do_ForceSubtractMoney(costEnergyTotal, day, FinancialHistoryType.Exp_Rec_Energy);
                NotificationManager.Instance.Do_AddNotification(new Notification(TimeManager.Instance.CurrentDay, NotificationType.Info, new LocString("Localization_Events", "[FINANCE_PAYED_POWER]", new string[] { Do_FormatMoney(costEnergyTotal) })));
            }

            if (costInsuranceTotal != 0)
            {
                Analytics.Do_LogPayInsuranceCosts(costInsuranceTotal);
                Instance.Do_ForceSubtractMoney(costInsuranceTotal, day, FinancialHistoryType.Exp_Rec_Insurance);
                NotificationManager.Instance.Do_AddNotification(new Notification(TimeManager.Instance.CurrentDay, NotificationType.Info, new LocString("Localization_Events", "[FINANCE_PAYED_INSURANCE]", new string[] { Do_FormatMoney(costInsuranceTotal) })));
            }
        }

        private void do_CheckIncomeStatement(int day)
        {
            Computer_IncomeStatement.Get_IncomeStatement(new GameDate(day - 7), new GameDate(day), out var financialData, out var totalExpense, out var totalIncome, out var totalProfit, out var totalVAT);

            if (totalExpense > totalProfit)
            {
                int percentage = Mathf.RoundToInt(((float)totalExpense / totalProfit) * 100);
            }
        }
        #endregion

        public int Get_UnclaimedMoney()
        {
            int total = 0;

            // Only stables and fields are counted toward unclaimed money.
            foreach (var building in BuildingManager.Instance.Get_Buildings<Instance_Stable>())
            {
                total += building.Get_UnclaimedMoney();
            }

            foreach (var building in BuildingManager.Instance.Get_Buildings<Instance_Field>())
            {
                total += building.Get_UnclaimedMoney();
            }

            return total;
        }

        public bool Get_HasEnoughMoney(int amount)
        {
            return true;
        }

        #region Add Money
        /// <summary>
        /// This overload books the transaction on the current day.
        /// </summary>
        public bool Do_AddMoney(int amount, FinancialHistoryType type)
        {
            int day = TimeManager.Instance.CurrentDay;

            return do_AddMoney(amount, day, type);
        }

        public bool Do_AddMoney(int amount, int day, FinancialHistoryType type)
        {
            return do_AddMoney(amount, day, type);
        }
        #endregion

        #region Subtract Money
        /// <summary>
        /// Both Do_SubtractMoney overloads force the payment, so the balance may go below zero.
        /// </summary>
        public bool Do_SubtractMoney(int amount, FinancialHistoryType type)
        {
            Do_ForceSubtractMoney(amount, type);

            return true;
        }

        public bool Do_SubtractMoney(int amount, int day, FinancialHistoryType type)
        {
            Do_ForceSubtractMoney(amount, day, type);

            return true;
        }

        public void Do_ForceSubtractMoney(int amount, FinancialHistoryType type)
        {
            int day = TimeManager.Instance.CurrentDay;

            do_SubtractMoney(amount, true, day, type);
        }

        public void Do_ForceSubtractMoney(int amount, int day, FinancialHistoryType type)
        {
            do_SubtractMoney(amount, true, day, type);
        }
        #endregion

        /// <summary>
        /// Pays the difference between collected and paid VAT and resets both totals. Example:
        /// collected 800 and paid 500 takes 300 and leaves paid at 0; collected 500 and paid 800
        /// gives -300, which do_SubtractMoney rejects as non-positive, so no money moves and paid
        /// keeps the 300 surplus for the next settlement.
        /// </summary>
        public void Do_SettleVAT()
        {
            int amountToSettle = collectedVAT.value - payedVAT.value;
            collectedVAT.value = 0;
            payedVAT.value = Mathf.Max(0, -amountToSettle);

            do_SubtractMoney(amountToSettle, true, TimeManager.Instance.CurrentDay, FinancialHistoryType.Exp_VAT);
        }

        /// <summary>
        /// Amounts of zero or less are refused with false and leave no trace.
        /// </summary>
        private bool do_AddMoney(int amount, int day, FinancialHistoryType type)
        {
            if (amount <= 0)
            {
                return false;
            }

            // A type equal to the enum's zero value changes the balance but makes no ledger entry.
            if (type != 0)
            {
                financialHistory.value.Add(new(day, amount, (int)type));
            }

            // Written as a comparison against MaxValue - amount so the check itself cannot
            // overflow; the balance is capped at int.MaxValue.
            if (money.value > int.MaxValue - amount)
            {
                money.value = int.MaxValue;
            }
            else
            {
                money.value += amount;
            }

            onMoneyChange?.Invoke(money.value);
            ResourceUI.Instance.On_CashUpdated();
            SoundEffects.Instance.Do_PlaySFX(SoundEffects.Type.MoneyInc);

            // The VAT part of the amount, as worked out by VAT for this transaction type, is added
            // to the collected total.
            int collected = VAT.Get_VAT(amount, VAT.Get_Type(type), true, out _);
            collectedVAT.value += collected;

            return true;
        }

        /// <summary>
        /// With force false, a balance lower than the amount refuses the payment; with force true
        /// the balance may go negative, down to int.MinValue.
        /// </summary>
        private bool do_SubtractMoney(int amount, bool force, int day, FinancialHistoryType type)
        {
            if (amount <= 0)
            {
                return false;
            }

            if (!force && money.value < amount)
            {
                return false;
            }

            if (type != 0)
            {
                financialHistory.value.Add(new(day, amount, (int)type));
            }

            // Since amount is positive here, MinValue + amount cannot overflow; this caps the
            // balance at int.MinValue.
            if (int.MinValue + amount > money.value)
            {
                money.value = int.MinValue;
            }
            else
            {
                money.value -= amount;
            }

            onMoneyChange?.Invoke(money.value);
            ResourceUI.Instance.On_CashUpdated();
            SoundEffects.Instance.Do_PlaySFX(SoundEffects.Type.MoneyExp);

            int payed = VAT.Get_VAT(amount, VAT.Get_Type(type), true, out _);
            payedVAT.value += payed;

            return true;
        }

        #region Mortgage
        public int Get_MortgageCount()
        {
            return mortgages.Count;
        }

        public IEnumerable<Mortgage> Get_Mortgages()
        {
            // Returns a copy, so callers can't add to or remove from the live list.
            return mortgages.ToArray();
        }

        public int Get_TotalMortgageValue()
        {
            int total = 0;

            foreach (var mortage in mortgages)
            {
                total += mortage.AmountTotal;
            }

            return total;
        }

        /// <summary>
        /// Only mortgages in the Open phase count, since that is the phase Do_PayWithMortgage draws
        /// from.
        /// </summary>
        public int Get_TotalMortgageValueLeft()
        {
            int total = 0;

            foreach (var mortage in mortgages)
            {
                if (mortage.MortgagePhase == MortgagePhase.Open)
                {
                    total += mortage.AmountLeft;
                }
            }

            return total;
        }

        public bool Get_HasMortgage(out int mortgageValueLeft)
        {
            mortgageValueLeft = Get_TotalMortgageValueLeft();

            return mortgageValueLeft != 0;
        }

        /// <summary>
        /// Walks the mortgages in list order, taking away each AmountLeft until the request is
        /// covered; phases are not checked here. Example: 300 against mortgages with 100 and 250
        /// left is covered at the second one.
        /// </summary>
        public bool Get_HasMortgageAmount(int amount)
        {
            if (amount == 0)
            {
                return true;
            }

            foreach (var mortgage in mortgages)
            {
                amount -= mortgage.AmountLeft;

                if (amount <= 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Needs the mortgage unlock, fewer than 15 active mortgages, and at least 7 days since the
        /// latest one began. Example: on day 20 the earliest allowed start is 13, so a mortgage
        /// begun on day 14 blocks a new one.
        /// </summary>
        public bool Get_CanGetNewMortgage()
        {
            if (!UnlockManager.Instance.Get_HasUnlock(UnlockType.Financial_Mortgage))
            {
                return false;
            }
            if (mortgages.Count == 15)
            {
                return false;
            }
            if (mortgages.Count == 0)
            {
                return true;
            }

            //7 days break between taking out a new mortgage
            int earliestDay = TimeManager.Instance.CurrentDay - 7;

            foreach (var mortgage in mortgages)
            {
                if (mortgage.StartDay > earliestDay)
                {
                    return false;
                }
            }

            return true;
        }

        public void Do_AddNewMortgage(Mortgage mortgage)
        {
            mortgages.Add(mortgage);

            ResourceUI.Instance.On_MortgageUpdated();
        }

        /// <summary>
        /// Pays from the open mortgage balances rather than the cash balance, so money.value and
        /// the VAT totals are left untouched.
        /// </summary>
        public bool Do_PayWithMortgage(int amount, FinancialHistoryType type)
        {
            return Do_PayWithMortgage(amount, TimeManager.Instance.CurrentDay, type);
        }

        public bool Do_PayWithMortgage(int amount, int day, FinancialHistoryType type)
        {
            int total = Get_TotalMortgageValueLeft();

            // Refused as a whole when the open balances can't cover it, so a failed call changes
            // nothing.
            if (amount > total)
            {
                return false;
            }

            if (type != 0)
            {
                financialHistory.value.Add(new(day, amount, (int)type));
            }

            // Drains open mortgages in list order. Example: 300 against open balances of 100 and
            // 250 takes 100 from the first and 200 from the second.
            foreach (var mortgage in mortgages)
            {
                if (mortgage.MortgagePhase == MortgagePhase.Open)
                {
                    int left = mortgage.AmountLeft;

                    if (amount <= left)
                    {
                        mortgage.Do_PayWithMortgage(amount);
                        amount = 0;
                        break;
                    }
                    else
                    {
                        mortgage.Do_PayWithMortgage(left);
                        amount -= left;
                    }
                }
            }

            if (amount != 0)
            {
                Debug.LogError(string.Format("Amount should be zero here: {0}", amount));
            }

            ResourceUI.Instance.On_MortgageUpdated();

            return true;
        }

        private void do_PayMortgages()
        {
            // Iterates a copy because fully repaid mortgages are removed from the list inside the
            // loop.
            var mortgagesClone = mortgages.ToArray();

            if (mortgagesClone.Length == 0)
            {
                return;
            }

            int amountPaid = 0;
            int interestPaid = 0;
            int amountLeft = 0;

            int dayOfWeek = TimeManager.Instance.CurrentDate.Get_DayOfWeek();

            foreach (var mortgage in mortgagesClone)
            {
                mortgage.Get_ShouldStartRepaying();

                mortgage.Do_WeeklyPayments(dayOfWeek, out int paid, out int interest);
                amountPaid += paid;
                interestPaid += interest;
                amountLeft += mortgage.AmountToRepay;

                // A mortgage closes once it is repaying and nothing is left to repay, and it moves
                // to oldMortgages, which frees a place under the 15-mortgage limit.
                if (mortgage.MortgagePhase == MortgagePhase.Repaying && mortgage.AmountToRepay == 0)
                {
                    mortgage.Do_MarkAsClosed();
                    mortgages.Remove(mortgage);
                    oldMortgages.Add(mortgage);

                    Analytics.Do_LogMortgagePaidOff(mortgage.AmountTotal);
                }
            }

            // Principal and interest become two ledger entries; a zero total is turned down by
            // do_SubtractMoney and makes no entry.
            Do_ForceSubtractMoney(amountPaid, TimeManager.Instance.CurrentDay, FinancialHistoryType.Exp_Rec_MortgagePayment);
            Do_ForceSubtractMoney(interestPaid, TimeManager.Instance.CurrentDay, FinancialHistoryType.Exp_Rec_MortgageInterest);
            Analytics.Do_LogMortgagePayment(amountPaid, interestPaid, amountLeft);
            do_CheckMortgageState();
        }

        private void do_CheckMortgageState()
        {
            bool hadCanAddNewMortgage = canAddNewMortgage.BoolValue;
            // Stores whether a new mortgage may be taken now, so the flag is saved with the rest
            // of the finances.
            canAddNewMortgage.BoolValue = Get_CanGetNewMortgage();
            bool hasCanAddNewMortage = canAddNewMortgage.BoolValue;
        }
        #endregion

        public IEnumerable<FinancialHistory> Get_FinancialHistory()
        {
            return Get_FinancialHistory(financialHistory.value);
        }

        /// <summary>
        /// Entries go into a HashSet, so ones the set finds equal appear once and the order is not
        /// guaranteed.
        /// </summary>
        public static IEnumerable<FinancialHistory> Get_FinancialHistory(IEnumerable<Vector3Int> v3Collection)
        {
            HashSet<FinancialHistory> set = new();

            foreach (var v in v3Collection)
            {
                set.Add(new(v));
            }

            return set;
        }

        /// <summary>
        /// Flattens entries into x, y, z triples for saving. Example: two entries give an array of
        /// 6 ints.
        /// </summary>
        public static int[] Get_FinancialHistoryCollection(IEnumerable<Vector3Int> v3Collection)
        {
            if (v3Collection == null || v3Collection.Count() == 0)
            {
                return new int[0];
            }

            var collection = new int[v3Collection.Count() * 3];

            int index = 0;

            foreach (var v in v3Collection)
            {
                collection[index] = v.x;
                collection[index + 1] = v.y;
                collection[index + 2] = v.z;
                index += 3;
            }

            return collection;
        }

        public static IEnumerable<Vector3Int> Do_ReadFinancialHistoryCollection(IEnumerable<int> collection)
        {
            List<Vector3Int> set = new();

            if (collection == null || collection.Count() == 0)
            {
                return set;
            }

            // The bound Count() - 2 drops a trailing incomplete triple. Example: 7 ints give two
            // vectors and the last int is ignored.
            for (int i = 0; i < collection.Count() - 2; i += 3)
            {
                set.Add(new(collection.ElementAt(i), collection.ElementAt(i + 1), collection.ElementAt(i + 2)));
            }

            return set;
        }

        /// <summary>
        /// Negative amounts are wrapped in a rich-text color tag with the given color; zero and
        /// positive amounts are left plain.
        /// </summary>
        public static string Do_FormatMoney(int amount, string negativeColor)
        {
            string money = do_FormatMoney(amount);

            if (amount >= 0)
            {
                return money;
            }
            else
            {
                return "<color=" + negativeColor + ">" + money + "</color>";
            }
        }

        public static string Do_FormatMoney(int amount, bool makeRedNegative = true)
        {
            if (!makeRedNegative)
            {
                return do_FormatMoney(amount);
            }

            return Do_FormatMoney(amount, "red");
        }

        /// <summary>
        /// Groups digits in threes from the right with dots, puts the euro sign in front and the
        /// minus before it. Example: -1234567 gives "-€1.234.567".
        /// </summary>
        static string do_FormatMoney(int amount)
        {
            bool wasNegative = amount < 0;
            amount = Mathf.Abs(amount);

            //Makes a string from the amount, doesn't support decimals
            string string1 = Mathf.Abs(amount).ToString();
            string string2 = string.Empty;
            int index = 0;
            for (int i = string1.Length - 1; i >= 0; i--)
            {
                // A dot is inserted before every fourth digit counted from the right, so 1000
                // becomes 1.000 while 999 stays as it is.
                if (index == 3)
                {
                    string2 = "." + string2;
                    index = 0;
                }
                string2 = string1[i] + string2;
                index++;
            }

            //adding the euro sign at the front
            char eurosign = Convert.ToChar(0x20aC);
            string2 = eurosign + string2;

            if (wasNegative)
            {
                string2 = "-" + string2;
            }

            return string2;
        }
    }
}
