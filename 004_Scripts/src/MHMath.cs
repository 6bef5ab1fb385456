/*
 * Evaluates a cubic Bezier curve: time 0 returns startPoint, 1 returns endPoint, and 0.5 weights
 * the points 1/8, 3/8, 3/8, 1/8.
 */
using UnityEngine;

namespace MiriNor
{
 public static class MHMath
 {
  public static Vector3 CalculateBezierPoint(float time, Vector3 startPoint, Vector3 point1, Vector3 point2, Vector3 endPoint)
  {
   float u = 1f - time;
   
   return Mathf.Pow(u, 3) * startPoint
          + 3f * Mathf.Pow(u, 2) * time * point1
          + 3f * u * Mathf.Pow(time, 2) * point2
          + Mathf.Pow(time, 3) * endPoint;
  }
 }
}
