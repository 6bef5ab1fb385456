// Stand-in for Unity's uGUI Image, RawImage and Text: they keep their sprite/texture/text settings; Text gives plain
// metrics (a character is half the font size wide, a line 1.2 times its height); nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class Image : MaskableGraphic, ICanvasRaycastFilter, ILayoutElement
	{
		public enum Type
		{
			Simple = 0,
			Sliced = 1,
			Tiled = 2,
			Filled = 3
		}

		public enum FillMethod
		{
			Horizontal = 0,
			Vertical = 1,
			Radial90 = 2,
			Radial180 = 3,
			Radial360 = 4
		}

		[SerializeField] private Sprite m_Sprite;
		[SerializeField] private Type m_Type = Type.Simple;
		[SerializeField] private bool m_FillCenter = true;
		[SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
		[Range(0, 1)] [SerializeField] private float m_FillAmount = 1f;
		[SerializeField] private bool m_FillClockwise = true;
		[SerializeField] private int m_FillOrigin;
		private Sprite overrideSpriteValue;
		private float alphaHitTestThreshold;

		public Sprite sprite
		{
			get => m_Sprite;
			set
			{
				if (m_Sprite == value)
					return;
				m_Sprite = value;
				SetAllDirty();
			}
		}

		public Sprite overrideSprite
		{
			get => overrideSpriteValue != null ? overrideSpriteValue : m_Sprite;
			set
			{
				overrideSpriteValue = value;
				SetAllDirty();
			}
		}

		public Type type { get => m_Type; set { if (m_Type != value) { m_Type = value; SetVerticesDirty(); } } }
		public bool fillCenter { get => m_FillCenter; set { if (m_FillCenter != value) { m_FillCenter = value; SetVerticesDirty(); } } }
		public float fillAmount { get => m_FillAmount; set { float v = Mathf.Clamp01(value); if (m_FillAmount != v) { m_FillAmount = v; SetVerticesDirty(); } } }
		public bool fillClockwise { get => m_FillClockwise; set { if (m_FillClockwise != value) { m_FillClockwise = value; SetVerticesDirty(); } } }
		/// <summary>
		/// Unity divides by the canvas's reference pixels per unit and a multiplier set on the
		/// Image, while this stub fixes that reference at 100.
		/// </summary>
		public float pixelsPerUnit => overrideSprite == null ? 1f : overrideSprite.pixelsPerUnit / 100f;

		public override Texture mainTexture => overrideSprite != null ? overrideSprite.texture : null;

		/// <summary> Filled images draw only the filled part: a horizontal or vertical fill shrinks the quad. </summary>
		protected override void OnPopulateMesh(VertexHelper vh)
		{
			// Sliced, Tiled and radial fills fall back to one plain quad here, with UVs spanning 0
			// to 1 rather than the sprite's rect in its texture. Unity builds the matching sliced,
			// tiled or radial geometry from the sprite.
			if (m_Type != Type.Filled || (m_FillMethod != FillMethod.Horizontal && m_FillMethod != FillMethod.Vertical))
			{
				base.OnPopulateMesh(vh);
				if (m_Type == Type.Filled && m_FillAmount <= 0f)
					vh.Clear();
				return;
			}
			vh.Clear();
			if (m_FillAmount <= 0f)
				return;
			Rect r = GetPixelAdjustedRect();
			if (m_FillMethod == FillMethod.Horizontal)
			{
				float w = r.width * m_FillAmount;
				r = m_FillOrigin == 1 ? new Rect(r.xMax - w, r.y, w, r.height) : new Rect(r.x, r.y, w, r.height);
			}
			else
			{
				float h = r.height * m_FillAmount;
				r = m_FillOrigin == 1 ? new Rect(r.x, r.yMax - h, r.width, h) : new Rect(r.x, r.y, r.width, h);
			}
			Color32 c = color;
			vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
			vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}

		public override void SetNativeSize()
		{
			Sprite s = overrideSprite;
			if (s == null)
				return;
			rectTransform.anchorMax = rectTransform.anchorMin;
			rectTransform.sizeDelta = new Vector2(s.rect.width, s.rect.height) / pixelsPerUnit;
			SetAllDirty();
		}

		/// <summary> With an alpha threshold, the sprite's pixel under the point must be at least that opaque. </summary>
		public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
		{
			// The threshold has no setter in this stub and stays 0, so every point passes. Unity
			// sets it through alphaHitTestMinimumThreshold.
			if (alphaHitTestThreshold <= 0f)
				return true;
			if (alphaHitTestThreshold > 1f)
				return false;
			Sprite s = overrideSprite;
			if (s == null || s.texture == null)
				return true;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPoint, eventCamera, out Vector2 local))
				return false;
			Rect r = GetPixelAdjustedRect();
			float u = r.width == 0f ? 0f : (local.x - r.x) / r.width;
			float v = r.height == 0f ? 0f : (local.y - r.y) / r.height;
			Rect texRect = s.textureRect;
			float x = (texRect.x + texRect.width * u) / s.texture.width;
			float y = (texRect.y + texRect.height * v) / s.texture.height;
			return s.texture.GetPixelBilinear(x, y).a >= alphaHitTestThreshold;
		}

		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth => 0f;
		public virtual float preferredWidth => overrideSprite == null ? 0f : overrideSprite.rect.width / pixelsPerUnit;
		public virtual float flexibleWidth => -1f;
		public virtual float minHeight => 0f;
		public virtual float preferredHeight => overrideSprite == null ? 0f : overrideSprite.rect.height / pixelsPerUnit;
		public virtual float flexibleHeight => -1f;
		public virtual int layoutPriority => 0;
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] private Texture m_Texture;
		[SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

		public Texture texture
		{
			get => m_Texture;
			set
			{
				if (m_Texture == value)
					return;
				m_Texture = value;
				SetVerticesDirty();
				SetMaterialDirty();
			}
		}

		public Rect uvRect
		{
			get => m_UVRect;
			set
			{
				if (m_UVRect == value)
					return;
				m_UVRect = value;
				SetVerticesDirty();
			}
		}

		public override Texture mainTexture => m_Texture;

		public override void SetNativeSize()
		{
			if (m_Texture == null)
				return;
			rectTransform.anchorMax = rectTransform.anchorMin;
			rectTransform.sizeDelta = new Vector2(m_Texture.width * uvRect.width, m_Texture.height * uvRect.height);
		}

		protected override void OnPopulateMesh(VertexHelper vh)
		{
			Rect r = GetPixelAdjustedRect();
			Rect uv = m_UVRect;
			Color32 c = color;
			vh.Clear();
			vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(uv.xMin, uv.yMin));
			vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(uv.xMin, uv.yMax));
			vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(uv.xMax, uv.yMax));
			vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(uv.xMax, uv.yMin));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}
	}

	/// <summary> Plain text metrics shared by Text and TMP: width = longest line × fontSize × 0.5, height = lines × fontSize × 1.2. </summary>
	internal static class TextMetrics
	{
		internal static Vector2 Get_PreferredSize(string text, float fontSize, float wrapWidth = float.PositiveInfinity)
		{
			if (string.IsNullOrEmpty(text))
				return Vector2.zero;
			float charWidth = fontSize * 0.5f;
			int lines = 0;
			float longest = 0f;
			foreach (string rawLine in text.Replace("\r", "").Split('\n'))
			{
				string line = System.Text.RegularExpressions.Regex.Replace(rawLine, "<[^>]*>", "");
				float width = line.Length * charWidth;
				if (!float.IsInfinity(wrapWidth) && wrapWidth > 0f && width > wrapWidth)
				{
					int perLine = Math.Max(1, (int)(wrapWidth / charWidth));
					lines += (line.Length + perLine - 1) / perLine;
					longest = Math.Max(longest, perLine * charWidth);
				}
				else
				{
					lines++;
					longest = Math.Max(longest, width);
				}
			}
			return new Vector2(longest, lines * fontSize * 1.2f);
		}
	}

	public class Text : MaskableGraphic, ILayoutElement
	{
		[SerializeField] protected string m_Text = "";
		[SerializeField] private int m_FontSize = 14;

		public virtual string text
		{
			get => m_Text;
			set
			{
				string v = value ?? "";
				if (m_Text == v)
					return;
				m_Text = v;
				SetVerticesDirty();
				SetLayoutDirty();
			}
		}

		public int fontSize { get => m_FontSize; set { m_FontSize = value; SetVerticesDirty(); SetLayoutDirty(); } }

		protected override void OnPopulateMesh(VertexHelper vh) => vh.Clear();

		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth => 0f;
		public virtual float preferredWidth => TextMetrics.Get_PreferredSize(m_Text, m_FontSize).x;
		public virtual float flexibleWidth => -1f;
		public virtual float minHeight => 0f;
		public virtual float preferredHeight => TextMetrics.Get_PreferredSize(m_Text, m_FontSize, rectTransform.rect.width).y;
		public virtual float flexibleHeight => -1f;
		public virtual int layoutPriority => 0;
	}

	/// <summary> Clips raycasts (and drawing) of its children to its rect. </summary>
	[RequireComponent(typeof(RectTransform))]
	public class Mask : EventSystems.UIBehaviour, ICanvasRaycastFilter
	{
		public RectTransform rectTransform => transform as RectTransform;
		public Graphic graphic => GetComponent<Graphic>();

		/// <summary>
		/// Only raycasts are limited here. Unlike Unity's Mask, no stencil material is made, so
		/// drawing of the children is not clipped.
		/// </summary>
		public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
		{
			if (!isActiveAndEnabled)
				return true;
			return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
		}
	}
}
