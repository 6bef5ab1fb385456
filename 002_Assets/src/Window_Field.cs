/*
 * Lets the player set the price of riding on a field with a slider, writes each new price straight
 * to the field, and shows the VAT split and a color cue for it. Do_SetWindow stores the field and
 * its starting price before filling the slider and the capacity figures. From then on, the
 * listener added in Awake handles every slider change and compares against that stored price.
 */
using MiriNor;
using NaughtyAttributes;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class Window_Field : Window_Building
    {
        [Header("Field")]
        [SerializeField] private Slider costsSlider;
        [SerializeField] private TextMeshProUGUI sliderValueText;
        [SerializeField] private TextMeshProUGUI sliderOldValueText;
        [SerializeField] private TextMeshProUGUI vatAmountText;
        [SerializeField] private TextMeshProUGUI excVatAmountText;
        [SerializeField] private Image sliderFillImage;
        [SerializeField] private Image sliderImage;
        [SerializeField] private Color[] sliderFeedbackColors;

        [Space]
        [SerializeField] private TextMeshProUGUI horsesPerBlockText;
        [SerializeField] private TextMeshProUGUI blocksPerDayText;
        [SerializeField] private TextMeshProUGUI ridersPerDayText;


        /// <summary>
        /// Price the field had when the window opened; the old-value label is shown only while the
        /// slider differs from it.
        /// </summary>
        private int oldCosts;
        private Instance_Field field;

        protected override void Awake()
        {
            base.Awake();
            costsSlider.onValueChanged.AddListener(on_CostsSlider);
        }

        public void Do_SetWindow(Instance_Field field)
        {
            base.Do_SetWindow(field);

            this.field = field;
            oldCosts = field.RideCosts;
            // Assigning the value raises onValueChanged when it changes, so field and oldCosts are
            // set first for the listener to use.
            costsSlider.value = oldCosts;
            sliderOldValueText.text = FinanceManager.Do_FormatMoney(oldCosts);

            var rideBlocks = field.Get_RideBlocks();
            horsesPerBlockText.text = 6.ToString();
            blocksPerDayText.text = string.Format("{0} / {1}", rideBlocks.Count(), 4);
            ridersPerDayText.text = string.Format("{0} / {1}", RideBlock.Get_RiderCount(rideBlocks), 24);

            CameraControls.Instance.Do_LookAtTransform(field.Movement.Get_MiddlePoint(), 0.5f);
        }

        private void on_CostsSlider(float value)
        {
            int costs = Mathf.RoundToInt(value);
            sliderValueText.text = FinanceManager.Do_FormatMoney(costs);

            field.Do_SetCosts(costs);

            sliderOldValueText.gameObject.SetActive(costs != oldCosts);
            // Splits the price using the VAT type of rider income; excVat receives the part
            // without VAT.
            int vat = VAT.Get_VAT(costs, VAT.Get_Type(FinancialHistoryType.Inc_Rec_Riders), true, out int excVat);
            vatAmountText.text = FinanceManager.Do_FormatMoney(vat);
            excVatAmountText.text = FinanceManager.Do_FormatMoney(excVat);

            Vector3Int ranges = this.field.CostsColorRanges;
            int gapBetweenColors = 5;
            Color color;

            // Picks the band by the rounded price and asks Remap for a color between two
            // neighbouring feedback colors over the gapBetweenColors units below that band's
            // bound. For example, ranges.x = 20 and costs 17 passes the span 15..20 with colors 0
            // and 1. sliderFeedbackColors needs at least four entries.
            if (costs < ranges.x)
            {
                color = FrankMath.Remap(ranges.x - gapBetweenColors, ranges.x, sliderFeedbackColors[0], sliderFeedbackColors[1], value);
            }
            else if (costs < ranges.y)
            {
                color = FrankMath.Remap(ranges.y - gapBetweenColors, ranges.y, sliderFeedbackColors[1], sliderFeedbackColors[2], value);
            }
            else
            {
                color = FrankMath.Remap(ranges.z - gapBetweenColors, ranges.z, sliderFeedbackColors[2], sliderFeedbackColors[3], value);
            }

            sliderFillImage.color = color;
            // Multiplying a Color scales alpha too, so alpha is reset to fully opaque after
            // darkening the track.
            color *= 0.8f;
            color.a = 1;
            sliderImage.color = color;
        }
    }
}
