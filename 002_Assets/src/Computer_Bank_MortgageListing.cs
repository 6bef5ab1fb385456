/*
 * Fills a single mortgage row in the bank screen according to the mortgage's phase. Do_SetMortgage
 * picks the open, repaying or closed branch. Each branch shows exactly one of the three base
 * objects, hides the other two and writes that phase's amounts, dates and interest rate. Bar fills
 * are fractions of AmountTotal.
 */
using MiriNor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class Computer_Bank_MortgageListing : MonoBehaviour
    {
        [Header("Open")]
        [SerializeField] private GameObject openBase = null;
        [SerializeField] private TextMeshProUGUI openTotalText = null;
        [SerializeField] private TextMeshProUGUI openSpentText = null;
        [SerializeField] private TextMeshProUGUI openAvailableText = null;
        [SerializeField] private Image openAvailableBar = null;
        [SerializeField] private TextMeshProUGUI openEndDateText = null;
        [SerializeField] private TextMeshProUGUI openInterestRateText = null;
        [SerializeField] private TextMeshProUGUI openAnnuityText = null;

        [Header("Repaying")]
        [SerializeField] private GameObject repayingBase = null;
        [SerializeField] private TextMeshProUGUI repayingAnnuityText = null;
        [SerializeField] private TextMeshProUGUI repayingDebtText = null;
        [SerializeField] private TextMeshProUGUI repayingPayedOffText = null;
        [SerializeField] private Image repayingDebtBar = null;
        [SerializeField] private TextMeshProUGUI repayingOriginalDebtText = null;
        [SerializeField] private TextMeshProUGUI repayingStartText = null;
        [SerializeField] private TextMeshProUGUI repayingEndText = null;
        [SerializeField] private TextMeshProUGUI repayingInterestRateText = null;

        [Header("Closed")]
        [SerializeField] private GameObject closedBase = null;
        [SerializeField] private TextMeshProUGUI closedDebtText = null;
        [SerializeField] private TextMeshProUGUI closedDateText = null;


        public virtual void Do_SetMortgage(Mortgage mortgage)
        {
            switch (mortgage.MortgagePhase)
            {
                case MortgagePhase.Open: do_SetOpen(mortgage); break;
                case MortgagePhase.Repaying: do_SetRepaying(mortgage); break;
                case MortgagePhase.Closed: do_SetClosed(mortgage); break;
                // An unrecognised phase is only logged, and the base objects keep whatever state
                // they had.
                default: Debug.LogError(mortgage.MortgagePhase); break;
            }
        }

        private void do_SetOpen(Mortgage mortgage)
        {
            openBase.SetActive(true);
            repayingBase.SetActive(false);
            closedBase.SetActive(false);

            openTotalText.text = FinanceManager.Do_FormatMoney(mortgage.AmountTotal);
            openSpentText.text = FinanceManager.Do_FormatMoney(mortgage.AmountUsed);
            // Example: a total of 200000 with 50000 used leaves 150000 available and a bar fill of
            // 150000 / 200000 = 0.75.
            int available = mortgage.AmountTotal - mortgage.AmountUsed;
            openAvailableText.text = FinanceManager.Do_FormatMoney(available);
            openAvailableBar.fillAmount = (float)available / mortgage.AmountTotal;

            // The open period ends OpenPeriodInWeeks * 7 days after StartDay.
            GameDate openEndDate = new GameDate(mortgage.StartDay + mortgage.OpenPeriodInWeeks * 7);
            openEndDateText.text = openEndDate.Get_String();
            openInterestRateText.text = mortgage.InterestPerYear.Get_PercentageString(true);
            // The annuity shown is projected from the amount used so far, not the total. It runs
            // over the full payment period at the weekly rate derived from the yearly interest.
            int annuity = Mortgage.Get_WeekAnnuity(Mortgage.Get_WeeklyInterest(mortgage.InterestPerYear), mortgage.PaymentPeriodInWeeks, mortgage.AmountUsed);

            openAnnuityText.text = FinanceManager.Do_FormatMoney(annuity);
        }

        private void do_SetRepaying(Mortgage mortgage)
        {
            openBase.SetActive(false);
            repayingBase.SetActive(true);
            closedBase.SetActive(false);

            repayingAnnuityText.text = FinanceManager.Do_FormatMoney(mortgage.Get_WeekAnnuity());
            repayingDebtText.text = FinanceManager.Do_FormatMoney(mortgage.AmountToRepay);
            // Paid off is the total minus what is still owed, so 200000 total with 120000 to repay
            // shows 80000 paid.
            repayingPayedOffText.text = FinanceManager.Do_FormatMoney(mortgage.AmountTotal - mortgage.AmountToRepay);
            // The bar shows the remaining share of the debt, 120000 / 200000 = 0.6 in that
            // example, so it shrinks as payments are made.
            repayingDebtBar.fillAmount = (float)mortgage.AmountToRepay / mortgage.AmountTotal;
            repayingOriginalDebtText.text = FinanceManager.Do_FormatMoney(mortgage.AmountTotal);
            GameDate startDate = new GameDate(mortgage.PaymentStartDay);
            repayingStartText.text = startDate.Get_String();
            // The end date is PaymentPeriodInWeeks * 7 days after PaymentStartDay.
            GameDate endDate = new GameDate(mortgage.PaymentStartDay + mortgage.PaymentPeriodInWeeks * 7);
            repayingEndText.text = endDate.Get_String();
            repayingInterestRateText.text = mortgage.InterestPerYear.Get_PercentageString(true);
        }

        private void do_SetClosed(Mortgage mortgage)
        {
            openBase.SetActive(false);
            repayingBase.SetActive(false);
            closedBase.SetActive(true);

            // A closed mortgage shows its original total and the day it was paid off.
            closedDebtText.text = FinanceManager.Do_FormatMoney(mortgage.AmountTotal);
            GameDate paydOffDate = new GameDate(mortgage.PayedOffOnDay);
            closedDateText.text = paydOffDate.Get_String();
        }
    }
}
