/*
 * Draws the base class's (value, date) data as a line graph, with one point per value and one line
 * joining each pair of neighbouring points. Each plot places the points first and then links the
 * lines to them. When animate is set, a coroutine slides every point from a baseline and redraws
 * each line from its points' current positions, so the lines follow the points. Recycle hands both
 * lists to Recycler after the base clears its legends.
 */
using MiriNor;
using System.Collections.Generic;
using UnityEngine;
using static MiriNor.Coroutines;

namespace SELTAVEL
{
    public class Graph : GraphChart_Base, IRecyclable
    {
        [Header("Graph")]
        [SerializeField] private bool animate = true;
        [SerializeField] private Graph_Point pointPrefab;
        [SerializeField] private RectTransform pointParent;
        [SerializeField] private Graph_Line linePrefab;
        [SerializeField] private RectTransform lineParent;

        private List<Graph_Point> points = new();
        private List<Graph_Line> lines = new();

        private Coroutine animateRoutine;

        public override void Recycle()
        {
            base.Recycle();

            Recycler.Store(ref points);
            Recycler.Store(ref lines);
        }

        protected override void do_PlotData()
        {
            // Stops a still-running animation so two coroutines never drive the same points.
            if (animateRoutine != null)
            {
                StopCoroutine(animateRoutine);
            }

            do_SetPoints();
            do_SetLines();

            if (animate)
            {
                animateRoutine = StartCoroutine(Lerp(
                    lerpValue => {
                        for (int ii = 0; ii < points.Count; ++ii)
                        {
                            points[ii].Do_Animate(lerpValue);
                        }

                        for (int ii = 0; ii < lines.Count; ++ii)
                        {
                            lines[ii].Do_SetLine();
                        }
                    },
                    0.5f, EaseType.EaseOutQuad, CalculateType.Deltatime));
            }
        }

        private void do_SetPoints()
        {
            Recycler.MatchCount(values.Length, ref points, pointPrefab, pointParent);

            // The baseline is the zero line when the range spans zero, e.g. min -50 and max 200
            // start every point at get_PositionY(0), otherwise it is the bottom of the range; null
            // turns animation off and puts the points straight at their final y.
            float? animateFromY = animate && (minValue < 0 && maxValue > 0) ? get_PositionY(0) : 
                animate ? get_PositionY(minValue) : null;

            for (int ii = 0; ii < points.Count; ++ii)
            {
                int index = ii;
                points[ii].Do_SetPoint(
                    get_PositionX(ii),
                    get_PositionY(values[ii].Item1),
                    get_ValueColor(values[ii].Item1),
                    () => { on_PointPressed(index); },
                    animateFromY
                );
            }
        }

        private void do_SetLines()
        {
            // One line per gap, so a single value yields no lines; line ii joins points ii and ii
            // + 1.
            Recycler.MatchCount(values.Length - 1, ref lines, linePrefab, lineParent);

            for (int ii = 0; ii < lines.Count; ++ii)
            {
                lines[ii].Do_SetLine(points[ii], points[ii + 1]);
            }
        }

        private void on_PointPressed(int index)
        {
            label.Do_ShowLabel(FinanceManager.Do_FormatMoney(values[index].Item1), 
                new GameDate(values[index].Item2).Get_String(), 
                points[index].transform);
        }
    }
}
