/*
 * Splits a payment between a mortgage and cash on hand with a slider that has 21 whole-number
 * positions, 0 to PERCENTAGE_STEPS, each worth 5 percent. Do_SetWindow stores the amount and
 * callbacks and starts the slider at a full mortgage. Each slider change recomputes both shares,
 * marks any share FinanceManager cannot cover in red, and enables accept only when both shares are
 * covered. Accept checks again and reports the mortgage amount. Cancel goes through on_Close,
 * which reports onCancelled. While the window is enabled it holds tokens from ResourceUI's cash
 * and mortgage token sets and returns them on disable.
 */
using MiriNor;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class Window_MortgageSlider : Window
    {
        private const int PERCENTAGE_STEPS = 20;

        [Header("Mortgage slider")]
        [SerializeField] private LocalizationText text;

        [SerializeField] private Slider slider;
        [SerializeField] private TextMeshProUGUI mortgagePercentageText;
        [SerializeField] private TextMeshProUGUI mortgageMoneyText;
        [SerializeField] private TextMeshProUGUI pocketPercentageText;
        [SerializeField] private TextMeshProUGUI pocketMoneyText;
        [SerializeField] private MH_Button acceptButton;
        [SerializeField] private MH_Button cancelButton;

        /// <summary>
        /// The total to split, and the mortgage share from the latest slider change, which
        /// on_AcceptButton reuses.
        /// </summary>
        private int amount;
        private int mortgageAmount;

        private Action<int> onMortgageValueSelected;
        private Action onCancelled;

        /// <summary>
        /// These are refreshed in OnEnable and returned in OnDisable, so they are held only while
        /// the window is active.
        /// </summary>
        private ActionToken showCashTokens;
        private ActionToken showMortgageToken;

        protected override void Awake()
        {
            base.Awake();

            acceptButton.onInteracted.AddListener(on_AcceptButton);
            cancelButton.onInteracted.AddListener(on_CancelButton);

            slider.minValue = 0;
            slider.maxValue = PERCENTAGE_STEPS;
            slider.wholeNumbers = true;

            slider.onValueChanged.AddListener(on_SliderChanged);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Singleton<ResourceUI>.Instance.showCashTokens.Do_RefreshToken(ref showCashTokens);
            Singleton<ResourceUI>.Instance.showMortgageTokens.Do_RefreshToken(ref showMortgageToken);
        }

        private void OnDisable()
        {
            ActionToken.Do_Return(ref showCashTokens);
            ActionToken.Do_Return(ref showMortgageToken);
        }

        public void Do_SetWindow(int amount, Action<int> onMortgageValueSelected, Action onCancelled = null)
        {
            this.amount = amount;
            this.onMortgageValueSelected = onMortgageValueSelected;
            this.onCancelled = onCancelled;

            text.Do_SetParameter(FinanceManager.Do_FormatMoney(amount, true));

            // SetValueWithoutNotify does not raise onValueChanged, so the handler is called
            // directly to fill in the texts and the accept state.
            slider.SetValueWithoutNotify(PERCENTAGE_STEPS);
            on_SliderChanged(PERCENTAGE_STEPS);
        }

        private void on_SliderChanged(float value)
        {
            Percentage mortgagePercentage = new Percentage(value / PERCENTAGE_STEPS);
            // The mortgage share is built from a fraction and the cash share from points, with
            // 1000 points standing for the whole. For example, slider 13 gives 0.65 for the
            // mortgage, so the cash share is 1000 minus the mortgage points.
            Percentage pocketPercentage = new Percentage(1000 - mortgagePercentage.PointsValue);

            mortgagePercentageText.text = mortgagePercentage.Get_PercentageString(false);
            pocketPercentageText.text = pocketPercentage.Get_PercentageString(false);

            // Rounding the mortgage up and taking the cash share as the remainder keeps the two
            // summing exactly to amount. For example, amount 1001 at 0.65 gives a mortgage of
            // ceil(650.65) = 651 and a cash share of 350.
            mortgageAmount = Mathf.CeilToInt(amount * mortgagePercentage.PercentageValue);
            int pocketAmount = amount - mortgageAmount;

            string mortgageString = FinanceManager.Do_FormatMoney(mortgageAmount, true);
            string pocketString = FinanceManager.Do_FormatMoney(pocketAmount, true);

            bool enabled = true;
            // Both checks run even when the first fails, so both shares can be shown in red at
            // once.
            if (!Singleton<FinanceManager>.Instance.Get_HasMortgageAmount(mortgageAmount))
            {
                enabled = false;
                mortgageString = $"<color=red>{mortgageString}</color>";
            }

            if (!Singleton<FinanceManager>.Instance.Get_HasEnoughMoney(pocketAmount))
            {
                enabled = false;
                pocketString = $"<color=red>{pocketString}</color>";
            }

            mortgageMoneyText.text = mortgageString;
            pocketMoneyText.text = pocketString;

            acceptButton.Do_SetInputEnabled(enabled);
        }

        private void on_AcceptButton()
        {
            int pocketAmount = amount - mortgageAmount;
            // Checks both shares again against FinanceManager's current state instead of trusting
            // the button state. A failure logs an error and takes the cancel path.
            if (!Singleton<FinanceManager>.Instance.Get_HasMortgageAmount(mortgageAmount) || !Singleton<FinanceManager>.Instance.Get_HasEnoughMoney(pocketAmount))
            {
                Debug.LogError($"Payment should not be allowed: {amount}, {mortgageAmount}, {pocketAmount}");

                on_CancelButton();
                return;
            }

            // The window closes before the mortgage amount is reported.
            do_Close();

            onMortgageValueSelected?.Invoke(mortgageAmount);
        }

        private void on_CancelButton()
        {
            on_Close();
        }

        protected override bool on_Close()
        {
            // onCancelled runs only when the base class lets the window close.
            if (!base.on_Close())
            {
                return false;
            }

            onCancelled?.Invoke();

            return true;
        }
    }
}
