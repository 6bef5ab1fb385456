/*
 * Builds a rounded-rectangle UI graphic by writing its mesh in OnPopulateMesh. An optional shadow
 * is added first: either one offset copy, or several enlarged layers with fading alpha. The body
 * comes next, drawn either plainly or shrunk by the antialiasing width with a ring of fading
 * vertices around it. Each filled shape is a triangle fan from a centre vertex placed at the local
 * origin, the RectTransform pivot, with corner arcs of _cornerSegments + 1 points. _width and
 * _height follow the rect through OnRectTransformDimensionsChange, and the pointer handlers darken
 * color while the pointer is pressed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SELTAVEL
{
    [RequireComponent(typeof(CanvasRenderer))]
    [AddComponentMenu("Studio Procedural UI vormpies/Rounded Rectangle")]
    public class ProceduralShape : MaskableGraphic, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// The serialized size is overwritten by the rect size whenever the rect's dimensions
        /// change, so inspector values only last until then.
        /// </summary>
        [Tooltip("Width of the rectangle")]
        [SerializeField] private float _width = 200f;
        [Tooltip("Height of the rectangle")]
        [SerializeField] private float _height = 100f;
        [Tooltip("Radius of the corners")]
        [SerializeField, Range(0f, 100f)] private float _cornerRadius = 20f;
        [Tooltip("Number of segments per corner (higher = smoother)")]
        [SerializeField, Range(1, 10)] private int _cornerSegments = 5;
        
        [Tooltip("Apply shadow to rectangle")]
        [SerializeField] private bool _useShadow = false;
        [Tooltip("Shadow color")]
        [SerializeField] private Color _shadowColor = new Color(0f, 0f, 0f, 0.5f);
        [Tooltip("Shadow offset X")]
        [SerializeField] private float _shadowOffsetX = 5f;
        [Tooltip("Shadow offset Y")]
        [SerializeField] private float _shadowOffsetY = -5f;
        [Tooltip("Use soft shadow with gradient")]
        [SerializeField] private bool _useSoftShadow = true;
        [Tooltip("Soft shadow blur radius")]
        [SerializeField, Range(0f, 30f)] private float _shadowBlur = 10f;
        [Tooltip("Number of layers in soft shadow")]
        [SerializeField, Range(1, 8)] private int _shadowLayers = 3;
        
        [Header("Antialiasing")]
        [Tooltip("Enable antialiasing on edges")]
        [SerializeField] private bool _useAntialiasing = true;
        [Tooltip("Width of the antialiased edge")]
        [SerializeField, Range(0.5f, 5f)] private float _antialiasingWidth = 1f;
        [Tooltip("Number of steps for the antialiasing gradient")]
        [SerializeField, Range(1, 4)] private int _antialiasingSteps = 2;
        
        private RectTransform _rectTransform;
        /// <summary>
        /// Holds the colour from before the press, so OnPointerUp can put it back.
        /// </summary>
        private Color _defaultColor;
        
        /// <summary>
        /// Vertices in the last built mesh, counting shadow, body and ring together.
        /// </summary>
        public int VertexCount { get; private set; }
        
        protected override void Start()
        {
            base.Start();
            
            // Caches the RectTransform for OnRectTransformDimensionsChange.
            _rectTransform = GetComponent<RectTransform>();
            if (_rectTransform == null)
            {
                throw new System.NullReferenceException("RectTransform component not found");
            }
        }
        
        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            
            // This callback can fire before Start has cached the component, hence the lazy lookup.
            if (_rectTransform == null)
            {
                _rectTransform = GetComponent<RectTransform>();
            }
            
            _width = _rectTransform.rect.width;
            _height = _rectTransform.rect.height;
        }
        
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // Shadow triangles are added before the body, so the body draws over them.
            vh.Clear();
            
            // First draw shadow layers (if enabled)
            if (_useShadow)
            {
                if (_useSoftShadow)
                {
                    DrawSoftShadow(vh);
                }
                else
                {
                    DrawShadow(vh);
                }
            }
            
            // Then draw the main rectangle with antialiasing
            if (_useAntialiasing)
            {
                DrawAntialiasedRoundedRectangle(vh);
            }
            else
            {
                DrawRoundedRectangle(vh, Vector2.zero, _width, _height, _cornerRadius, color);
            }
            
            // Recorded after every shape has been added to the same VertexHelper.
            VertexCount = vh.currentVertCount;
        }
        
        private void DrawRoundedRectangle(VertexHelper vh, Vector2 center, float width, float height, float radius, Color color)
        {
            // The clamp keeps the four corner centres from crossing. Example: 200x100 with radius
            // 80 gives maxRadius 50, so radius becomes 50.
            float maxRadius = Mathf.Min(width, height) * 0.5f;
            radius = Mathf.Min(radius, maxRadius);
            
            float halfWidth = width * 0.5f;
            float halfHeight = height * 0.5f;
            
            // Start vertex index
            int startIndex = vh.currentVertCount;
            
            // Add center vertex for triangulation
            UIVertex centerVertex = UIVertex.simpleVert;
            centerVertex.position = new Vector3(center.x, center.y, 0);
            centerVertex.color = color;
            vh.AddVert(centerVertex);
            
            // Calculate corner centers
            Vector2 topRightCorner = center + new Vector2(halfWidth - radius, halfHeight - radius);
            Vector2 topLeftCorner = center + new Vector2(-halfWidth + radius, halfHeight - radius);
            Vector2 bottomLeftCorner = center + new Vector2(-halfWidth + radius, -halfHeight + radius);
            Vector2 bottomRightCorner = center + new Vector2(halfWidth - radius, -halfHeight + radius);
            
            // List to store all vertices in order
            System.Collections.Generic.List<int> vertexIndices = new System.Collections.Generic.List<int>();
            
            // Generate vertices for each corner and edge (clockwise)
            // Start from top-right corner
            GenerateCornerVertices(vh, topRightCorner, radius, 0f, _cornerSegments, color, vertexIndices);
            
            // Top edge vertex
            if (2f * radius < width)
            {
                UIVertex topEdgeVertex = UIVertex.simpleVert;
                topEdgeVertex.color = color;
                topEdgeVertex.position = new Vector3(center.x - halfWidth + radius, center.y + halfHeight, 0);
                vh.AddVert(topEdgeVertex);
                vertexIndices.Add(vh.currentVertCount - 1);
            }
            
            // Top-left corner
            GenerateCornerVertices(vh, topLeftCorner, radius, Mathf.PI * 0.5f, _cornerSegments, color, vertexIndices);
            
            // Left edge vertex
            if (2f * radius < height)
            {
                UIVertex leftEdgeVertex = UIVertex.simpleVert;
                leftEdgeVertex.color = color;
                leftEdgeVertex.position = new Vector3(center.x - halfWidth, center.y - halfHeight + radius, 0);
                vh.AddVert(leftEdgeVertex);
                vertexIndices.Add(vh.currentVertCount - 1);
            }
            
            // Bottom-left corner
            GenerateCornerVertices(vh, bottomLeftCorner, radius, Mathf.PI, _cornerSegments, color, vertexIndices);
            
            // Bottom edge vertex
            if (2f * radius < width)
            {
                UIVertex bottomEdgeVertex = UIVertex.simpleVert;
                bottomEdgeVertex.color = color;
                bottomEdgeVertex.position = new Vector3(center.x + halfWidth - radius, center.y - halfHeight, 0);
                vh.AddVert(bottomEdgeVertex);
                vertexIndices.Add(vh.currentVertCount - 1);
            }
            
            // Bottom-right corner
            GenerateCornerVertices(vh, bottomRightCorner, radius, Mathf.PI * 1.5f, _cornerSegments, color, vertexIndices);
            
            // Right edge vertex
            if (2f * radius < height)
            {
                UIVertex rightEdgeVertex = UIVertex.simpleVert;
                rightEdgeVertex.color = color;
                rightEdgeVertex.position = new Vector3(center.x + halfWidth, center.y + halfHeight - radius, 0);
                vh.AddVert(rightEdgeVertex);
                vertexIndices.Add(vh.currentVertCount - 1);
            }
            
            // Create triangles from center to edge (in a fan pattern)
            for (int i = 0; i < vertexIndices.Count; i++)
            {
                // The modulo wraps the last outline vertex back to the first, which closes the
                // fan.
                int nextIndex = (i + 1) % vertexIndices.Count;
                vh.AddTriangle(startIndex, vertexIndices[i], vertexIndices[nextIndex]);
            }
        }
        
        private void GenerateCornerVertices(VertexHelper vh, Vector2 center, float radius, float startAngle, int segments, Color color, System.Collections.Generic.List<int> vertexIndices)
        {
            // A quarter turn is split into equal steps. For example, 5 segments give steps of
            // π/10.
            float angleStep = (Mathf.PI * 0.5f) / segments;
            
            // The inclusive bound adds both ends of the arc.
            for (int i = 0; i <= segments; i++)
            {
                float angle = startAngle + i * angleStep;
                float x = center.x + Mathf.Cos(angle) * radius;
                float y = center.y + Mathf.Sin(angle) * radius;
                
                UIVertex vertex = UIVertex.simpleVert;
                vertex.position = new Vector3(x, y, 0);
                vertex.color = color;
                vh.AddVert(vertex);
                vertexIndices.Add(vh.currentVertCount - 1);
            }
        }
        
        private void DrawShadow(VertexHelper vh)
        {
            // The hard shadow has the same size as the body and is only shifted by the offset.
            Vector2 shadowOffset = new Vector2(_shadowOffsetX, _shadowOffsetY);
            DrawRoundedRectangle(vh, shadowOffset, _width, _height, _cornerRadius, _shadowColor);
        }
        
        private void DrawSoftShadow(VertexHelper vh)
        {
            Vector2 shadowOffset = new Vector2(_shadowOffsetX, _shadowOffsetY);
            
            // Draw multiple layers with decreasing alpha for a soft shadow effect
            for (int i = 0; i < _shadowLayers; i++)
            {
                // Calculate normalized layer index
                float layerFactor = _shadowLayers > 1 ? (float)i / (_shadowLayers - 1) : 0f;
                
                // Scale the shadow with layer
                float blurAmount = layerFactor * _shadowBlur;
                
                // Calculate alpha with decreasing intensity for outer layers
                float alpha = _shadowColor.a * (1f - layerFactor * 0.7f);
                
                // Create color with modified alpha
                Color layerColor = new Color(_shadowColor.r, _shadowColor.g, _shadowColor.b, alpha);
                
                // Scale the shadow size
                float scaledWidth = _width + blurAmount * 2f;
                float scaledHeight = _height + blurAmount * 2f;
                // DrawRoundedRectangle still clamps this grown radius to half the layer's shorter
                // side.
                float scaledRadius = _cornerRadius + blurAmount;
                
                // Draw this shadow layer
                DrawRoundedRectangle(vh, shadowOffset, scaledWidth, scaledHeight, scaledRadius, layerColor);
            }
        }
        
        private void DrawAntialiasedRoundedRectangle(VertexHelper vh)
        {
            // First draw the base shape without antialiasing
            float inset = _useAntialiasing ? _antialiasingWidth : 0f;
            DrawRoundedRectangle(vh, Vector2.zero, _width - inset * 2f, _height - inset * 2f, 
                Mathf.Max(0f, _cornerRadius - inset), color);
            
            // Then add the antialiased edge
            if (_useAntialiasing && _antialiasingWidth > 0f)
            {
                DrawAntialiasedEdge(vh);
            }
        }
        
        private void DrawAntialiasedEdge(VertexHelper vh)
        {
            float halfWidth = _width * 0.5f;
            float halfHeight = _height * 0.5f;
            
            // Calculate the outer and inner boundaries for the antialiasing effect
            float innerHalfWidth = halfWidth - _antialiasingWidth;
            float innerHalfHeight = halfHeight - _antialiasingWidth;
            
            // Calculate the corner radius for both inner and outer shapes
            float maxRadius = Mathf.Min(_width, _height) * 0.5f;
            // Uses the same clamp as DrawRoundedRectangle, so the outer outline follows the
            // unshrunk shape.
            float outerRadius = Mathf.Min(_cornerRadius, maxRadius);
            float innerRadius = Mathf.Max(0f, outerRadius - _antialiasingWidth);
            
            // Generate vertices for the antialiasing perimeter
            System.Collections.Generic.List<Vector2> outerPointsList = new System.Collections.Generic.List<Vector2>();
            System.Collections.Generic.List<Vector2> innerPointsList = new System.Collections.Generic.List<Vector2>();
            
            // Generate vertices for inner and outer shapes
            GenerateRoundedRectPoints(Vector2.zero, halfWidth, halfHeight, outerRadius, outerPointsList);
            GenerateRoundedRectPoints(Vector2.zero, innerHalfWidth, innerHalfHeight, innerRadius, innerPointsList);
            
            // Make sure both lists have the same number of points
            int pointCount = Mathf.Min(outerPointsList.Count, innerPointsList.Count);
            
            // Create arrays to store vertex indices
            System.Collections.Generic.List<int> outerEdgeIndices = new System.Collections.Generic.List<int>();
            System.Collections.Generic.List<int> innerEdgeIndices = new System.Collections.Generic.List<int>();
            
            // Create vertices for the antialiasing perimeter
            for (int i = 0; i < pointCount; i++)
            {
                // Get points for the interpolation
                Vector2 outerPoint = outerPointsList[i];
                Vector2 innerPoint = innerPointsList[i];
                
                // Create gradient vertices from inner to outer with varying alpha
                for (int step = 0; step <= _antialiasingSteps; step++)
                {
                    // With 2 steps, t takes the values 0, 0.5 and 1, so alpha is 0, half and full
                    // of color.a.
                    float t = (float)step / _antialiasingSteps;
                    
                    // Calculate interpolated position
                    Vector2 pos = Vector2.Lerp(outerPoint, innerPoint, t);
                    
                    // Create vertex
                    UIVertex vertex = UIVertex.simpleVert;
                    vertex.position = new Vector3(pos.x, pos.y, 0);
                    
                    // Apply a color that gradually fades based on step
                    // This creates the antialiasing effect by making edges slightly transparent
                    float alpha = t; // Linear fade from transparent (outer) to opaque (inner)
                    vertex.color = new Color(color.r, color.g, color.b, color.a * alpha);
                    
                    vh.AddVert(vertex);
                    
                    // Store the index for both the outer edge (transparent) and inner boundary (fully opaque)
                    if (step == 0)
                    {
                        outerEdgeIndices.Add(vh.currentVertCount - 1);
                    }
                    else if (step == _antialiasingSteps)
                    {
                        innerEdgeIndices.Add(vh.currentVertCount - 1);
                    }
                }
            }
            
            // Create antialiasing quads/triangles between each set of vertices
            for (int i = 0; i < pointCount; i++)
            {
                // Connect each segment between the antialiasing points
                int nextIdx = (i + 1) % pointCount;
                
                // First gradient vertex of this point and of the next point
                int currentStartIdx = outerEdgeIndices[i];
                int nextStartIdx = outerEdgeIndices[nextIdx];
                
                // Create triangles for the antialiased region with proper gradient
                for (int step = 0; step < _antialiasingSteps; step++)
                {
                    // This arithmetic only works because each point's steps + 1 vertices were
                    // added back to back.
                    int currentStepIdx = currentStartIdx + step;
                    int currentNextStepIdx = currentStartIdx + step + 1;
                    int nextStepIdx = nextStartIdx + step;
                    int nextNextStepIdx = nextStartIdx + step + 1;
                    
                    // First triangle
                    vh.AddTriangle(currentStepIdx, currentNextStepIdx, nextStepIdx);
                    
                    // Second triangle
                    vh.AddTriangle(currentNextStepIdx, nextNextStepIdx, nextStepIdx);
                }
            }
        }
        
        // Helper method to generate points for a rounded rectangle
        private void GenerateRoundedRectPoints(Vector2 center, float halfWidth, float halfHeight, float radius, System.Collections.Generic.List<Vector2> points)
        {
            // Define corner centers
            Vector2 topRightCorner = center + new Vector2(halfWidth - radius, halfHeight - radius);
            Vector2 topLeftCorner = center + new Vector2(-halfWidth + radius, halfHeight - radius);
            Vector2 bottomLeftCorner = center + new Vector2(-halfWidth + radius, -halfHeight + radius);
            Vector2 bottomRightCorner = center + new Vector2(halfWidth - radius, -halfHeight + radius);
            
            // Uses the same segment count as the body's arcs.
            int segments = _cornerSegments;
            
            // Generate points for each corner and edge (clockwise)
            // Start from top-right corner
            GenerateCornerPoints(topRightCorner, radius, 0f, segments, points);
            
            // Top edge
            if (2f * radius < halfWidth * 2f)
            {
                // Matches the top-left arc's first point, as the edge vertex does in
                // DrawRoundedRectangle.
                points.Add(center + new Vector2(-halfWidth + radius, halfHeight));
            }
            
            // Top-left corner
            GenerateCornerPoints(topLeftCorner, radius, Mathf.PI * 0.5f, segments, points);
            
            // Left edge
            if (2f * radius < halfHeight * 2f)
            {
                points.Add(center + new Vector2(-halfWidth, -halfHeight + radius));
            }
            
            // Bottom-left corner
            GenerateCornerPoints(bottomLeftCorner, radius, Mathf.PI, segments, points);
            
            // Bottom edge
            if (2f * radius < halfWidth * 2f)
            {
                points.Add(center + new Vector2(halfWidth - radius, -halfHeight));
            }
            
            // Bottom-right corner
            GenerateCornerPoints(bottomRightCorner, radius, Mathf.PI * 1.5f, segments, points);
            
            // Right edge
            if (2f * radius < halfHeight * 2f)
            {
                points.Add(center + new Vector2(halfWidth, halfHeight - radius));
            }
        }
        
        private void GenerateCornerPoints(Vector2 center, float radius, float startAngle, int segments, System.Collections.Generic.List<Vector2> points)
        {
            // Same arc as GenerateCornerVertices, but it only collects positions, so outer and
            // inner points can be paired before any vertex is made.
            float angleStep = (Mathf.PI * 0.5f) / segments;
            
            for (int i = 0; i <= segments; i++)
            {
                float angle = startAngle + i * angleStep;
                float x = center.x + Mathf.Cos(angle) * radius;
                float y = center.y + Mathf.Sin(angle) * radius;
                
                points.Add(new Vector2(x, y));
            }
        }
        
        /// <summary>
        /// Scales RGB by 0.8 and keeps alpha. For example, (1, 0.5, 0) becomes (0.8, 0.4, 0).
        /// </summary>
        Color darkerColor(Color color) { return new Color(color.r * 0.8f, color.g * 0.8f, color.b * 0.8f, color.a); }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Saves the colour before darkening it, because assigning color marks the graphic for
            // a redraw with the new tint.
            _defaultColor = color;

            color = darkerColor(color);
        }
        
        public void OnPointerUp(PointerEventData eventData)
        {
            // Restores the colour saved on pointer down.
            color = _defaultColor;
        }
    }
}  
