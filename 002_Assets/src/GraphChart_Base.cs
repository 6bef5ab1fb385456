/*
 * Shared layout for charts of (value, date) pairs. Do_SetData stores the pairs, finds their value
 * range, sizes a padded plotting area, builds x legends from the dates and y legends from evenly
 * spaced values with grid lines, sizes the scroll content and only then lets the subclass plot
 * through do_PlotData. get_PositionX and get_PositionY map a data index and a value into that
 * area, so the range and the area must be set before any legend or plot uses them.
 */
using MiriNor;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public abstract class GraphChart_Base : MonoBehaviour, IRecyclable
    {
        public enum ColorMode { Default, GreenAndRed}
        public enum TimeFrame { Daily, Weekly, Monthly, Yearly }

        [Header("Base")]
        [SerializeField] private float minDataSpacing = 32f;
        [SerializeField] private float edgePadding = 16f;
        [SerializeField] private int legendYCount = 5;
        [SerializeField] private bool zeroAsMinValue;
        [SerializeField] private ColorMode colorMode;
        [Space]
        [SerializeField] private Color defaultValueColor = Color.blue;
        [SerializeField] private Color redValueColor = Color.red;
        [SerializeField] private Color greenValueColor = Color.green;
        [SerializeField] private Color lineColorThin = Color.white;
        [SerializeField] private Color lineColorThick = Color.white;
        [SerializeField] private float lineThicknessThin = 1f;
        [SerializeField] private float lineThicknessThick = 2f;

        private List<GraphChart_LegendLine> legendLines = new();
        private List<GraphChart_LegendX> legendX = new();
        private List<GraphChart_LegendY> legendY = new();

        [Space]
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private RectTransform contentRect;
        [SerializeField] private RectTransform fullAreaRect;
        [SerializeField] protected GraphChart_Label label;
        [Space]
        [SerializeField] private GraphChart_LegendLine legendLinePrefab;
        [SerializeField] private RectTransform legendLineParent;
        [SerializeField] private GraphChart_LegendX legendXPrefab;
        [SerializeField] private RectTransform legendXParent;
        [SerializeField] private GraphChart_LegendY legendYPrefab;
        [SerializeField] private RectTransform legendYParent;

        /// <summary>
        /// Item1 is the plotted amount and Item2 the value passed to GameDate for the date text.
        /// </summary>
        protected (int, int)[] values;
        protected Rect areaRect;
        protected int minValue;
        protected int maxValue;
        protected TimeFrame timeFrame;

        protected abstract void do_PlotData();

        private void OnEnable()
        {
            label.gameObject.SetActive(false);
        }

        public void Do_EmptyData()
        {
            // Recycle is virtual, so this also clears a subclass's own elements before new data is
            // drawn.
            Recycle();
            label.gameObject.SetActive(false);
        }

        public void Do_SetData((int, int)[] values)
        {
            Do_EmptyData();

            // Null or empty input leaves the chart cleared and plots nothing.
            if (values == null || values.Length == 0)
            {
                return;
            }

            this.values = values;

            get_EffectiveValueRange();
            get_AreaRect();
            
            do_SetLegendX();
            do_SetLegendY();

            // Padding on both sides plus the area, e.g. padding 16 and an area of 960 by 200 give
            // content of 992 by 232; scrolling to 1 then shows the right end.
            contentRect.sizeDelta = (areaRect.position * 2f) + areaRect.size;
            scrollRect.horizontalNormalizedPosition = 1f;

            do_PlotData();
        }

        public virtual void Recycle()
        {
            values = null;

            Recycler.Store(ref legendLines);
            Recycler.Store(ref legendX);
            Recycler.Store(ref legendY);
        }

        private void get_AreaRect()
        {
            areaRect = new Rect(
                edgePadding, edgePadding,
                Mathf.Max((values.Length - 1) * minDataSpacing, fullAreaRect.rect.width - (edgePadding * 2f)),
                fullAreaRect.rect.height - (edgePadding * 2f));
        }

        protected float get_PositionX(int dataIndex)
        {
            // Index 0 maps to the left edge and the last index to the right edge; the Max keeps a
            // single value at pct 0 instead of dividing by zero.
            float pct = dataIndex / Mathf.Max(values.Length - 1f, 1f);
            return areaRect.x + (pct * areaRect.width);
        }

        protected float get_PositionY(int value)
        {
            // E.g. min -50, max 150 and value 0 give pct 0.25; when every value is equal the range
            // is clamped to 1, so all of them sit on the bottom edge.
            float pct = (value - minValue) / (float)Mathf.Max(maxValue - minValue, 1);
            return areaRect.y + (pct * areaRect.height);
        }

        protected Color get_ValueColor(int value)
        {
            if (colorMode == ColorMode.Default)
            {
                return defaultValueColor;
            }

            return value < 0 ? redValueColor : greenValueColor;
        }

        private bool get_EffectiveValueRange()
        {
            if (values == null || values.Length == 0)
            {
                minValue = 0;
                maxValue = 0;

                return false;
            }

            minValue = values[0].Item1;
            maxValue = values[0].Item1;

            for (int ii = 1; ii < values.Length; ++ii)
            {
                if (values[ii].Item1 < minValue)
                {
                    minValue = values[ii].Item1;
                }
                else if (values[ii].Item1 > maxValue)
                {
                    maxValue = values[ii].Item1;
                }
            }

            // Only lowers a positive minimum to zero; a negative minimum is kept so values below
            // zero stay in range.
            if (zeroAsMinValue && minValue > 0)
            {
                minValue = 0;
            }

            return true;
        }

        private int get_LegendXSpacing()
        {
            // Number of data points between x labels for each time frame.
            return timeFrame switch
            {
                TimeFrame.Daily => 7,
                TimeFrame.Weekly => 4,
                TimeFrame.Monthly => 3,
                TimeFrame.Yearly => 1,
                _ => 1
            };
        }

        private GraphChart_LegendLine get_NewValueLine()
        {
            GraphChart_LegendLine line = Recycler.Retrieve(legendLinePrefab, legendLineParent);
            legendLines.Add(line);

            return line;
        }

        private void do_SetLegendX()
        {
            int spacing = get_LegendXSpacing();

            // Walks back from the last value so the last point is always labelled, e.g. 10 daily
            // values give labels at indices 9 and 2, each with a thin vertical grid line.
            for (int ii = values.Length - 1; ii >= 0; ii -= spacing)
            {
                float xPos = get_PositionX(ii);

                GraphChart_LegendX val = Recycler.Retrieve(legendXPrefab, legendXParent);
                legendX.Add(val);

                val.Do_SetText(new GameDate(values[ii].Item2).Get_String());
                val.Do_SetPosition(xPos);

                get_NewValueLine().Do_SetVertical(xPos, lineThicknessThin, lineColorThin);
            }
        }

        private void do_SetLegendY()
        {
            Recycler.MatchCount(legendYCount, ref legendY, legendYPrefab, legendYParent);

            for (int ii = 0; ii < legendYCount; ++ii)
            {
                // Spreads the labels evenly from min to max, e.g. 5 labels over 0 to 1000 give 0,
                // 250, 500, 750 and 1000; each line sits at its rounded value.
                float pct = ii / (legendYCount - 1f);
                int value = Mathf.RoundToInt(Mathf.Lerp(minValue, maxValue, pct));
                float yPos = get_PositionY(value);

                legendY[ii].Do_SetPosition(yPos);
                legendY[ii].Do_SetText(FinanceManager.Do_FormatMoney(value));

                get_NewValueLine().Do_SetHorizontal(yPos, lineThicknessThin, lineColorThin);
            }

            // A thicker line marks zero whenever the range includes it.
            if (minValue <= 0 && maxValue >= 0)
            {
                get_NewValueLine().Do_SetHorizontal(get_PositionY(0), lineThicknessThick, lineColorThick);
            }
        }
    }
}
