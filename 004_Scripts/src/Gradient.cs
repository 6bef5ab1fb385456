/*
 * Recolours a UI graphic's mesh as a vertical gradient: ModifyMesh finds the lowest and highest
 * vertex y, then blends each vertex colour from bottomColor at the lowest to topColor at the
 * highest.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MiriNor
{
 [AddComponentMenu("UI/Effects/Gradient")]
 public class Gradient : BaseMeshEffect
 {
  public Color32 topColor = Color.white;
  public Color32 bottomColor = Color.black;
  public override void ModifyMesh(VertexHelper helper)
  {
   if (!IsActive() || helper.currentVertCount == 0)
   {
    return;
   }
 
   List<UIVertex> vertices = new List<UIVertex>();
   helper.GetUIVertexStream(vertices);
 
   // Both bounds start at the first vertex, so the scan needs no sentinel values.
   float bottomY = vertices[0].position.y;
   float topY = vertices[0].position.y;
   
   for (int i = 1; i < vertices.Count; i++)
   {
    float y = vertices[i].position.y;
    if (y > topY)
    {
     topY = y;
    }
    else if (y < bottomY)
    {
     bottomY = y;
    }
   }
 
   float uiElementHeight = topY - bottomY;
   UIVertex vertex = default;
   
   for (int i = 0; i < helper.currentVertCount; i++)
   {
    helper.PopulateUIVertex(ref vertex, i);
    // Example: with bottom 0 and top 100, a vertex at y 25 takes the colour a quarter of the way
    // from bottomColor to topColor.
    vertex.color = Color32.Lerp(bottomColor, topColor, (vertex.position.y - bottomY) / uiElementHeight);
    helper.SetUIVertex(vertex, i);
   }
  }
 }
}
