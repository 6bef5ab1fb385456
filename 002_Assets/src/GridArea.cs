/*
 * Describes an axis-aligned rectangle of grid cells by its lower corner and size; cells from
 * position up to position plus size minus one are inside. It builds such a rectangle from world
 * points on the XZ plane, lists its cells and its surrounding ring, and tests points, containment
 * and overlap, which Grid, GridAreaBlocker and GridAreaTransform build on.
 */
using MiriNor;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace SELTAVEL
{

    [System.Serializable]
    public struct GridArea
    {

        public Vector2Int position;
        public Vector2Int size;

        public GridArea(GridArea gridArea)
        {
            this.position = gridArea.position;
            this.size = gridArea.size;
        }

        public GridArea(Vector2Int position, Vector2Int size)
        {
            this.position = position;
            this.size = size;
        }

        /// <summary>
        /// Uses world x and z and sorts each axis, so point order does not matter. For example,
        /// (1.2, y, 3.7) and (4.6, y, 0.9) give position (1,1) and size (3,3), since 3.4 and 2.8
        /// both round to 3.
        /// </summary>
        public GridArea(Vector3 pointA, Vector3 pointB)
        {
            Vector2 minPoint = new Vector2(Mathf.Min(pointA.x, pointB.x), Mathf.Min(pointA.z, pointB.z));
            Vector2 maxPoint = new Vector2(Mathf.Max(pointA.x, pointB.x), Mathf.Max(pointA.z, pointB.z));
            this.position = new Vector2Int(Mathf.RoundToInt(minPoint.x), Mathf.RoundToInt(minPoint.y));
            this.size = new Vector2Int(Mathf.RoundToInt(maxPoint.x - minPoint.x), Mathf.RoundToInt(maxPoint.y - minPoint.y));
        }


        /// <summary>
        /// Rounds half the size up, so size (5,4) gives (3,2).
        /// </summary>
        public Vector2Int Get_MiddlePointLocal =>
            new Vector2Int(Mathf.CeilToInt(this.size.x * 0.5f), Mathf.CeilToInt(this.size.y * 0.5f));
        public Vector2Int Get_MiddlePointGrid => position + Get_MiddlePointLocal;

        public Vector2Int Get_BottomLeftPointGrid => position;
        /// <summary>
        /// Corner getters return the last included cell, hence the minus one; size (3,2) at (0,0)
        /// gives bottom right (2,0) and top right (2,1).
        /// </summary>
        public Vector2Int Get_BottomRightPointGrid => new Vector2Int(position.x + size.x - 1, position.y);
        public Vector2Int Get_TopLeftPointGrid => new Vector2Int(position.x, position.y + size.y - 1);
        public Vector2Int Get_TopRightPointGrid => new Vector2Int(position.x + size.x - 1, position.y + size.y - 1);


        /// <summary>
        /// Stores cells row by row at index y times width plus x, so size (3,2) puts offset (1,1)
        /// at index 4. Any array passed in is replaced, not reused.
        /// </summary>
        public void Get_GridPoints(ref Vector2Int[] gridPoints)
        {
            gridPoints = new Vector2Int[this.size.x * this.size.y];
            for (int x = 0; x < this.size.x; x++)
            {
                for (int y = 0; y < this.size.y; y++)
                    gridPoints[(y * this.size.x) + x] = new Vector2Int(this.position.x + x, this.position.y + y);
            }
        }

        public Vector2Int[] Get_GridPoints()
        {
            Vector2Int[] gridPoints = null;
            Get_GridPoints(ref gridPoints);
            return gridPoints;
        }

        /// <summary>
        /// Lower bounds are inclusive and upper bounds exclusive; Vector2Int arguments convert
        /// implicitly to Vector2.
        /// </summary>
        public bool Get_IsPointWithinThisArea(Vector2 gridPoint)
        {
            return
                gridPoint.x >= this.position.x
                && gridPoint.x < this.position.x + size.x
                && gridPoint.y >= this.position.y
                && gridPoint.y < this.position.y + size.y;
        }

        public bool Get_IsAreaWithinThisArea(GridArea otherArea)
        {
            return
                Get_IsPointWithinThisArea(otherArea.position)
                && Get_IsPointWithinThisArea(otherArea.position + otherArea.size - Vector2Int.one);
        }

        /// <summary>
        /// Compares inclusive corners per axis. Areas that only touch, such as (0,0) size (2,2) and
        /// (2,0) size (1,1), give false because 2 is greater than 1.
        /// </summary>
        public bool Get_DoesAreaOverlap(GridArea otherArea)
        {
            Vector2Int thisTopLeft = Get_TopLeftPointGrid;
            Vector2Int thisBottomRight = Get_BottomRightPointGrid;
            Vector2Int otherTopLeft = otherArea.Get_TopLeftPointGrid;
            Vector2Int otherBottomRight = otherArea.Get_BottomRightPointGrid;
            if (thisTopLeft.x > otherBottomRight.x || otherTopLeft.x > thisBottomRight.x)
                return false;
            if (thisBottomRight.y > otherTopLeft.y || otherBottomRight.y > thisTopLeft.y)
                return false;
            return true;
        }

        /// <summary>
        /// Returns the ring of cells one step outside the area, corners included. For example,
        /// position (0,0) size (2,1) gives 10 cells spanning (-1,-1) to (2,1).
        /// </summary>
        public IEnumerable<Vector2Int> Get_Outline()
        {
            HashSet<Vector2Int> outline = new HashSet<Vector2Int>();
            var start = this.position - Vector2Int.one;
            var end = this.position + this.size;
            for (int x = 0; x < this.size.x; x++)
            {
                int pos = this.position.x + x;
                outline.Add(new Vector2Int(pos, start.y));
                outline.Add(new Vector2Int(pos, end.y));
            }
            for (int y = 0; y < this.size.y; y++)
            {
                int pos = this.position.y + y;
                outline.Add(new Vector2Int(start.x, pos));
                outline.Add(new Vector2Int(end.x, pos));
            }
            outline.Add(start); outline.Add(end);
            outline.Add(new Vector2Int(start.x, end.y));
            outline.Add(new Vector2Int(end.x, start.y));
            return outline;
        }


        /// <summary>
        /// Grid's HashSet does not call this method, because the struct does not declare
        /// IEquatable&lt;GridArea&gt;; it uses default field-by-field value equality, which gives
        /// the same result.
        /// </summary>
        public bool Equals(GridArea other) =>
            this.position.x == other.position.x && this.position.y == other.position.y &&
            this.size.x == other.size.x && this.size.y == other.size.y;



        public void Do_DrawGizmo()
        {
            FrankGizmos.Do_DrawSquare((Vector2)this.position, (Vector2)this.size, 0.1f, 0.1f);
        }


    }

}
