/*
 * Integer hex-grid coordinate stored as x and y, with z derived so that x + y + z is 0. It
 * supports arithmetic and equality, distance, rotation in one-direction steps, and conversion to
 * and from 2D world positions with rounding to the nearest hex. It can also list the neighbours,
 * rings and filled areas around a hex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MiriNor
{
 [Serializable]
 public struct HexVector : IEquatable<HexVector>
 {
  private const float horizontalMultiplier = 1.5f;
  private const float verticalMultiplier = 0.866025403784f;
  
  public int x;
  public int y;
  
  public int z => -x - y;

  /// <summary>
  /// The largest absolute component is the number of steps from the origin; for (2,-3), z is 1 and
  /// length is 3.
  /// </summary>
  public int length => Mathf.Max(Mathf.Abs(x), Mathf.Abs(y), Mathf.Abs(z));
  
  public HexVector(int x, int y)
  {
   this.x = x;
   this.y = y;
  }
  
  public static HexVector zero => new HexVector(0, 0);
  /// <summary>
  /// Each unit step changes two components by one, and one clockwise turn goes north, northEast,
  /// southEast, south, southWest, northWest.
  /// </summary>
  public static HexVector north => new HexVector(-1, 1);
  public static HexVector northEast => new HexVector(0, 1);
  public static HexVector southEast => new HexVector(1, 0);
  public static HexVector south => new HexVector(1, -1);
  public static HexVector southWest => new HexVector(0, -1);
  public static HexVector northWest => new HexVector(-1, 0);

  public static HexVector operator +(HexVector left, HexVector right)
  {
   return new HexVector(left.x + right.x, left.y + right.y);
  }
  
  public static HexVector operator -(HexVector left, HexVector right)
  {
   return new HexVector(left.x - right.x, left.y - right.y);
  }
  
  public static HexVector operator *(HexVector left, int right)
  {
   return new HexVector(left.x * right, left.y * right);
  }
  public static HexVector operator *(int left, HexVector right)
  {
   return new HexVector(right.x * left, right.y * left);
  }
  
  public static bool operator ==(HexVector left, HexVector right)
  {
   return left.x == right.x && left.y == right.y;
  }
  public static bool operator !=(HexVector left, HexVector right)
  {
   return left.x != right.x || left.y != right.y;
  }

  public static IEnumerable<HexVector> Get_Directions()
  {
   return new HexVector[] { north, northEast, southEast, south, southWest, northWest };
  }

  public IEnumerable<HexVector> Get_Neighbors()
  {
   // ToArray yields a separate array, which is then offset in place; the order matches
   // Get_Directions.
   HexVector[] directions = Get_Directions().ToArray();
   for (int i = 0; i < directions.Length; i++)
   {
    directions[i] += this;
   }
   
   return directions;
  }

  public override bool Equals(object obj)
  {
   if (obj is HexVector vector)
   {
    if (x == vector.x)
     return y == vector.y;
   }
 
   return false;
  }
  
  public bool Equals(HexVector other)
  {
   return x == other.x && y == other.y;
  }

  public override int GetHashCode()
  {
   return HashCode.Combine(x, y);
  }
  
  public Vector2 Get_HexToWorldPosition(float tileRadius)
  {
   float horizontalSpacing = tileRadius * horizontalMultiplier;
   float verticalSpacing = tileRadius * verticalMultiplier;
   
   // Example with tileRadius 1: hex (1,0) has z -1, so it maps to x 1.5 and y -0.866025....
   return new Vector2(-z * horizontalSpacing, (-x + y) * verticalSpacing);
  }
  
  public static HexVector Get_WorldToHexPosition(Vector2 worldPosition, float tileRadius)
  {
   float horizontalSpacing = tileRadius * horizontalMultiplier;
   float verticalSpacing = tileRadius * verticalMultiplier;
   
   float q = worldPosition.x / horizontalSpacing;
   float r = worldPosition.y / verticalSpacing;
   
   // Here q works out as x + y and r as y - x, so halving their difference and sum recovers x and
   // y; world (1.5, -0.866...) with radius 1 gives q 1, r -1 and hex (1,0).
   return Get_NearestHex((q - r) / 2f, (q + r) / 2f);
  }
  
  public static HexVector Get_NearestHex(float x, float y)
  {
   float tempZ = -x - y;
   
   int nearestX = Mathf.RoundToInt(x);
   int nearestY = Mathf.RoundToInt(y);
   int nearestZ = Mathf.RoundToInt(tempZ);
   
   float differenceX = Mathf.Abs(x - nearestX);
   float differenceY = Mathf.Abs(y - nearestY);
   float differenceZ = Mathf.Abs(tempZ - nearestZ);
 
   // The component with the largest rounding error is rebuilt from the other two so they still sum
   // to 0; z is not stored, so it needs no rebuild. Example: (0.4, 0.4) rounds to 0, 0, -1 with
   // errors 0.4, 0.4, 0.2, so y becomes 1, giving (0,1).
   if (differenceX > differenceY && differenceX > differenceZ)
    nearestX = -nearestY - nearestZ;
   else if (differenceY > differenceZ)
    nearestY = -nearestX - nearestZ;
   
   return new HexVector(nearestX, nearestY);
  }

  public override string ToString()
  {
   return $"HexVector({x}, {y}, {z})";
  }
  
  public static int Get_Distance(HexVector from, HexVector to)
  {
   return (to - from).length;
  }
  
  public int Get_Distance(HexVector to)
  {
   return (to - this).length;
  }

  public HexVector Get_RotatedClockwise()
  {
   // One clockwise turn maps (x, y) to (-z, -x): north (-1,1) becomes (0,1), which is northEast.
   return new HexVector(-z, -x);
  }
  
  public HexVector Get_RotatedClockwiseTwice()
  {
   return new HexVector(y, z);
  }
  
  public HexVector Get_RotatedCounterClockwise()
  {
   return new HexVector(-y, -z);
  }
  
  public HexVector Get_RotatedCounterClockwiseTwice()
  {
   return new HexVector(z, x);
  }
  
  public IEnumerable<HexVector> Get_Ring(int radius)
  {
   if (radius <= 0)
   {
    Debug.LogError("Invalid radius: " + radius);
    return new HexVector[]{ this };
   }
   
   // The walk starts radius steps north and heads southEast, turning clockwise after each side;
   // its last step lands back on the start, so the ring holds 6 × radius cells.
   HexVector currentHex = this + north * radius;
   HexVector direction = southEast;
   HashSet<HexVector> result = new HashSet<HexVector>();
 
   for (int i = 0; i < 6; i++)
   {
    for (int j = 0; j < radius; j++)
    {
     currentHex += direction;
     result.Add(currentHex);
    }
    
    direction = direction.Get_RotatedClockwise();
   }
   
   return result;
  }
  
  public IEnumerable<HexVector> Get_Area(int radius, bool includeMiddle)
  {
   if (radius < 0)
   {
    Debug.LogError("Invalid radius");
    return new HexVector[0];
   }
   
   if (radius == 0)
   {
    return includeMiddle ? new HexVector[]{ this } : new HexVector[0];
   }
 
   HashSet<HexVector> result = new HashSet<HexVector>();
 
   if (includeMiddle)
   {
    result.Add(this);
   }
 
   HexVector currentHex, direction;
   // Each pass walks the ring at distance i as Get_Ring does, so radius 2 yields 6 + 12 = 18
   // cells, plus the middle if requested.
   for (int i = 1; i <= radius; i++)
   {
    currentHex = this + north * i;
    direction = southEast;
 
    for (int j = 0; j < 6; j++)
    {
     for (int k = 0; k < i; k++)
     {
      currentHex += direction;
      result.Add(currentHex);
     }
 
     direction = direction.Get_RotatedClockwise();
    }
   }
 
   return result;
  }
 }
}
