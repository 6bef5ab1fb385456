/*
 * Places an x label at the given x with its y reset to zero.
 */
using UnityEngine;

namespace SELTAVEL
{
    public class GraphChart_LegendX : GraphChart_Legend
    {
        public override void Do_SetPosition(float position)
        {
            thisRectT.anchoredPosition = new Vector2(position, 0f);
        }
    }
}
