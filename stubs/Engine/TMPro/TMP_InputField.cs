// Stand-in for TextMeshPro's TMP_InputField and TMP_Dropdown: real text, focus, value and events; the dropdown list is not drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IStandInTextField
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

        public enum InputType
        {
            Standard,
            AutoCorrect,
            Password
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SelectionEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private TMP_Text m_TextComponent;
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private ContentType m_ContentType = ContentType.Standard;
        [SerializeField] private int m_CharacterLimit;
        private TextEditing m_Editing;
        private int m_CaretPosition;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        public InputType inputType { get; set; } = InputType.Standard;

        private TextEditing Editing => m_Editing ??= new TextEditing(this, () => m_Text, s => text = s, () => (int)m_ContentType, () => m_CharacterLimit,
            () => onSubmit.Invoke(m_Text), () => onEndEdit.Invoke(m_Text));

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public TMP_Text textComponent
        {
            get => m_TextComponent;
            set
            {
                m_TextComponent = value;
                ForceLabelUpdate();
            }
        }

        public Graphic placeholder
        {
            get => m_Placeholder;
            set
            {
                m_Placeholder = value;
                ForceLabelUpdate();
            }
        }

        public ContentType contentType
        {
            get => m_ContentType;
            set
            {
                m_ContentType = value;
                // Setting the content type here changes only the input type. TextMeshPro's setter
                // also sets the line type, character validation and keyboard type to match.
                inputType = value == ContentType.Password || value == ContentType.Pin ? InputType.Password
                    : value == ContentType.Autocorrected ? InputType.AutoCorrect : InputType.Standard;
            }
        }

        public int characterLimit
        {
            get => m_CharacterLimit;
            set
            {
                m_CharacterLimit = Math.Max(0, value);
                if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit)
                {
                    text = m_Text.Substring(0, m_CharacterLimit);
                }
            }
        }

        public int caretPosition
        {
            get => Math.Min(m_CaretPosition, m_Text.Length);
            set => m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length);
        }

        public bool isFocused => Editing.IsFocused;

        string IStandInTextField.PlaceholderText => StandInText.Of(m_Placeholder);

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        private void SetText(string value, bool sendCallback)
        {
            value ??= string.Empty;
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit)
            {
                value = value.Substring(0, m_CharacterLimit);
            }
            if (m_Text == value)
            {
                return;
            }
            m_Text = value;
            m_CaretPosition = m_Text.Length;
            ForceLabelUpdate();
            if (sendCallback)
            {
                onValueChanged.Invoke(m_Text);
            }
        }

        // Shows the text in the text component (masked for passwords) and the placeholder when empty.
        public void ForceLabelUpdate()
        {
            if (m_TextComponent != null)
            {
                // The mask here is always '*'. TextMeshPro masks with the field's asteriskChar,
                // which defaults to '*'.
                m_TextComponent.text = inputType == InputType.Password ? new string('*', m_Text.Length) : m_Text;
            }
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = m_Text.Length == 0;
            }
        }

        public void ActivateInputField()
        {
            Editing.Activate();
        }

        public void DeactivateInputField()
        {
            Editing.Deactivate();
        }

        internal override void CoreEnable()
        {
            base.CoreEnable();
            ForceLabelUpdate();
        }

        internal override void CoreDisable()
        {
            DeactivateInputField();
            base.CoreDisable();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            onSelect.Invoke(m_Text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            onDeselect.Invoke(m_Text);
        }

        /// <summary>
        /// Unlike TextMeshPro, a click here does not place the caret or start a selection at the
        /// pointer position. It only selects and focuses the field.
        /// </summary>
        public override void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable())
            {
                return;
            }
            EventSystem.Select(gameObject, eventData);
            ActivateInputField();
        }

        void IStandInTextField.SelectAll() => Editing.SelectAll();

        void IStandInTextField.TypeCharacter(char c) => Editing.Type(c);

        void IStandInTextField.EditKey(KeyCode key) => Editing.Key(key);
    }

    // The option list is not drawn: the input script picks an option with `type <dropdown> <option text>`.
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public OptionData(Sprite image)
            {
                this.image = image;
            }

            public OptionData(string text, Sprite image)
            {
                this.text = text;
                this.image = image;
            }

            public string text { get; set; }
            public Sprite image { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;

        public TMP_Text captionText;
        public Image captionImage;
        public DropdownEvent onValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get => m_Options;
            set
            {
                m_Options = value ?? new List<OptionData>();
                RefreshShownValue();
            }
        }

        public int value
        {
            get => m_Value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(int input)
        {
            Set(input, false);
        }

        private void Set(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0)
            {
                return;
            }
            m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (sendCallback)
            {
                onValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            OptionData data = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)] : null;
            if (captionText != null)
            {
                captionText.text = data != null && data.text != null ? data.text : string.Empty;
            }
            if (captionImage != null)
            {
                captionImage.sprite = data?.image;
                captionImage.enabled = captionImage.sprite != null;
            }
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                m_Options.Add(new OptionData(option));
            }
            RefreshShownValue();
        }

        public void AddOptions(List<Sprite> options)
        {
            foreach (Sprite option in options)
            {
                m_Options.Add(new OptionData(option));
            }
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }
    }
}
