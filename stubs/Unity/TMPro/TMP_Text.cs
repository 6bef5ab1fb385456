// Stand-in for Unity's TextMesh Pro text (TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_FontAsset): the components keep
// their text and settings; metrics are plain (a character is half the font size wide, a line 1.2 times its height, rich
// text tags take no room) and give lines, pages and character info; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public enum TextOverflowModes
	{
		Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6
	}

	public enum TextWrappingModes
	{
		NoWrap = 0, Normal = 1, PreserveWhitespace = 2, PreserveWhitespaceNoWrap = 3
	}

	public class TMP_FontAsset : ScriptableObject { }

	public struct TMP_CharacterInfo
	{
		public char character;
		public int index;
		public bool isVisible;
	}

	public struct TMP_LineInfo
	{
		public int characterCount;
		public int firstCharacterIndex;
		public int lastCharacterIndex;
	}

	public struct TMP_PageInfo
	{
		public int firstCharacterIndex;
		public int lastCharacterIndex;
	}

	/// <summary> The laid-out text: characters with their line and page, lines and pages. </summary>
	public class TMP_TextInfo
	{
		public int characterCount;
		public int pageCount;
		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[8];
		public TMP_LineInfo[] lineInfo = new TMP_LineInfo[2];
		public TMP_PageInfo[] pageInfo = new TMP_PageInfo[1];
		public TMP_Text textComponent;

		public TMP_TextInfo() { }
		public TMP_TextInfo(TMP_Text textComponent) { this.textComponent = textComponent; }
	}

	public abstract class TMP_Text : MaskableGraphic, ILayoutElement
	{
		[SerializeField] protected string m_text = "";
		[SerializeField] protected float m_fontSize = 36f;
		[SerializeField] protected TMP_FontAsset m_fontAsset;
		[SerializeField] protected Vector4 m_margin = Vector4.zero;
		[SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
		[SerializeField] protected TextWrappingModes m_TextWrappingMode = TextWrappingModes.Normal;
		[SerializeField] protected bool m_isRichText = true;
		[SerializeField] protected int m_maxVisibleCharacters = 99999;
		[SerializeField] protected int m_pageToDisplay = 1;
		[SerializeField] protected float m_characterSpacing;
		[SerializeField] protected float m_lineSpacing;

		[NonSerialized] private TMP_TextInfo textInfoValue;
		[NonSerialized] private bool textInfoDirty = true;

		public virtual string text
		{
			get => m_text;
			set
			{
				string v = value ?? "";
				if (m_text == v)
					return;
				m_text = v;
				set_TextDirty();
			}
		}

		public void SetText(string sourceText) => text = sourceText;
		public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;

		public float fontSize { get => m_fontSize; set { m_fontSize = value; set_TextDirty(); } }
		public TMP_FontAsset font { get => m_fontAsset; set { m_fontAsset = value; set_TextDirty(); } }
		public Vector4 margin { get => m_margin; set { m_margin = value; set_TextDirty(); } }
		public int maxVisibleCharacters { get => m_maxVisibleCharacters; set { m_maxVisibleCharacters = value; SetVerticesDirty(); } }
		public int pageToDisplay { get => m_pageToDisplay; set { m_pageToDisplay = value; SetVerticesDirty(); } }

		/// <summary> The text as laid out (updated on ForceMeshUpdate or when read after a change). </summary>
		public TMP_TextInfo textInfo
		{
			get
			{
				if (textInfoValue == null || textInfoDirty)
					ForceMeshUpdate();
				return textInfoValue;
			}
		}

		private void set_TextDirty()
		{
			textInfoDirty = true;
			SetVerticesDirty();
			SetLayoutDirty();
		}

		private Rect get_TextArea()
		{
			RectTransform rt = rectTransform;
			Rect r = rt == null ? new Rect(0, 0, float.PositiveInfinity, float.PositiveInfinity) : rt.rect;
			return new Rect(r.x + m_margin.x, r.y + m_margin.w, r.width - m_margin.x - m_margin.z, r.height - m_margin.y - m_margin.w);
		}

		private bool wraps => m_TextWrappingMode == TextWrappingModes.Normal || m_TextWrappingMode == TextWrappingModes.PreserveWhitespace;

		/// <summary>
		/// With rich text on, every run from '&lt;' to '&gt;' is dropped here. TextMesh Pro removes
		/// only the tags it recognizes and shows any others as typed text.
		/// </summary>
		private string get_Plain(string source) => m_isRichText ? Regex.Replace(source ?? "", "<[^>]*>", "") : (source ?? "");

		/// <summary> Breaks plain text into lines: at newlines, and (when wrapping) at the last space before the width is full. </summary>
		private List<(int start, int length)> get_Lines(string plain, float wrapWidth)
		{
			List<(int, int)> lines = new List<(int, int)>();
			float charWidth = Mathf.Max(0.0001f, m_fontSize * 0.5f + m_characterSpacing * 0.01f * m_fontSize);
			int perLine = !wraps || float.IsInfinity(wrapWidth) || wrapWidth <= 0f ? int.MaxValue : Math.Max(1, (int)(wrapWidth / charWidth + 0.001f));
			int start = 0;
			while (start <= plain.Length)
			{
				int newline = plain.IndexOf('\n', start);
				int end = newline < 0 ? plain.Length : newline;
				int lineStart = start;
				while (end - lineStart > perLine)
				{
					int cut = plain.LastIndexOf(' ', lineStart + perLine, perLine);
					int length = cut > lineStart ? cut - lineStart + 1 : perLine;
					lines.Add((lineStart, length));
					lineStart += length;
				}
				lines.Add((lineStart, end - lineStart + (newline < 0 ? 0 : 1)));
				if (newline < 0)
					break;
				start = newline + 1;
			}
			return lines;
		}

		private float lineHeight => m_fontSize * 1.2f + m_lineSpacing * 0.01f * m_fontSize;

		public Vector2 GetPreferredValues() => GetPreferredValues(m_text, float.PositiveInfinity, float.PositiveInfinity);
		public Vector2 GetPreferredValues(float width, float height) => GetPreferredValues(m_text, width, height);
		public Vector2 GetPreferredValues(string text) => GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity);

		public Vector2 GetPreferredValues(string text, float width, float height)
		{
			string plain = get_Plain(text);
			if (plain.Length == 0)
				return new Vector2(m_margin.x + m_margin.z, m_margin.y + m_margin.w);
			float wrapWidth = width <= 0f ? float.PositiveInfinity : width;
			List<(int start, int length)> lines = get_Lines(plain, wrapWidth);
			float charWidth = m_fontSize * 0.5f + m_characterSpacing * 0.01f * m_fontSize;
			float longest = 0f;
			foreach ((int start, int length) in lines)
				longest = Mathf.Max(longest, plain.Substring(start, length).TrimEnd(' ', '\n').Length * charWidth);
			return new Vector2(longest + m_margin.x + m_margin.z, lines.Count * lineHeight + m_margin.y + m_margin.w);
		}

		public virtual float preferredWidth => GetPreferredValues(m_text, float.PositiveInfinity, 0f).x;
		public virtual float preferredHeight => GetPreferredValues(m_text, get_TextArea().width, 0f).y;
		public virtual float minWidth => 0f;
		public virtual float flexibleWidth => -1f;
		public virtual float minHeight => 0f;
		public virtual float flexibleHeight => -1f;
		public virtual int layoutPriority => 0;
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }

		public void ForceMeshUpdate() => ForceMeshUpdate(false, false);

		/// <summary> Lays the current text out into textInfo (lines in the rect width, pages of the lines that fit its height). </summary>
		public virtual void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing) => GetTextInfo(m_text);

		public TMP_TextInfo GetTextInfo(string text)
		{
			if (text != m_text)
			{
				m_text = text ?? "";
				SetVerticesDirty();
				SetLayoutDirty();
			}
			string plain = get_Plain(m_text);
			Rect area = get_TextArea();
			List<(int start, int length)> lines = plain.Length == 0 ? new List<(int, int)>() : get_Lines(plain, area.width);
			int linesPerPage = m_overflowMode == TextOverflowModes.Page && area.height > 0f && !float.IsInfinity(area.height)
				? Math.Max(1, (int)(area.height / lineHeight + 0.001f))
				: int.MaxValue;
			TMP_TextInfo info = new TMP_TextInfo(this)
			{
				characterCount = plain.Length,
				pageCount = lines.Count == 0 ? 0 : (lines.Count + (linesPerPage == int.MaxValue ? lines.Count : linesPerPage) - 1) / (linesPerPage == int.MaxValue ? lines.Count : linesPerPage),
				characterInfo = new TMP_CharacterInfo[Math.Max(8, plain.Length)],
				lineInfo = new TMP_LineInfo[Math.Max(2, lines.Count)]
			};
			info.pageInfo = new TMP_PageInfo[Math.Max(1, info.pageCount)];
			for (int l = 0; l < lines.Count; l++)
			{
				(int start, int length) = lines[l];
				int page = linesPerPage == int.MaxValue ? 0 : l / linesPerPage;
				info.lineInfo[l] = new TMP_LineInfo { characterCount = length, firstCharacterIndex = start, lastCharacterIndex = start + length - 1 };
				// Here, index counts positions in the tag-stripped text. TextMesh Pro's index
				// points into the source string, so the two differ for any character that comes
				// after a rich text tag.
				for (int i = start; i < start + length; i++)
					info.characterInfo[i] = new TMP_CharacterInfo { character = plain[i], index = i, isVisible = !char.IsWhiteSpace(plain[i]) };
				if (l == 0 || page != (linesPerPage == int.MaxValue ? 0 : (l - 1) / linesPerPage))
					info.pageInfo[page].firstCharacterIndex = start;
				info.pageInfo[page].lastCharacterIndex = start + length - 1;
			}
			textInfoValue = info;
			textInfoDirty = false;
			return info;
		}

		protected override void OnPopulateMesh(VertexHelper vh) => vh.Clear();
	}

	public class TextMeshProUGUI : TMP_Text { }

	/// <summary> The 3D-world text component. </summary>
	public class TextMeshPro : TMP_Text
	{
		/// <summary>
		/// In this stub the value is only stored. The real TextMeshPro reads and writes its
		/// MeshRenderer's sortingOrder.
		/// </summary>
		public int sortingOrder { get; set; }
	}
}
