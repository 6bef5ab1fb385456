/*
 * Drives the stable's rent panel. Do_SetWindow fills in capacity and occupancy, remembers the
 * current daily rent and pushes it into the slider. Every slider change then flows through
 * on_RentSlider. That handler writes the rounded rent straight back to the stable, refreshes the
 * VAT split and tints the slider by the rent band the value falls in.
 */
using MiriNor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class Window_Stable : Window_Building
    {
        [Header("Stable")]
        [SerializeField] private TextMeshProUGUI maxCapacityText = null;
        [SerializeField] private TextMeshProUGUI occupiedText = null;
        [SerializeField] private Slider rentSlider = null;
        [SerializeField] private TextMeshProUGUI sliderValueText = null;
        [SerializeField] private TextMeshProUGUI sliderOldValueText = null;
        [SerializeField] private TextMeshProUGUI vatAmountText = null;
        [SerializeField] private TextMeshProUGUI excVatTextText = null;
        [SerializeField] private Image sliderFillImage = null;
        [SerializeField] private Image sliderImage = null;
        [SerializeField] private UnityEngine.Color[] sliderFeedbackColors = null;

        private int oldRent;
        private Instance_Stable stable;

        protected override void Awake()
        {
            base.Awake();
            rentSlider.onValueChanged.AddListener(on_RentSlider);
        }

        public void Do_SetWindow(Instance_Stable stable)
        {
            base.Do_SetWindow(stable);

            this.stable = stable;
            maxCapacityText.text = stable.Get_MaxHorseCount().ToString();
            occupiedText.text = stable.Get_HorseCount().ToString();
            
            // oldRent is captured before the slider moves, so the old-value label stays hidden
            // until a different rent is picked. The explicit on_RentSlider call refreshes the
            // labels even when setting the slider raises no change event.
            oldRent = stable.BoxDailyRent;
            rentSlider.value = oldRent;
            sliderOldValueText.text = FinanceManager.Do_FormatMoney(oldRent);
            on_RentSlider(stable.BoxDailyRent);
        }

        private void on_RentSlider(float value)
        {
            int newRent = Mathf.RoundToInt(value);
            sliderValueText.text = FinanceManager.Do_FormatMoney(newRent);
            stable.Do_SetDailyRent(newRent);
            sliderOldValueText.gameObject.SetActive(newRent != oldRent);

            // VAT is looked up with the tax type of the pension income history entry, and the
            // returned VAT and the excVAT out value are shown side by side.
            int vat = VAT.Get_VAT(newRent, VAT.Get_Type(FinancialHistoryType.Inc_Rec_Pension), true, out int excVAT);
            vatAmountText.text = FinanceManager.Do_FormatMoney(vat);
            excVatTextText.text = FinanceManager.Do_FormatMoney(excVAT);

            Vector3Int ranges = stable.RentColorRanges;
            int margin = 5;
            UnityEngine.Color color;
            
            // Bands come from RentColorRanges: below x uses colors 0 and 1, below y uses colors 1
            // and 2, and otherwise colors 2 and 3. Each is remapped over the five units under that
            // band's edge, so with ranges (10, 20, 30) a rent of 25 takes the last branch over 25
            // to 30. sliderFeedbackColors needs at least four entries.
            if (newRent < ranges.x)
                color = FrankMath.Remap(ranges.x - margin, ranges.x, sliderFeedbackColors[0], sliderFeedbackColors[1], value);
            else if (newRent < ranges.y)
                color = FrankMath.Remap(ranges.y - margin, ranges.y, sliderFeedbackColors[1], sliderFeedbackColors[2], value);
            else
                color = FrankMath.Remap(ranges.z - margin, ranges.z, sliderFeedbackColors[2], sliderFeedbackColors[3], value);

            sliderFillImage.color = color;
            // Scaling by 0.8 also scales alpha, so alpha is reset to fully opaque for the darker
            // slider background.
            color *= 0.8f;
            color.a = 1f;
            sliderImage.color = color;
        }
    }
}
