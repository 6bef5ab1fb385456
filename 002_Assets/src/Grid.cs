/*
 * Treats a set of rectangular areas as one shape: a point belongs to it if any area contains it.
 * The grid also reports the bounding box of all its areas, which callers use to size dense lookup
 * arrays. Areas are kept in a HashSet, so equal areas collapse to one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELTAVEL
{

    public struct Grid
    {

        private HashSet<GridArea> areas;

        public Grid(GridArea area) => this.areas = new HashSet<GridArea>() { area };
        public Grid(IEnumerable<GridArea> areas) => this.areas = areas.ToHashSet();

        /// <summary>
        /// The max corner is exclusive, position plus size. For example, areas at (0,0) size (2,2)
        /// and (3,1) size (1,4) give min (0,0) and max (4,5). The method returns true in every
        /// case.
        /// </summary>
        public bool Get_GridInfo(out Vector2Int minPoint, out Vector2Int maxPoint)
        {
            minPoint = new Vector2Int(int.MaxValue, int.MaxValue);
            maxPoint = new Vector2Int(int.MinValue, int.MinValue);
            foreach (var area in this.areas)
            {
                minPoint.x = Mathf.Min(minPoint.x, area.position.x);
                minPoint.y = Mathf.Min(minPoint.y, area.position.y);
                maxPoint.x = Mathf.Max(maxPoint.x, area.position.x + area.size.x);
                maxPoint.y = Mathf.Max(maxPoint.y, area.position.y + area.size.y);
            }
            return true;
        }

        public IEnumerable<GridArea> Get_GridAreas() => this.areas;
        public bool Get_IsAreaWithinGrid(GridArea area)
        {
            Vector2Int[] points = area.Get_GridPoints();
            return Get_ArePointsWithinGrid(points);
        }

        /// <summary>
        /// Stops at the first point outside; an empty sequence gives true.
        /// </summary>
        public bool Get_ArePointsWithinGrid(IEnumerable<Vector2Int> points)
        {
            foreach (var point in points)
                if (!Get_IsPointWithinGrid(point))
                    return false;
            return true;
        }


        public bool Get_IsPointWithinGrid(Vector2Int point)
        {
            foreach (var area in areas)
            {
                if (area.Get_IsPointWithinThisArea(point))
                    return true;
            }

            return false;
        }

    }

}
