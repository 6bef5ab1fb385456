/*
 * Bank screen on the computer that lists the player's mortgages and lets them take out a new one.
 * Every show rebuilds the list from FinanceManager and centres it vertically with two spacers when
 * it is shorter than the available height. It enables the new-mortgage button only when
 * FinanceManager allows it. The new-mortgage panel turns slider steps into an amount and previews
 * dates, interest and weekly annuity. After the player confirms a popup, it adds the mortgage to
 * FinanceManager and rebuilds the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiriNor;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

#pragma warning disable CS0649

namespace SELTAVEL
{
    public class Computer_Bank : Computer_Screen
    {
        /// <summary>
        /// Amount is 100000 plus 10000 per slider step, so 40 steps cap it at 500000.
        /// </summary>
        private const int minMortgageAmount = 100000;
        private const int mortgageAmountStepAmount = 10000;
        private const int maxMortgageSteps = 40;
        /// <summary>
        /// Durations are in weeks and become days by multiplying by 7: 16 weeks open is 112 days,
        /// and 480 weeks of payment is 3360 days.
        /// </summary>
        private const int mortgageOpenDurationInWeeks = 16;
        private const int mortgagePaymentDurationInWeeks = 480;

        [Header("Bank")]
        [SerializeField] private SimpleVerticalLayoutGroup mainLayout = null;
        [SerializeField] private RectTransform fullHeightRectT = null;
        [SerializeField] private RectTransform upperSpacer = null;
        [SerializeField] private RectTransform lowerSpacer = null;
        [SerializeField] private SimpleLayout mortgagesLayout = null;
        [SerializeField] private Computer_Bank_MortgageListing mortgageListingPrefab = null;
        [SerializeField] private GameObject noMortgagesObject = null;
        [SerializeField] private MH_Button newMortgageButton = null;

        [Header("New mortgage")]
        [SerializeField] private GameObject newMortgageScreen = null;
        [SerializeField] private TextMeshProUGUI newMortgageOpenStartText = null;
        [SerializeField] private TextMeshProUGUI newMortgageOpenEndText = null;
        [SerializeField] private TextMeshProUGUI newMortgagePaymentStartText = null;
        [SerializeField] private TextMeshProUGUI newMortgagePaymentEndText = null;
        [SerializeField] private TextMeshProUGUI newMortgageAmountText = null;
        [SerializeField] private TextMeshProUGUI newMortgageInterestText = null;
        [SerializeField] private Slider newMortgageAmountSlider = null;
        [SerializeField] private TextMeshProUGUI newMortgageAnnuityText = null;
        [SerializeField] private MH_Button newMortgageAcceptButton = null;
        [SerializeField] private MH_Button newMortgageCloseButton = null;

        private List<Computer_Bank_MortgageListing> mortgageListings = new List<Computer_Bank_MortgageListing>();


        /// <summary>
        /// Listeners are added once here. The slider is limited to whole steps from 0 to
        /// maxMortgageSteps, so each position is one 10000 step.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            newMortgageButton.onInteracted.AddListener(on_NewMortgage);
            newMortgageAmountSlider.minValue = 0;
            newMortgageAmountSlider.maxValue = maxMortgageSteps;
            newMortgageAmountSlider.wholeNumbers = true;
            newMortgageAmountSlider.onValueChanged.AddListener(on_NewMortgageSlider);
            newMortgageAcceptButton.onInteracted.AddListener(on_AcceptNewMortgage);
            newMortgageCloseButton.onInteracted.AddListener(on_CloseNewMortgage);
        }

        protected override void on_BeforeShow()
        {
            base.on_BeforeShow();

            do_SetHomeScreen();
        }

        /// <summary>
        /// Destroys the old listings, creates one per mortgage, then lays out the list.
        /// </summary>
        private void do_SetHomeScreen()
        {
            mortgagesLayout.transform.Do_KillChildren();
            IEnumerable<Mortgage> mortgages = Singleton<FinanceManager>.Instance.Get_Mortgages();
            foreach (Mortgage mortgage in mortgages)
            {
                Computer_Bank_MortgageListing listing = GameObject.Instantiate(mortgageListingPrefab, mortgagesLayout.RectTransform);
                mortgageListings.Add(listing);
                listing.Do_SetMortgage(mortgage);
            }
            noMortgagesObject.SetActive((mortgages.Count() == 0));

            mortgagesLayout.BuildLayout();

            // Spacers are hidden first so the measured height is the content alone.
            upperSpacer.gameObject.SetActive(false);
            lowerSpacer.gameObject.SetActive(false);
            mainLayout.BuildLayout();
            float fullHeight = fullHeightRectT.rect.height;
            float currentHeight = mainLayout.RectTransform.rect.height;
            if (currentHeight < fullHeight)
            {
                // Each spacer gets half the free space minus one layout spacing. For example, full
                // height 800, content 500 and spacing 10 give 300 * 0.5 - 10 = 140 per spacer. The
                // layout is then built again with the spacers active.
                float spacerHeight = (fullHeight - currentHeight) * 0.5f - mainLayout.spacing;
                upperSpacer.sizeDelta = new Vector2(upperSpacer.sizeDelta.x, spacerHeight);
                lowerSpacer.sizeDelta = new Vector2(lowerSpacer.sizeDelta.x, spacerHeight);
                upperSpacer.gameObject.SetActive(true);
                lowerSpacer.gameObject.SetActive(true);
                mainLayout.BuildLayout();
            }

            newMortgageButton.Do_SetInputEnabled(Singleton<FinanceManager>.Instance.Get_CanGetNewMortgage());

            // The new-mortgage panel is closed whenever the list is rebuilt, including right after
            // accepting a mortgage.
            newMortgageScreen.SetActive(false);
        }

        private void on_NewMortgage()
        {
            newMortgageScreen.SetActive(true);
            newMortgageOpenStartText.text = Singleton<TimeManager>.Instance.CurrentDate.Get_String();
            // The open period ends 112 days after today, and payment starts that same day. Payment
            // ends (16 + 480) * 7 = 3472 days after today.
            GameDate openEndDate = new GameDate(Singleton<TimeManager>.Instance.CurrentDay + mortgageOpenDurationInWeeks * 7);
            newMortgageOpenEndText.text = openEndDate.Get_String();
            newMortgagePaymentStartText.text = openEndDate.Get_String();
            GameDate paymentEndDate = new GameDate(Singleton<TimeManager>.Instance.CurrentDay + (mortgageOpenDurationInWeeks + mortgagePaymentDurationInWeeks) * 7);
            newMortgagePaymentEndText.text = paymentEndDate.Get_String();
            newMortgageInterestText.text = Singleton<FinanceManager>.Instance.Get_NewMortgageInterest().Get_PercentageString(true);

            // SetValueWithoutNotify skips onValueChanged, so the handler is called directly to
            // refresh the texts even when the slider was already at 0.
            newMortgageAmountSlider.SetValueWithoutNotify(0);
            on_NewMortgageSlider(0);
        }

        private int get_NewMortgageAmount()
        {
            // Example: the slider at 5 gives 100000 + 10000 * 5 = 150000.
            int stepCount = Mathf.RoundToInt(newMortgageAmountSlider.value);
            return minMortgageAmount + mortgageAmountStepAmount * stepCount;
        }

        /// <summary>
        /// The value argument is ignored; the amount is read back from the slider itself.
        /// </summary>
        private void on_NewMortgageSlider(float value)
        {
            int amount = get_NewMortgageAmount();
            newMortgageAmountText.text = FinanceManager.Do_FormatMoney(amount);
            // Weekly annuity for the whole amount over 480 weeks, using the weekly rate derived
            // from the yearly new-mortgage interest.
            int annuity = Mortgage.Get_WeekAnnuity(Mortgage.Get_WeeklyInterest(Singleton<FinanceManager>.Instance.Get_NewMortgageInterest()), mortgagePaymentDurationInWeeks, amount);
            newMortgageAnnuityText.text = FinanceManager.Do_FormatMoney(annuity);
        }

        private void on_CloseNewMortgage()
        {
            newMortgageScreen.SetActive(false);
        }

        private void on_AcceptNewMortgage()
        {
            // The mortgage is built before confirmation so the popup can show its total and weekly
            // annuity. It is only registered if the player confirms.
            Mortgage newMortgage = new Mortgage(
                // int amount
                get_NewMortgageAmount(),
                // Interest perYearInterest
                Singleton<FinanceManager>.Instance.Get_NewMortgageInterest(),
                // MortgageType mortgageType
                MortgageType.Annuity,
                // int startDay
                Singleton<TimeManager>.Instance.CurrentDay,
                // int openPeriodInWeeks
                mortgageOpenDurationInWeeks,
                // int paymentPeriodInWeeks
                mortgagePaymentDurationInWeeks);
            Window_Popup.Show(new LocString("Localization_Computer", "[COMP_FINANCE_NEWMORTGAGE]", FinanceManager.Do_FormatMoney(newMortgage.AmountTotal), FinanceManager.Do_FormatMoney(newMortgage.Get_WeekAnnuity())), () =>
            {
                // Confirming logs the mortgage for analytics, adds it to FinanceManager and
                // rebuilds the home screen. Cancelling does nothing.
                Analytics.Do_LogNewMortgage(newMortgage.AmountTotal, newMortgage.InterestPerYear.PointsValue);
                Singleton<FinanceManager>.Instance.Do_AddNewMortgage(newMortgage);
                do_SetHomeScreen();
            }, () => { });
        }
    }
}
