/*
 * Tracks mortgages for the finance manager: active ones in mortgages, closed ones in oldMortgages,
 * plus a drifting interest value and a flag for whether another may be taken. Spending can draw on
 * open balances through Do_PayWithMortgage, which also logs the expense. At the start of each day,
 * the weekly repayment and interest are collected and fully repaid mortgages move to the old list.
 * The flag is then recomputed. At the end of each day, the interest moves in its current
 * direction. Both lists and the savables go through Do_ReadData and Do_WriteData.
 */
using MiriNor;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace SELTAVEL
{
    public class MortgageManager : AssistantManager<NewFinanceManager>
    {
        private const string oldMortgageKey = "mortgage_old";

        public UnityEvent onMortgageChanged { get; private set; } = new();

        SavableBool canAddNewMortgage = new("mortgage_canrenew", false);

        SavablePercentage newMortgageInterest = new("mortgage_interest", 0.4f);
        SavableBool isMortgageInterestGoingUp = new("mortgage_interestdirection", true);

        List<Mortgage> mortgages = new();
        List<Mortgage> oldMortgages = new();

        public int MortgageCount => mortgages.Count;
        

        public MortgageManager(ReferenceGroup referenceGroup, NewFinanceManager manager) : base(referenceGroup, manager)
        {
        }

        public override void Do_ReadData(SaveFile saveFile, SaveFileData managerData)
        {
            base.Do_ReadData(saveFile, managerData);
            mortgages = ReadWriteUtility.Do_ReadData<Mortgage>("mortgage", saveFile).ToList();
            oldMortgages = ReadWriteUtility.Do_ReadData<Mortgage>(oldMortgageKey, saveFile).ToList();
        }

        public override void Do_WriteData(SaveFile saveFile, SaveFileData managerData)
        {
            base.Do_WriteData(saveFile, managerData);
            ReadWriteUtility.Do_WriteData<Mortgage>(mortgages, saveFile);
            ReadWriteUtility.Do_WriteData<Mortgage>(oldMortgages, oldMortgageKey, saveFile);
        }

        public Percentage Get_NewMortgageInterest()
        {
            // Each buff cuts the stored value by 10 percent before Lerp, which clamps to [0,1],
            // maps it onto 10 to 50. The default 0.4 gives 26; with both buffs, 0.324 gives 22.96,
            // rounded to 23.
            float val = newMortgageInterest.PercentageValue;

            if (Singleton<UnlockManager>.Instance.Get_HasBuff(BuffType.Lower_MortgageInterest1))
                val *= 0.9f;
            if (Singleton<UnlockManager>.Instance.Get_HasBuff(BuffType.Lower_MortgageInterest2))
                val *= 0.9f;

            return new Percentage(Mathf.RoundToInt(Mathf.Lerp(10, 50, val)));
        }

        public IEnumerable<Mortgage> Get_Mortgages()
        {
            // Returns a copy, so callers can't change the list itself.
            return mortgages.ToArray();
        }

        public int Get_TotalMortgageValueLeft()
        {
            int count = 0;
            foreach (var mortgage in mortgages)
            {
                // Only open mortgages count toward the balance that can still be spent.
                if (mortgage.MortgagePhase != MortgagePhase.Open)
                    continue;
                count += mortgage.AmountLeft;
            }

            return count;
        }

        public int Get_TotalMortgageValue()
        {
            int count = 0;
            foreach (var mortgage in mortgages)
            {
                // Counts every mortgage in the active list, whatever its phase.
                count += mortgage.AmountTotal;
            }

            return count;
        }

        public bool Get_HasMortgage(out int mortgageValueLeft)
        {
            mortgageValueLeft = Get_TotalMortgageValueLeft();
            return mortgageValueLeft != 0;
        }

        public bool Get_HasMortgageAmount(int amount)
        {
            // Zero is always covered. Otherwise AmountLeft is subtracted mortgage by mortgage, in
            // any phase, until the request is met: 500 against 300 and 250 drops to 200, then -50,
            // and returns true.
            if (amount == 0) return true;

            foreach (var mortgage in mortgages)
            {
                amount -= mortgage.AmountLeft;

                if (amount <= 0)
                    return true;
            }

            return false;
        }

        public bool Get_CanGetNewMortgage()
        {
            if (!Singleton<UnlockManager>.Instance.Get_HasUnlock(UnlockType.Financial_Mortgage))
                return false;


            // With 15 active mortgages, no new one is allowed.
            if (mortgages.Count == 15) return false;

            if (mortgages.Count == 0) return true;

            // Each existing mortgage must have started at least 7 days ago. On day 20 the cutoff
            // is 13, so one started on day 14 blocks a new one.
            var deadlineDay = Singleton<TimeManager>.Instance.CurrentDay - 7;
            foreach (var mortgage in mortgages)
            {
                if (mortgage.StartDay > deadlineDay)
                    return false;
            }

            return true;
        }

        public void Do_AddNewMortgage(Mortgage mortgage)
        {
            // canAddNewMortgage is not changed here; it is recomputed only after the daily
            // payments.
            mortgages.Add(mortgage);
            onMortgageChanged?.Invoke();

            Singleton<ResourceUI>.Instance.On_MortgageUpdated();
        }

        public bool Do_PayWithMortgage(int amount, FinancialHistoryType type)
        {
            return Do_PayWithMortgage(amount, Singleton<TimeManager>.Instance.CurrentDay, type);
        }

        public bool Do_PayWithMortgage(int amount, int day, FinancialHistoryType type)
        {
            int mortgageValueLeft = Get_TotalMortgageValueLeft();

            // Fails with nothing changed when the request exceeds the total open balance.
            if (amount > mortgageValueLeft)
                return false;

            // The expense is recorded once for the whole amount before it is split across
            // mortgages.
            manager.financialHistoryManager.Do_AddFinancialHistory(day, amount, type);

            // Draws from open mortgages in list order, emptying each before moving on: 250 against
            // 100 and 300 takes 100, then 150.
            foreach (var mortgage in mortgages)
            {
                if (mortgage.MortgagePhase != MortgagePhase.Open)
                    continue;

                int mAmount = mortgage.AmountLeft;

                if (amount <= mAmount)
                {
                    mortgage.Do_PayWithMortgage(amount);
                    amount = 0;
                    mortgageValueLeft -= amount;
                    break;
                }
                else
                {
                    mortgage.Do_PayWithMortgage(mAmount);
                    amount -= mAmount;
                    mortgageValueLeft -= mAmount;
                }
            }

            if(amount != 0)
            {
                Debug.LogError($"Amount should be zero here: {amount}");
            }
            
            onMortgageChanged?.Invoke();
            Singleton<ResourceUI>.Instance.On_MortgageUpdated();
            return true;
        }


        #region IDayListeners
        public override void On_StartOfDay(int day)
        {
            do_PayMortgages();
        }

        public override void On_EndOfDay(int day)
        {
            do_SetNewInterest();
        }
        #endregion
        private void do_PayMortgages()
        {
            // Iterates a copy because closed mortgages are removed from the list inside the loop,
            // which would throw if the list itself were being enumerated.
            Mortgage[] mortgageToRemove = mortgages.ToArray();

            if (mortgageToRemove.Length == 0)
                return;

            int weeklyPayment = 0;
            int interestWeeklyPayment = 0;
            int remainingPayment = 0;

            var currentWeekDay = Singleton<TimeManager>.Instance.CurrentDate.Get_DayOfWeek();

            foreach (var mortgage in mortgageToRemove)
            {
                mortgage.Get_ShouldStartRepaying();

                // Amounts for today's weekday are summed, so money is taken in two totals: one for
                // repayment and one for interest.
                mortgage.Do_WeeklyPayments(currentWeekDay, out int paid, out int paidPerSlot);

                weeklyPayment += paid;
                interestWeeklyPayment += paidPerSlot;
                remainingPayment += mortgage.AmountToRepay;

                // A repaying mortgage with nothing left to repay is closed and moved to the old
                // list.
                if (mortgage.MortgagePhase == MortgagePhase.Repaying && mortgage.AmountToRepay == 0)
                {
                    mortgage.Do_MarkAsClosed();

                    mortgages.Remove(mortgage);
                    oldMortgages.Add(mortgage);

                    Analytics.Do_LogMortgagePaidOff(mortgage.AmountTotal);
                }
            }

            // Runs whenever there are active mortgages, even if both totals are zero.
            manager.Do_ForceSubtractMoney(weeklyPayment, Singleton<TimeManager>.Instance.CurrentDay, FinancialHistoryType.Exp_Rec_MortgagePayment);
            manager.Do_ForceSubtractMoney(interestWeeklyPayment, Singleton<TimeManager>.Instance.CurrentDay, FinancialHistoryType.Exp_Rec_MortgageInterest);

            Analytics.Do_LogMortgagePayment(weeklyPayment, interestWeeklyPayment, remainingPayment);

            // Refreshed after removals, so closed mortgages no longer count toward the 7-day rule
            // or the cap of 15.
            do_CheckMortgageState();
        }

        private void do_SetNewInterest()
        {
            // The drift direction flips only when the roll is 8.
            if((PredRandom.Range(0, 20)) == 8)
            {
                isMortgageInterestGoingUp.BoolValue = !isMortgageInterestGoingUp.BoolValue;
            }

            // The roll is added to the points value and is negative while the rate is going down:
            // a roll of 12 going down lowers it by 12.
            int interstAddition = PredRandom.Range(0, 30);

            if (!isMortgageInterestGoingUp.BoolValue)
                interstAddition = -interstAddition;

            this.newMortgageInterest.PointsValue += interstAddition;
        }

        private void do_CheckMortgageState()
        {
            canAddNewMortgage.BoolValue = Get_CanGetNewMortgage();
        }
    }
}
