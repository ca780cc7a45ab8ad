// Stand-in for Unity's uGUI InputField (legacy text field) and the text-editing part it shares with TMP_InputField: focus, typed characters, Return/Escape/Backspace.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // What the input script's `type` command and the keyboard need from a text field.
    internal interface IStandInTextField
    {
        GameObject gameObject { get; }
        string text { get; }
        string PlaceholderText { get; }
        bool isFocused { get; }
        bool IsActive();
        bool IsInteractable();
        void ActivateInputField();
        void SelectAll();
        void TypeCharacter(char c);
        void EditKey(KeyCode key);
    }

    // Focus and editing shared by InputField and TMP_InputField. Content types are compared by their
    // common numbering (Standard 0 ... Custom 9).
    internal sealed class TextEditing
    {
        internal static TextEditing Focused;

        private readonly Selectable owner;
        private readonly Func<string> getText;
        private readonly Action<string> setText;
        private readonly Func<int> contentType;
        private readonly Func<int> characterLimit;
        private readonly Action submit;
        private readonly Action endEdit;
        private bool replaceAll;
        private string original;

        internal TextEditing(Selectable owner, Func<string> getText, Action<string> setText, Func<int> contentType, Func<int> characterLimit, Action submit, Action endEdit)
        {
            this.owner = owner;
            this.getText = getText;
            this.setText = setText;
            this.contentType = contentType;
            this.characterLimit = characterLimit;
            this.submit = submit;
            this.endEdit = endEdit;
        }

        internal bool IsFocused { get; private set; }
        internal IStandInTextField Field => owner as IStandInTextField;

        internal void Activate()
        {
            if (IsFocused || owner == null || !owner.IsActive() || !owner.IsInteractable())
            {
                return;
            }
            if (EventSystem.SelectedObject != owner.gameObject)
            {
                // Selecting the field calls back into Activate through OnSelect.
                EventSystem.Select(owner.gameObject, new BaseEventData(EventSystem.current));
                if (IsFocused)
                {
                    return;
                }
            }
            if (Focused != null && Focused != this)
            {
                if (Focused.owner != null)
                {
                    Focused.Deactivate();
                }
                Focused = null;
            }
            IsFocused = true;
            Focused = this;
            // As in Unity, focusing selects all text: the first typed character replaces it.
            replaceAll = true;
            original = getText() ?? string.Empty;
        }

        internal void Deactivate()
        {
            if (!IsFocused)
            {
                return;
            }
            IsFocused = false;
            if (Focused == this)
            {
                Focused = null;
            }
            endEdit();
        }

        internal void SelectAll()
        {
            replaceAll = IsFocused;
        }

        internal void Type(char c)
        {
            if (!IsFocused)
            {
                return;
            }
            string current = replaceAll ? string.Empty : getText() ?? string.Empty;
            c = Validate(current, c);
            if (c == '\0')
            {
                return;
            }
            int limit = characterLimit();
            if (limit > 0 && current.Length >= limit)
            {
                return;
            }
            replaceAll = false;
            setText(current + c);
        }

        internal void Key(KeyCode key)
        {
            if (!IsFocused)
            {
                return;
            }
            switch (key)
            {
                case KeyCode.Return:
                case KeyCode.KeypadEnter:
                    submit();
                    Deactivate();
                    break;
                case KeyCode.Escape:
                    setText(original);
                    Deactivate();
                    break;
                case KeyCode.Backspace:
                    string current = getText() ?? string.Empty;
                    if (replaceAll)
                    {
                        setText(string.Empty);
                    }
                    else if (current.Length > 0)
                    {
                        setText(current.Substring(0, current.Length - 1));
                    }
                    replaceAll = false;
                    break;
            }
        }

        private char Validate(string text, char c)
        {
            switch (contentType())
            {
                case 2: // IntegerNumber
                    return char.IsDigit(c) || (c == '-' && text.Length == 0) ? c : '\0';
                case 3: // DecimalNumber
                    if (char.IsDigit(c) || (c == '-' && text.Length == 0))
                    {
                        return c;
                    }
                    return (c == '.' || c == ',') && text.IndexOf('.') < 0 && text.IndexOf(',') < 0 ? c : '\0';
                // char.IsLetterOrDigit also passes non-ASCII letters and digits, where Unity's
                // Alphanumeric validation takes only A to Z, a to z and 0 to 9.
                case 4: // Alphanumeric
                    return char.IsLetterOrDigit(c) ? c : '\0';
                // Characters are kept as typed; Unity's Name validation also changes letter case,
                // capitalising the start of each word.
                case 5: // Name
                    return char.IsLetter(c) || c == ' ' || c == '\'' || c == '-' ? c : '\0';
                // Any character but whitespace or a second '@' passes here, while Unity's
                // EmailAddress validation accepts only letters, digits and a fixed set of symbols.
                case 6: // EmailAddress
                    return char.IsWhiteSpace(c) || (c == '@' && text.IndexOf('@') >= 0) ? '\0' : c;
                case 8: // Pin
                    return char.IsDigit(c) ? c : '\0';
                default:
                    return c;
            }
        }
    }

    public class InputField : Selectable, IStandInTextField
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

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class EndEditEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string m_Text = string.Empty;
        private TextEditing m_Editing;

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onSubmit = new SubmitEvent();
        public EndEditEvent onEndEdit = new EndEditEvent();
        public Graphic placeholder;
        public ContentType contentType = ContentType.Standard;
        public int characterLimit;

        private TextEditing Editing => m_Editing ??= new TextEditing(this, () => m_Text, s => text = s, () => (int)contentType, () => characterLimit,
            () => onSubmit.Invoke(m_Text), () => onEndEdit.Invoke(m_Text));

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public bool isFocused => Editing.IsFocused;

        string IStandInTextField.PlaceholderText => StandInText.Of(placeholder);

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        /// <summary>
        /// Assigned text is only cut to characterLimit; Unity's SetText also drops the characters
        /// the content type rejects and, on a single-line field, newlines and tabs.
        /// </summary>
        private void SetText(string value, bool sendCallback)
        {
            value ??= string.Empty;
            if (characterLimit > 0 && value.Length > characterLimit)
            {
                value = value.Substring(0, characterLimit);
            }
            if (m_Text == value)
            {
                return;
            }
            m_Text = value;
            if (placeholder != null)
            {
                placeholder.enabled = m_Text.Length == 0;
            }
            if (sendCallback)
            {
                onValueChanged.Invoke(m_Text);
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

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable())
            {
                return;
            }
            EventSystem.Select(gameObject, eventData);
            ActivateInputField();
        }

        internal override void CoreDisable()
        {
            DeactivateInputField();
            base.CoreDisable();
        }

        void IStandInTextField.SelectAll() => Editing.SelectAll();

        void IStandInTextField.TypeCharacter(char c) => Editing.Type(c);

        void IStandInTextField.EditKey(KeyCode key) => Editing.Key(key);
    }
}
