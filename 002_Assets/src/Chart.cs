using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MiriNor;
using System.Linq;

namespace SELTAVEL
{
    /// <summary>
    /// Scrollable bar chart with one bar per value, a floor at zero and a tap-to-show label.
    /// </summary>
    public class Chart : MonoBehaviour, IRecyclable
    {
        const float minSpacing = 32f;
        const float minPadding = 50f;

        // Referneces...
        [SerializeField]private ScrollRect scrollRect;
        [SerializeField]private RectTransform fullRect;
        [SerializeField]private RectTransform barParent;
        [SerializeField]private Chart_Bar barPrefab;
        [SerializeField]private GraphChart_Label label;

        // Member Variables...
        private List<Chart_Bar> bars = new List<Chart_Bar>();
        (float value, string topic)[] values;

        // Methods...
        private void OnEnable()
        {
            // Make sure label is turned off...
            label.gameObject.SetActive(false);
        }
        // Public
        public void Do_SetValues((float value, string topic)[] values)
        {
            // Recycle...
            this.Recycle();

            // Bail out...
            if (values == null || values.Length == 0) { return; }

            // Update this instance's daliy values...
            this.values = values;

            // Figure out how many bar instances we need...
            Vector2 containerSize = new Vector2(
                                                Mathf.Max(minPadding + minPadding + (values.Length - 1f) * minSpacing, fullRect.rect.width)
                                               ,fullRect.rect.height
                                               );
            // The container is at least padding on both sides plus one spacing per gap. For 10
            // values that is 50+50+9×32 = 388, leaving a 288-wide graph.
            Vector2 graphSize = new Vector2(
                                            containerSize.x - (minPadding + minPadding)
                                           ,containerSize.y - (minPadding + minPadding)
                                           );
            scrollRect.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, containerSize.x);

            // Find RANGE >(min,max)...
            Vector2 range = new Vector2(values[0].value, values[0].value);
            // The else-if is enough because the range starts at the first value.
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i].value < range.x)
                {
                    range.x = values[i].value;
                }
                else if (values[i].value > range.y)
                {
                    range.y = values[i].value;
                }
            }

            // Add 10% padding to range...
            float paddingAmount = range.y - range.x;
            // Pads by 10% of the span. If all values are equal, the span is 0 and nothing is
            // added.
            range.x -= paddingAmount * .10f;
            range.y += paddingAmount * .10f;
            // Tweek for 0 on the floor...
            if (range.x > 0f)
            {   // Min greater then 0; Add 0 as bottom of range...
                // Values 20..120 pad to 10..130; the floor then becomes 0, and the top becomes 130
                // × 1.1 = 143.
                range.x = 0f;
            }
            else
            {   // Min less then 0; Increase bottom range but still keeping 0 higher...
                range.x *= .9f;
            }
            // Tweek for capper...
            if (range.y < 0f)
            {   // Max less then 0; Add 0 as top of range...
                range.y = 0f;
            }
            else
            {   // Max greater then 0; Increase top range but still keeping 0 lower...
                range.y *= 1.1f;
            }

            // Find 0; (y)...
            var zeroPoint = minPadding + ((0f - range.x) / Mathf.Max(range.y - range.x, float.Epsilon) * graphSize.y);

            // Create a bar for each day; Then set it up...
            Recycler.MatchCount(values.Length, ref bars, barPrefab, barParent);

            // Loop through each bar...
            for (int i = 0; i < bars.Count; i++)
            {   // Figure out position; setting y-position...
                // Copied because the for-loop variable is shared by every closure. Without the
                // copy each bar would report the final index.
                var ii = i;
                // Max(..., 1) avoids dividing by zero for a single bar, which sits at minPadding.
                bars[i].Do_SetPosition(new Vector2(minPadding + (((float)i / Mathf.Max((float)bars.Count - 1f, 1f)) * graphSize.x), zeroPoint));
                // The height is signed from the zero line, so negative values give negative
                // heights. float.Epsilon guards a zero-height range.
                bars[i].Do_SetSize(new Vector2(minSpacing, (minPadding + (values[i].value - range.x) / Mathf.Max(range.y - range.x, float.Epsilon) * graphSize.y) - zeroPoint));
                bars[i].Do_Subscribe(() => { this.on_BarPressed(ii); });
            }
        }

        public void Recycle()
        {
            // Move any active bars to the inactive pile; Recycling them...
            Recycler.Store(ref bars);
        }

        // Private...
        private void on_BarPressed(int index)
        {   // Set label...
            // The value is rounded to whole money before formatting.
            label.Do_ShowLabel(FinanceManager.Do_FormatMoney(Mathf.RoundToInt(values[index].value), true), values[index].topic, this.bars[index].transform);
        }
    }
}
