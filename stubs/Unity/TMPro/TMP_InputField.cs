// Stand-in for Unity's TextMesh Pro input field and dropdown. The input field keeps its text, validates it by content
// type and character limit, focuses when selected (clicked) and raises onValueChanged/onEndEdit/onSubmit/onSelect/onDeselect.
// Host API: inputField.Do_Type(string characters) types into the focused field as a user's keyboard would ('\n' is Enter,
// '\b' is Backspace); inputField.Do_Submit() presses Enter; inputField.Do_Cancel() presses Escape. While the field is
// selected, Keyboard.current's Enter, Escape and Backspace work on it too.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_InputField : Selectable, IUpdateSelectedHandler, IPointerClickHandler, ISubmitHandler, ICancelHandler
	{
		public enum ContentType
		{
			Standard,
			Autocorrected,
			IntegerNumber,
			DecimalNumber,
			Alphanumeric,
			Name,
			EmailAddress,
			Password,
			Pin,
			Custom
		}

		public enum LineType
		{
			SingleLine,
			MultiLineSubmit,
			MultiLineNewline
		}

		public enum CharacterValidation
		{
			None,
			Digit,
			Integer,
			Decimal,
			Alphanumeric,
			Name,
			Regex,
			EmailAddress,
			CustomValidator
		}

		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[Serializable] public class SelectionEvent : UnityEvent<string> { }

		[SerializeField] protected RectTransform m_TextViewport;
		[SerializeField] protected TMP_Text m_TextComponent;
		[SerializeField] protected Graphic m_Placeholder;
		[SerializeField] private ContentType m_ContentType = ContentType.Standard;
		[SerializeField] private LineType m_LineType = LineType.SingleLine;
		[SerializeField] private int m_CharacterLimit;
		[SerializeField] private bool m_ReadOnly;
		[SerializeField] private bool m_RichText = true;
		[SerializeField] private char m_AsteriskChar = '*';
		[SerializeField] private bool m_ResetOnDeActivation = true;
		[SerializeField] private bool m_OnFocusSelectAll = true;
		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
		[SerializeField] private SelectionEvent m_OnSelect = new SelectionEvent();
		[SerializeField] private SelectionEvent m_OnDeselect = new SelectionEvent();
		[SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

		[NonSerialized] private bool focused;
		[NonSerialized] private string originalText = "";
		[NonSerialized] private int caret;
		[NonSerialized] private bool wasCanceled;

		public TMP_Text textComponent { get => m_TextComponent; set { m_TextComponent = value; update_Label(); } }
		public RectTransform textViewport { get => m_TextViewport; set => m_TextViewport = value; }
		public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; update_Label(); } }
		public ContentType contentType { get => m_ContentType; set { m_ContentType = value; update_Label(); } }
		public LineType lineType { get => m_LineType; set => m_LineType = value; }
		public bool multiLine => m_LineType != LineType.SingleLine;
		public int characterLimit { get => m_CharacterLimit; set { m_CharacterLimit = Math.Max(0, value); SetText(m_Text); } }
		public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }
		public bool richText { get => m_RichText; set => m_RichText = value; }
		public char asteriskChar { get => m_AsteriskChar; set { m_AsteriskChar = value; update_Label(); } }
		public bool resetOnDeActivation { get => m_ResetOnDeActivation; set => m_ResetOnDeActivation = value; }
		public bool onFocusSelectAll { get => m_OnFocusSelectAll; set => m_OnFocusSelectAll = value; }
		public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
		public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
		public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }
		public SelectionEvent onDeselect { get => m_OnDeselect; set => m_OnDeselect = value; }
		public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

		public bool isFocused => focused;
		public int caretPosition { get => caret; set => caret = Mathf.Clamp(value, 0, m_Text.Length); }
		public int stringPosition { get => caret; set => caretPosition = value; }

		public string text
		{
			get => m_Text;
			set => SetText(value);
		}

		public void SetTextWithoutNotify(string input) => SetText(input, false);

		protected void SetText(string value, bool sendCallback = true)
		{
			string input = value ?? "";
			if (m_LineType == LineType.SingleLine)
				input = input.Replace("\0", string.Empty).Replace("\n", "").Replace("\r", "");
			string validated = "";
			foreach (char c in input)
			{
				if (m_CharacterLimit > 0 && validated.Length >= m_CharacterLimit)
					break;
				if (m_ContentType == ContentType.Standard || m_ContentType == ContentType.Autocorrected || m_ContentType == ContentType.Password || m_ContentType == ContentType.Custom || is_Valid(validated, validated.Length, c))
					validated += c;
			}
			if (validated == m_Text)
				return;
			m_Text = validated;
			caret = Mathf.Clamp(caret, 0, m_Text.Length);
			update_Label();
			if (sendCallback)
				m_OnValueChanged.Invoke(m_Text);
		}

		private bool is_Valid(string current, int pos, char ch)
		{
			switch (m_ContentType)
			{
				case ContentType.Pin:
					return char.IsDigit(ch);
				case ContentType.IntegerNumber:
					return char.IsDigit(ch) || (ch == '-' && pos == 0 && !current.Contains("-"));
				case ContentType.DecimalNumber:
					return char.IsDigit(ch) || (ch == '-' && pos == 0 && !current.Contains("-")) || ((ch == '.' || ch == ',') && !current.Contains(".") && !current.Contains(","));
				case ContentType.Alphanumeric:
					return char.IsLetterOrDigit(ch);
				case ContentType.Name:
					return char.IsLetter(ch) || ((ch == ' ' || ch == '-' || ch == '\'') && pos > 0 && current[pos - 1] != ' ');
				case ContentType.EmailAddress:
					return char.IsLetterOrDigit(ch) || "!#$%&'*+-/=?^_`{|}~.@".IndexOf(ch) >= 0 && !(ch == '@' && current.Contains("@"));
				default:
					return true;
			}
		}

		/// <summary> The label shows the text (asterisks for a password); the placeholder shows while the text is empty. </summary>
		private void update_Label()
		{
			if (m_TextComponent != null)
				m_TextComponent.text = m_ContentType == ContentType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
			if (m_Placeholder != null)
				m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			update_Label();
		}

		protected override void OnDisable()
		{
			DeactivateInputField();
			base.OnDisable();
		}

		/// <summary> Focuses the field so it takes typed text. </summary>
		public void ActivateInputField()
		{
			if (!IsActive() || !IsInteractable() || focused)
				return;
			focused = true;
			wasCanceled = false;
			originalText = m_Text;
			caret = m_Text.Length;
		}

		public void DeactivateInputField(bool clearSelection = false)
		{
			if (!focused)
				return;
			focused = false;
			if (wasCanceled && m_ResetOnDeActivation)
				SetText(originalText);
			if (!wasCanceled)
				m_OnEndEdit.Invoke(m_Text);
			wasCanceled = false;
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			m_OnSelect.Invoke(m_Text);
			ActivateInputField();
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
			m_OnDeselect.Invoke(m_Text);
			base.OnDeselect(eventData);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			ActivateInputField();
		}

		/// <summary> While focused the field takes the keyboard's Enter (submit, or a new line), Escape and Backspace. </summary>
		public virtual void OnUpdateSelected(BaseEventData eventData)
		{
			if (!focused)
				return;
			UnityEngine.InputSystem.Keyboard keyboard = UnityEngine.InputSystem.Keyboard.current;
			if (keyboard.enterKey.wasPressedThisFrame || keyboard[UnityEngine.InputSystem.Key.NumpadEnter].wasPressedThisFrame)
				Do_Type("\n");
			else if (keyboard.escapeKey.wasPressedThisFrame)
				Do_Cancel();
			else if (keyboard[UnityEngine.InputSystem.Key.Backspace].wasPressedThisFrame)
				Do_Type("\b");
			eventData.Use();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			if (!IsActive() || !IsInteractable())
				return;
			if (!focused)
				ActivateInputField();
		}

		public virtual void OnCancel(BaseEventData eventData) => Do_Cancel();

		/// <summary> Host: types characters into the focused field ('\n' is Enter, '\b' is Backspace). False when the field is not focused or read-only. </summary>
		public bool Do_Type(string characters)
		{
			if (!focused || m_ReadOnly || !IsInteractable())
				return false;
			foreach (char c in characters ?? "")
			{
				if (!focused)
					break;
				if (c == '\b')
				{
					if (caret > 0)
					{
						caret--;
						SetText(m_Text.Remove(caret, 1));
					}
					continue;
				}
				if (c == '\n' || c == '\r')
				{
					if (m_LineType == LineType.MultiLineNewline)
						insert('\n');
					else
						Do_Submit();
					continue;
				}
				insert(c);
			}
			return true;
		}

		private void insert(char c)
		{
			if (m_CharacterLimit > 0 && m_Text.Length >= m_CharacterLimit)
				return;
			if (!(m_ContentType == ContentType.Standard || m_ContentType == ContentType.Autocorrected || m_ContentType == ContentType.Password || m_ContentType == ContentType.Custom) && !is_Valid(m_Text.Substring(0, caret), caret, c))
				return;
			int at = caret;
			SetText(m_Text.Insert(at, c.ToString()));
			caret = Mathf.Min(at + 1, m_Text.Length);
		}

		/// <summary> Host: Enter in the focused field: onSubmit, then the field loses focus (onEndEdit). </summary>
		public void Do_Submit()
		{
			if (!focused)
				return;
			m_OnSubmit.Invoke(m_Text);
			DeactivateInputField();
		}

		/// <summary> Host: Escape in the focused field: the edit is dropped (back to the text it had when focused). </summary>
		public void Do_Cancel()
		{
			if (!focused)
				return;
			wasCanceled = true;
			DeactivateInputField();
		}
	}

	public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField] private string m_Text;
			[SerializeField] private Sprite m_Image;
			public string text { get => m_Text; set => m_Text = value; }
			public Sprite image { get => m_Image; set => m_Image = value; }
			public OptionData() { }
			public OptionData(string text) { m_Text = text; }
			public OptionData(Sprite image) { m_Image = image; }
			public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }
		}

		[Serializable]
		public class OptionDataList
		{
			[SerializeField] private List<OptionData> m_Options = new List<OptionData>();
			public List<OptionData> options { get => m_Options; set => m_Options = value; }
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		[SerializeField] private TMP_Text m_CaptionText;
		[SerializeField] private Image m_CaptionImage;
		[SerializeField] private int m_Value;
		[SerializeField] private OptionDataList m_Options = new OptionDataList();
		[SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

		public TMP_Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
		public Image captionImage { get => m_CaptionImage; set { m_CaptionImage = value; RefreshShownValue(); } }
		public List<OptionData> options { get => m_Options.options; set { m_Options.options = value; RefreshShownValue(); } }
		public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
		public bool IsExpanded { get; private set; }

		public int value
		{
			get => m_Value;
			set => set_Value(value, true);
		}

		public void SetValueWithoutNotify(int input) => set_Value(input, false);

		private void set_Value(int input, bool sendCallback)
		{
			if (input == m_Value || options.Count == 0)
				return;
			m_Value = Mathf.Clamp(input, 0, options.Count - 1);
			RefreshShownValue();
			if (sendCallback)
				m_OnValueChanged.Invoke(m_Value);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			RefreshShownValue();
		}

		/// <summary> The caption shows the selected option. </summary>
		public void RefreshShownValue()
		{
			OptionData data = m_Value >= 0 && m_Value < options.Count ? options[m_Value] : new OptionData();
			if (m_CaptionText != null)
				m_CaptionText.text = data.text ?? "";
			if (m_CaptionImage != null)
			{
				m_CaptionImage.sprite = data.image;
				m_CaptionImage.enabled = data.image != null;
			}
		}

		public void AddOptions(List<OptionData> newOptions)
		{
			options.AddRange(newOptions);
			RefreshShownValue();
		}

		public void AddOptions(List<string> newOptions)
		{
			foreach (string option in newOptions)
				options.Add(new OptionData(option));
			RefreshShownValue();
		}

		public void AddOptions(List<Sprite> newOptions)
		{
			foreach (Sprite option in newOptions)
				options.Add(new OptionData(option));
			RefreshShownValue();
		}

		public void ClearOptions()
		{
			options.Clear();
			m_Value = 0;
			RefreshShownValue();
		}

		/// <summary> Opens the list; a click on the dropdown toggles it. Choosing an option is done through value. </summary>
		public void Show()
		{
			if (IsActive() && IsInteractable())
				IsExpanded = true;
		}

		public void Hide() => IsExpanded = false;

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsExpanded) Hide(); else Show();
		}

		public virtual void OnSubmit(BaseEventData eventData) => Show();
	}
}
