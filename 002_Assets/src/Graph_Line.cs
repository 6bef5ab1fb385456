/*
 * A line segment drawn from one point to another by setting its position, rotation and length.
 * When it is built from two Graph_Point objects it keeps them, so the parameterless Do_SetLine can
 * redraw it as they move, and Recycle forgets them.
 */
using MiriNor;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class Graph_Line : MonoBehaviour, IRecyclable
    {
        [SerializeField] private RectTransform thisRectT;
        [SerializeField] private Image lineImage;

        private bool hasPoints;
        private Graph_Point pointA;
        private Graph_Point pointB;

        public void Do_SetLine(Vector2 pointA, Vector2 pointB)
        {
            thisRectT.anchoredPosition = pointA;
            
            // Turns the up axis toward B, e.g. A (0, 0) and B (10, 10) give -45 degrees and a
            // length of about 14.14; equal points keep the old rotation.
            if (pointA != pointB)
            {
                thisRectT.localEulerAngles = new Vector3(0, 0, Vector2.SignedAngle(Vector2.up, pointB - pointA));
            }

            thisRectT.sizeDelta = new Vector2(thisRectT.sizeDelta.x, Vector2.Distance(pointA, pointB));
        }

        public void Do_SetLine(Graph_Point pointA, Graph_Point pointB)
        {
            hasPoints = true;
            this.pointA = pointA;
            this.pointB = pointB;

            Do_SetLine(pointA.Get_Position(), pointB.Get_Position());
        }

        public void Do_SetLine()
        {
            if (hasPoints)
            {
                Do_SetLine(pointA.Get_Position(), pointB.Get_Position());
            }
        }

        public void Do_SetColor(Color color)
        {
            lineImage.color = color;
        }

        public void Recycle()
        {
            hasPoints = false;
            pointA = null;
            pointB = null;
        }
    }

}
