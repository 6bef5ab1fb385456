// Stand-in for Unity's TextMesh Pro input field. The input field keeps its text, validates it by content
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

		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[Serializable] public class SelectionEvent : UnityEvent<string> { }

		[SerializeField] protected TMP_Text m_TextComponent;
		[SerializeField] protected Graphic m_Placeholder;
		[SerializeField] private ContentType m_ContentType = ContentType.Standard;
		[SerializeField] private LineType m_LineType = LineType.SingleLine;
		[SerializeField] private int m_CharacterLimit;
		[SerializeField] private bool m_ReadOnly;
		[SerializeField] private char m_AsteriskChar = '*';
		[SerializeField] private bool m_ResetOnDeActivation = true;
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
		public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; update_Label(); } }
		public ContentType contentType { get => m_ContentType; set { m_ContentType = value; update_Label(); } }
		public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
		public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
		public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }
		public SelectionEvent onDeselect { get => m_OnDeselect; set => m_OnDeselect = value; }
		public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

		public bool isFocused => focused;

		public string text
		{
			get => m_Text;
			set => SetText(value);
		}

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
}
