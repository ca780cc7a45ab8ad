// Stand-in for Unity's UI Toolkit controls: TextElement, Label, Button with Clickable, Image, BaseField and the value fields
// (TextField, IntegerField, FloatField, Toggle, Slider, SliderInt, MinMaxSlider, DropdownField), Foldout and ScrollView.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.UIElements
{
    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (control is CallbackEventHandler h)
            {
                h.RegisterCallback(callback);
                return true;
            }
            return false;
        }

        public static bool UnregisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (control is CallbackEventHandler h)
            {
                h.UnregisterCallback(callback);
                return true;
            }
            return false;
        }
    }

    public abstract class Manipulator
    {
        private VisualElement m_Target;

        protected abstract void RegisterCallbacksOnTarget();
        protected abstract void UnregisterCallbacksFromTarget();

        public VisualElement target
        {
            get => m_Target;
            set
            {
                if (m_Target != null) UnregisterCallbacksFromTarget();
                m_Target = value;
                if (m_Target != null) RegisterCallbacksOnTarget();
            }
        }
    }

    // Invokes clicked when the left button goes down and up again over its target (pointer captured in between).
    public class Clickable : Manipulator
    {
        private bool m_Active;
        private int m_PointerId = -1;

        public event Action clicked;

        /// <summary>
        /// Only the single-handler constructor exists in this stub; Unity's Clickable also has
        /// constructors that take a delay and an interval so that clicked repeats while the button
        /// is held.
        /// </summary>
        public Clickable(Action handler) { clicked = handler; }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<PointerDownEvent>(OnPointerDown);
            target.RegisterCallback<PointerUpEvent>(OnPointerUp);
            target.RegisterCallback<PointerCaptureOutEvent>(OnCaptureOut);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<PointerDownEvent>(OnPointerDown);
            target.UnregisterCallback<PointerUpEvent>(OnPointerUp);
            target.UnregisterCallback<PointerCaptureOutEvent>(OnCaptureOut);
            m_Active = false;
        }

        private void OnPointerDown(PointerDownEvent evt)
        {
            if (evt.button != (int)MouseButton.LeftMouse || !target.enabledInHierarchy) return;
            m_Active = true;
            m_PointerId = evt.pointerId;
            target.CapturePointer(evt.pointerId);
            evt.StopPropagation();
        }

        private void OnPointerUp(PointerUpEvent evt)
        {
            if (!m_Active || evt.button != (int)MouseButton.LeftMouse) return;
            m_Active = false;
            bool inside = UIToolkitInput.IsPointerOver(target, evt.position);
            if (target.HasPointerCapture(m_PointerId)) target.ReleasePointer(m_PointerId);
            evt.StopPropagation();
            if (inside && target.enabledInHierarchy) clicked?.Invoke();
        }

        private void OnCaptureOut(PointerCaptureOutEvent evt) => m_Active = false;
    }

    /// <summary>
    /// In this stub, text only stores the string, and null is stored as empty. Unity's TextElement
    /// derives from BindableElement and implements INotifyValueChanged&lt;string&gt;, so setting
    /// its text there also sends a ChangeEvent&lt;string&gt; when the element is on a panel.
    /// </summary>
    public class TextElement : VisualElement
    {
        public static readonly string ussClassName = "unity-text-element";

        private string m_Text = string.Empty;

        public TextElement()
        {
            AddToClassList(ussClassName);
        }

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? string.Empty;
        }
    }

    public class Label : TextElement
    {
        public new static readonly string ussClassName = "unity-label";

        public Label() : this(string.Empty) { }

        public Label(string text)
        {
            AddToClassList(ussClassName);
            this.text = text;
        }
    }

    public class Button : TextElement
    {
        public new static readonly string ussClassName = "unity-button";

        private Clickable m_Clickable;

        public Button() : this(null) { }

        public Button(Action clickEvent)
        {
            AddToClassList(ussClassName);
            focusable = true;
            clickable = new Clickable(clickEvent);
        }

        public Clickable clickable
        {
            get => m_Clickable;
            set
            {
                if (m_Clickable != null) m_Clickable.target = null;
                m_Clickable = value;
                if (m_Clickable != null) m_Clickable.target = this;
            }
        }

        public event Action clicked
        {
            add
            {
                if (m_Clickable == null) clickable = new Clickable(value);
                else m_Clickable.clicked += value;
            }
            remove
            {
                if (m_Clickable != null) m_Clickable.clicked -= value;
            }
        }
    }

    public class Image : VisualElement
    {
        public static readonly string ussClassName = "unity-image";

        public Image()
        {
            AddToClassList(ussClassName);
        }

        /// <summary>
        /// These properties only hold values in this stub and nothing is drawn from them; Unity's
        /// Image renders the texture or sprite using the scale mode and tint.
        /// </summary>
        public Texture image { get; set; }
        public Sprite sprite { get; set; }
        public ScaleMode scaleMode { get; set; } = ScaleMode.ScaleAndCrop;
        public Color tintColor { get; set; } = Color.white;
    }

    /// <summary>
    /// Empty in this stub; Unity's BindableElement carries the bindingPath and binding used to bind
    /// a field to serialized data.
    /// </summary>
    public abstract class BindableElement : VisualElement
    {
    }

    // What the input script's `type` and `dump` need from any field, whatever its value type.
    internal interface IStandInField
    {
        string label { get; }
        string displayValue { get; }
        bool TypeText(string text);
    }

    public abstract class BaseField<TValueType> : BindableElement, INotifyValueChanged<TValueType>, IStandInField
    {
        public static readonly string ussClassName = "unity-base-field";
        public static readonly string labelUssClassName = "unity-base-field__label";
        public static readonly string inputUssClassName = "unity-base-field__input";

        private TValueType m_Value;
        private readonly Label m_LabelElement;
        private readonly VisualElement m_VisualInput;

        protected BaseField(string label, VisualElement visualInput)
        {
            AddToClassList(ussClassName);
            focusable = true;
            m_LabelElement = new Label { isInternalPart = true, pickingMode = PickingMode.Ignore };
            m_LabelElement.AddToClassList(labelUssClassName);
            m_VisualInput = visualInput ?? new VisualElement();
            m_VisualInput.isInternalPart = true;
            m_VisualInput.AddToClassList(inputUssClassName);
            hierarchy.Add(m_VisualInput);
            this.label = label;
        }

        public Label labelElement => m_LabelElement;
        protected VisualElement visualInput => m_VisualInput;

        public string label
        {
            get => m_LabelElement.text;
            set
            {
                m_LabelElement.text = value;
                bool show = !string.IsNullOrEmpty(value);
                if (show && m_LabelElement.hierarchy.parent != this) hierarchy.Insert(0, m_LabelElement);
                else if (!show && m_LabelElement.hierarchy.parent == this) m_LabelElement.RemoveFromHierarchy();
            }
        }

        protected TValueType rawValue
        {
            get => m_Value;
            set => m_Value = value;
        }

        public virtual TValueType value
        {
            get => m_Value;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(m_Value, value)) return;
                var previous = m_Value;
                SetValueWithoutNotify(value);
                if (EqualityComparer<TValueType>.Default.Equals(previous, m_Value)) return;
                if (panel != null) SendEvent(ChangeEvent<TValueType>.GetPooled(previous, m_Value));
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue)
        {
            m_Value = newValue;
            OnValueDisplayChanged();
        }

        internal virtual void OnValueDisplayChanged() { }

        // What `dump` shows as this field's value.
        internal virtual string displayValue => Convert.ToString(m_Value, CultureInfo.InvariantCulture);

        // `type` on this field: the text a user enters, false when it does not fit the field.
        internal virtual bool TypeText(string text) => false;

        string IStandInField.label => label;
        string IStandInField.displayValue => displayValue;
        bool IStandInField.TypeText(string text) => TypeText(text);
    }

    // Text editing shared by TextField, IntegerField and FloatField: keys edit the text; the value follows at once,
    // or on Return / focus loss when isDelayed.
    public abstract class TextInputBaseField<TValueType> : BaseField<TValueType>
    {
        public static readonly string textInputUssName = "unity-text-input";

        private readonly TextElement m_TextElement;
        private string m_EditText = string.Empty;
        private bool m_SelectAll;
        private bool m_Editing;

        protected TextInputBaseField(string label, int maxLength, char maskChar) : base(label, new VisualElement { name = textInputUssName })
        {
            this.maxLength = maxLength;
            this.maskChar = maskChar;
            m_TextElement = new TextElement { isInternalPart = true, pickingMode = PickingMode.Ignore };
            visualInput.hierarchy.Add(m_TextElement);
        }

        public int maxLength { get; set; }
        public char maskChar { get; set; }
        public bool isPasswordField { get; set; }
        public bool isReadOnly { get; set; }
        public bool isDelayed { get; set; }
        public int cursorIndex { get; set; }

        public string text
        {
            get => m_Editing ? m_EditText : ValueToString(value);
            set
            {
                if (TryParse(value ?? string.Empty, out var v)) this.value = v;
            }
        }

        protected abstract string ValueToString(TValueType v);
        protected abstract bool TryParse(string s, out TValueType v);

        internal override void OnValueDisplayChanged()
        {
            if (!m_Editing) m_EditText = ValueToString(value);
            m_TextElement.text = isPasswordField ? new string(maskChar, m_EditText.Length) : m_EditText;
        }

        internal override string displayValue => isPasswordField ? new string(maskChar, text.Length) : text;

        public void SelectAll()
        {
            m_SelectAll = true;
            cursorIndex = text.Length;
        }

        // One typed character (or Backspace as '\b').
        internal void InsertChar(char c)
        {
            if (isReadOnly) return;
            if (!m_Editing)
            {
                m_Editing = true;
                m_EditText = ValueToString(value);
            }
            string t = m_SelectAll ? string.Empty : m_EditText;
            m_SelectAll = false;
            if (c == '\b')
            {
                if (t.Length > 0) t = t.Substring(0, t.Length - 1);
            }
            else
            {
                if (maxLength >= 0 && t.Length >= maxLength) return;
                t += c;
            }
            m_EditText = t;
            cursorIndex = t.Length;
            m_TextElement.text = isPasswordField ? new string(maskChar, t.Length) : t;
            if (!isDelayed) ApplyEditText(false);
        }

        // Puts the edited text into value (ChangeEvent when it differs); ending stops editing and shows the value's text.
        internal void ApplyEditText(bool ending)
        {
            if (m_Editing && TryParse(m_EditText, out var v)) value = v;
            if (ending)
            {
                m_Editing = false;
                OnValueDisplayChanged();
            }
        }

        internal override bool TypeText(string s)
        {
            if (isReadOnly) return false;
            SelectAll();
            if (s.Length == 0) InsertChar('\b');
            foreach (var c in s)
            {
                var ev = KeyDownEvent.Create(c, KeyCode.None);
                EventDispatch.Dispatch(ev, this);
            }
            return true;
        }

        internal bool multilineInput => this is TextField tf && tf.multiline;

        internal override void ExecuteDefaultAction(EventBase evt)
        {
            if (evt is KeyDownEvent k)
            {
                if (k.keyCode == KeyCode.Backspace) InsertChar('\b');
                else if (k.keyCode == KeyCode.Return || k.keyCode == KeyCode.KeypadEnter || k.character == '\n' || k.character == '\r')
                {
                    if (multilineInput && !k.shiftKey && k.character != '\0') InsertChar('\n');
                    else if (!multilineInput) ApplyEditText(true);
                }
                else if (k.character >= ' ' && k.character != '\u007f' && !k.ctrlKey && !k.commandKey) InsertChar(k.character);
                else if (k.character == '\t' && multilineInput) InsertChar('\t');
            }
        }

        internal override void OnLosingFocus()
        {
            ApplyEditText(true);
            m_SelectAll = false;
        }
    }

    public class TextField : TextInputBaseField<string>
    {
        public new static readonly string ussClassName = "unity-text-field";

        public TextField() : this(null) { }
        public TextField(string label) : this(label, -1, false, false, '*') { }
        public TextField(int maxLength, bool multiline, bool isPasswordField, char maskChar) : this(null, maxLength, multiline, isPasswordField, maskChar) { }

        public TextField(string label, int maxLength, bool multiline, bool isPasswordField, char maskChar) : base(label, maxLength, maskChar)
        {
            AddToClassList(ussClassName);
            this.multiline = multiline;
            this.isPasswordField = isPasswordField;
            SetValueWithoutNotify(string.Empty);
        }

        public bool multiline { get; set; }

        public override string value
        {
            get => base.value ?? string.Empty;
            set => base.value = value ?? string.Empty;
        }

        public override void SetValueWithoutNotify(string newValue)
        {
            if (newValue != null && maxLength >= 0 && newValue.Length > maxLength) newValue = newValue.Substring(0, maxLength);
            base.SetValueWithoutNotify(newValue ?? string.Empty);
        }

        protected override string ValueToString(string v) => v ?? string.Empty;

        protected override bool TryParse(string s, out string v)
        {
            v = s;
            return true;
        }
    }

    public class IntegerField : TextInputBaseField<int>
    {
        public new static readonly string ussClassName = "unity-integer-field";

        public IntegerField() : this(null) { }
        public IntegerField(int maxLength) : this(null, maxLength) { }

        public IntegerField(string label, int maxLength = 1000) : base(label, maxLength, '*')
        {
            AddToClassList(ussClassName);
            SetValueWithoutNotify(0);
        }

        protected override string ValueToString(int v) => v.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Accepts plain numbers only. A whole number parses directly; a decimal is rounded with
        /// Math.Round, which rounds halves to even, so "2.5" gives 2 and "3.5" gives 4. Unity's
        /// IntegerField also evaluates arithmetic expressions such as "2*3", which this stub
        /// rejects.
        /// </summary>
        protected override bool TryParse(string s, out int v)
        {
            if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v)) return true;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) && !double.IsNaN(d))
            {
                v = (int)Math.Round(d);
                return true;
            }
            return false;
        }
    }

    public class FloatField : TextInputBaseField<float>
    {
        public new static readonly string ussClassName = "unity-float-field";

        public FloatField() : this(null) { }
        public FloatField(int maxLength) : this(null, maxLength) { }

        public FloatField(string label, int maxLength = 1000) : base(label, maxLength, '*')
        {
            AddToClassList(ussClassName);
            SetValueWithoutNotify(0f);
        }

        protected override string ValueToString(float v) => v.ToString("R", CultureInfo.InvariantCulture);

        protected override bool TryParse(string s, out float v)
            => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
    }

    public class Toggle : BaseField<bool>
    {
        public new static readonly string ussClassName = "unity-toggle";
        public static readonly string textUssClassName = "unity-toggle__text";
        public static readonly string checkmarkUssClassName = "unity-toggle__checkmark";

        private readonly Clickable m_Clickable;
        private Label m_TextLabel;

        public Toggle() : this(null) { }

        public Toggle(string label) : base(label, null)
        {
            AddToClassList(ussClassName);
            var check = new VisualElement { isInternalPart = true, pickingMode = PickingMode.Ignore };
            check.AddToClassList(checkmarkUssClassName);
            visualInput.hierarchy.Add(check);
            m_Clickable = new Clickable(() => value = !value) { target = this };
        }

        public string text
        {
            get => m_TextLabel?.text;
            set
            {
                if (m_TextLabel == null)
                {
                    m_TextLabel = new Label { pickingMode = PickingMode.Ignore, isInternalPart = true };
                    m_TextLabel.AddToClassList(textUssClassName);
                    visualInput.hierarchy.Add(m_TextLabel);
                }
                m_TextLabel.text = value;
            }
        }

        internal override void OnValueDisplayChanged() => EnableInClassList("unity-toggle--checked", value);

        internal override bool TypeText(string s)
        {
            if (!TryParseBool(s, out var b)) return false;
            value = b;
            return true;
        }

        internal static bool TryParseBool(string s, out bool b)
        {
            s = s.Trim().ToLowerInvariant();
            b = s == "true" || s == "on" || s == "1" || s == "yes";
            return b || s == "false" || s == "off" || s == "0" || s == "no";
        }
    }

    public abstract class BaseSlider<TValueType> : BaseField<TValueType> where TValueType : IComparable<TValueType>
    {
        private TValueType m_Low;
        private TValueType m_High;
        private readonly VisualElement m_Tracker;
        private bool m_Dragging;

        /// <summary>
        /// pageSize is ignored in this stub, so a press always moves the value to the pointer's
        /// position; in Unity, a nonzero pageSize makes a press on the track step the value by that
        /// amount instead.
        /// </summary>
        internal BaseSlider(string label, TValueType start, TValueType end, SliderDirection direction, float pageSize) : base(label, null)
        {
            AddToClassList("unity-base-slider");
            this.direction = direction;
            m_Low = start;
            m_High = end;
            m_Tracker = new VisualElement { isInternalPart = true, pickingMode = PickingMode.Ignore };
            m_Tracker.AddToClassList("unity-base-slider__tracker");
            visualInput.hierarchy.Add(m_Tracker);
            SetValueWithoutNotify(start);
            RegisterCallback<PointerDownEvent>(OnPointerDown);
            RegisterCallback<PointerMoveEvent>(OnPointerMove);
            RegisterCallback<PointerUpEvent>(OnPointerUp);
        }

        public SliderDirection direction { get; set; }

        public TValueType lowValue
        {
            get => m_Low;
            set { m_Low = value; SetValueWithoutNotify(this.value); }
        }

        public TValueType highValue
        {
            get => m_High;
            set { m_High = value; SetValueWithoutNotify(this.value); }
        }

        public TValueType range => Subtract(m_High, m_Low);

        public override TValueType value
        {
            get => base.value;
            set => base.value = Clamp(value);
        }

        public override void SetValueWithoutNotify(TValueType newValue) => base.SetValueWithoutNotify(Clamp(newValue));

        private TValueType Clamp(TValueType v)
        {
            var lo = m_Low.CompareTo(m_High) <= 0 ? m_Low : m_High;
            var hi = m_Low.CompareTo(m_High) <= 0 ? m_High : m_Low;
            if (v.CompareTo(lo) < 0) return lo;
            if (v.CompareTo(hi) > 0) return hi;
            return v;
        }

        internal abstract TValueType Subtract(TValueType a, TValueType b);
        internal abstract TValueType Lerp(TValueType a, TValueType b, float t);

        // A pointer on the slider sets the value from its position along the slider's width (or height).
        private void SetFromPointer(Vector3 position)
        {
            var wb = worldBound;
            float t = direction == SliderDirection.Horizontal
                ? (wb.width > 0 ? (position.x - wb.x) / wb.width : -1f)
                : (wb.height > 0 ? (position.y - wb.y) / wb.height : -1f);
            if (t < 0f && (direction == SliderDirection.Horizontal ? wb.width <= 0 : wb.height <= 0)) return;
            value = Lerp(m_Low, m_High, Mathf.Clamp01(t));
        }

        private void OnPointerDown(PointerDownEvent evt)
        {
            if (evt.button != 0) return;
            m_Dragging = true;
            this.CapturePointer(evt.pointerId);
            SetFromPointer(evt.position);
        }

        private void OnPointerMove(PointerMoveEvent evt)
        {
            if (m_Dragging && this.HasPointerCapture(evt.pointerId)) SetFromPointer(evt.position);
        }

        private void OnPointerUp(PointerUpEvent evt)
        {
            if (!m_Dragging) return;
            m_Dragging = false;
            if (this.HasPointerCapture(evt.pointerId)) this.ReleasePointer(evt.pointerId);
        }
    }

    public class Slider : BaseSlider<float>
    {
        public new static readonly string ussClassName = "unity-slider";

        public Slider() : this(null) { }
        public Slider(float start, float end, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0f) : this(null, start, end, direction, pageSize) { }

        public Slider(string label, float start = 0f, float end = 10f, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0f)
            : base(label, start, end, direction, pageSize)
        {
            AddToClassList(ussClassName);
        }

        internal override float Subtract(float a, float b) => a - b;
        internal override float Lerp(float a, float b, float t) => a + (b - a) * t;

        internal override bool TypeText(string s)
        {
            if (!float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var f)) return false;
            value = f;
            return true;
        }
    }

    public class SliderInt : BaseSlider<int>
    {
        public new static readonly string ussClassName = "unity-slider-int";

        public SliderInt() : this(null) { }
        public SliderInt(int start, int end, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0f) : this(null, start, end, direction, pageSize) { }

        public SliderInt(string label, int start = 0, int end = 10, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0f)
            : base(label, start, end, direction, pageSize)
        {
            AddToClassList(ussClassName);
        }

        internal override int Subtract(int a, int b) => a - b;
        internal override int Lerp(int a, int b, float t) => (int)Math.Round(a + (b - a) * t);

        internal override bool TypeText(string s)
        {
            if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i)) return false;
            value = i;
            return true;
        }
    }

    /// <summary>
    /// This stub has no thumbs and registers no pointer callbacks, so the range changes only
    /// through value, minValue, maxValue, the limits or TypeText; Unity's MinMaxSlider can be
    /// dragged.
    /// </summary>
    public class MinMaxSlider : BaseField<Vector2>
    {
        public new static readonly string ussClassName = "unity-min-max-slider";

        private float m_LowLimit;
        private float m_HighLimit;

        public MinMaxSlider() : this(null) { }
        public MinMaxSlider(float minValue, float maxValue, float minLimit, float maxLimit) : this(null, minValue, maxValue, minLimit, maxLimit) { }

        public MinMaxSlider(string label, float minValue = 0f, float maxValue = 10f, float minLimit = float.MinValue, float maxLimit = float.MaxValue) : base(label, null)
        {
            AddToClassList(ussClassName);
            m_LowLimit = Math.Min(minLimit, maxLimit);
            m_HighLimit = Math.Max(minLimit, maxLimit);
            SetValueWithoutNotify(new Vector2(minValue, maxValue));
        }

        public float lowLimit
        {
            get => m_LowLimit;
            set { m_LowLimit = value; SetValueWithoutNotify(this.value); }
        }

        public float highLimit
        {
            get => m_HighLimit;
            set { m_HighLimit = value; SetValueWithoutNotify(this.value); }
        }

        public float minValue
        {
            get => value.x;
            set => this.value = new Vector2(value, this.value.y);
        }

        public float maxValue
        {
            get => value.y;
            set => this.value = new Vector2(this.value.x, value);
        }

        public float range => Math.Abs(maxValue - minValue);

        public override void SetValueWithoutNotify(Vector2 newValue)
        {
            float lo = Math.Clamp(newValue.x, m_LowLimit, m_HighLimit);
            float hi = Math.Clamp(newValue.y, lo, m_HighLimit);
            base.SetValueWithoutNotify(new Vector2(lo, hi));
        }

        public override Vector2 value
        {
            get => base.value;
            set
            {
                float lo = Math.Clamp(value.x, m_LowLimit, m_HighLimit);
                base.value = new Vector2(lo, Math.Clamp(value.y, lo, m_HighLimit));
            }
        }

        internal override string displayValue => string.Format(CultureInfo.InvariantCulture, "{0} {1}", value.x, value.y);

        // `type` takes "min max" (or "min,max" / "min..max").
        internal override bool TypeText(string s)
        {
            var parts = s.Replace("..", " ").Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2) return false;
            if (!float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var a)) return false;
            if (!float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var b)) return false;
            value = new Vector2(a, b);
            return true;
        }
    }

    // A popup field over a list of strings: a click opens a GenericDropdownMenu of the choices.
    public class DropdownField : BaseField<string>
    {
        public new static readonly string ussClassName = "unity-base-popup-field";

        private readonly TextElement m_TextElement;
        private List<string> m_Choices = new List<string>();
        private readonly Func<string, string> m_FormatSelected;
        private readonly Func<string, string> m_FormatListItem;

        public DropdownField() : this((string)null) { }

        public DropdownField(string label) : base(label, null)
        {
            AddToClassList(ussClassName);
            AddToClassList("unity-popup-field");
            m_TextElement = new TextElement { isInternalPart = true, pickingMode = PickingMode.Ignore };
            m_TextElement.AddToClassList("unity-base-popup-field__text");
            visualInput.hierarchy.Add(m_TextElement);
            new Clickable(ShowMenu) { target = this };
        }

        public DropdownField(List<string> choices, int defaultIndex, Func<string, string> formatSelectedValueCallback = null, Func<string, string> formatListItemCallback = null)
            : this(null, choices, defaultIndex, formatSelectedValueCallback, formatListItemCallback) { }

        public DropdownField(List<string> choices, string defaultValue, Func<string, string> formatSelectedValueCallback = null, Func<string, string> formatListItemCallback = null)
            : this(null, choices, defaultValue, formatSelectedValueCallback, formatListItemCallback) { }

        public DropdownField(string label, List<string> choices, int defaultIndex, Func<string, string> formatSelectedValueCallback = null, Func<string, string> formatListItemCallback = null)
            : this(label)
        {
            m_Choices = choices ?? new List<string>();
            m_FormatSelected = formatSelectedValueCallback;
            m_FormatListItem = formatListItemCallback;
            if (defaultIndex >= 0 && defaultIndex < m_Choices.Count) SetValueWithoutNotify(m_Choices[defaultIndex]);
        }

        public DropdownField(string label, List<string> choices, string defaultValue, Func<string, string> formatSelectedValueCallback = null, Func<string, string> formatListItemCallback = null)
            : this(label)
        {
            m_Choices = choices ?? new List<string>();
            m_FormatSelected = formatSelectedValueCallback;
            m_FormatListItem = formatListItemCallback;
            SetValueWithoutNotify(defaultValue);
        }

        public virtual List<string> choices
        {
            get => m_Choices;
            set => m_Choices = value ?? new List<string>();
        }

        public int index
        {
            get => value == null ? -1 : m_Choices.IndexOf(value);
            set => this.value = value >= 0 && value < m_Choices.Count ? m_Choices[value] : null;
        }

        public string text => m_TextElement.text;

        internal override void OnValueDisplayChanged()
        {
            var v = value;
            m_TextElement.text = m_FormatSelected != null && v != null ? m_FormatSelected(v) : v ?? string.Empty;
        }

        internal override string displayValue => text;

        private void ShowMenu()
        {
            if (panel == null) return;
            var menu = new GenericDropdownMenu();
            foreach (var c in m_Choices)
            {
                var choice = c;
                menu.AddItem(m_FormatListItem != null ? m_FormatListItem(choice) : choice, choice == value, () => value = choice);
            }
            menu.DropDown(worldBound, this, true);
        }

        // `type` picks the choice with that text.
        internal override bool TypeText(string s)
        {
            int i = m_Choices.IndexOf(s);
            if (i < 0)
            {
                for (int k = 0; k < m_Choices.Count && i < 0; k++)
                    if (string.Equals(m_Choices[k], s, StringComparison.OrdinalIgnoreCase)) i = k;
            }
            if (i < 0) return false;
            index = i;
            return true;
        }
    }

    public class Foldout : BindableElement, INotifyValueChanged<bool>
    {
        public static readonly string ussClassName = "unity-foldout";
        public static readonly string toggleUssClassName = "unity-foldout__toggle";
        public static readonly string contentUssClassName = "unity-foldout__content";

        private readonly Toggle m_Toggle;
        private readonly VisualElement m_Container;
        private bool m_Value = true;

        public Foldout()
        {
            AddToClassList(ussClassName);
            m_Toggle = new Toggle { value = true, isInternalPart = true };
            m_Toggle.AddToClassList(toggleUssClassName);
            m_Toggle.RegisterValueChangedCallback(evt =>
            {
                value = m_Toggle.value;
                evt.StopPropagation();
            });
            hierarchy.Add(m_Toggle);
            m_Container = new VisualElement { name = "unity-content", isInternalPart = true };
            m_Container.AddToClassList(contentUssClassName);
            hierarchy.Add(m_Container);
        }

        public override VisualElement contentContainer => m_Container;

        public Toggle toggle => m_Toggle;

        public string text
        {
            get => m_Toggle.text;
            set => m_Toggle.text = value;
        }

        public bool value
        {
            get => m_Value;
            set
            {
                if (m_Value == value) return;
                var previous = m_Value;
                SetValueWithoutNotify(value);
                if (panel != null) SendEvent(ChangeEvent<bool>.GetPooled(previous, m_Value));
            }
        }

        public void SetValueWithoutNotify(bool newValue)
        {
            m_Value = newValue;
            m_Toggle.SetValueWithoutNotify(newValue);
            m_Container.style.display = newValue ? DisplayStyle.Flex : DisplayStyle.None;
            EnableInClassList("unity-foldout--closed", !newValue);
        }
    }

    public class ScrollView : VisualElement
    {
        public static readonly string ussClassName = "unity-scroll-view";
        public static readonly string viewportUssClassName = "unity-scroll-view__content-viewport";
        public static readonly string contentUssClassName = "unity-scroll-view__content-container";

        private readonly VisualElement m_Viewport;
        private readonly VisualElement m_Content;
        private Vector2 m_ScrollOffset;

        public ScrollView() : this(ScrollViewMode.Vertical) { }

        public ScrollView(ScrollViewMode scrollViewMode)
        {
            AddToClassList(ussClassName);
            mode = scrollViewMode;
            m_Viewport = new VisualElement { name = "unity-content-viewport", isInternalPart = true };
            m_Viewport.AddToClassList(viewportUssClassName);
            m_Content = new VisualElement { name = "unity-content-container", isInternalPart = true };
            m_Content.AddToClassList(contentUssClassName);
            m_Viewport.hierarchy.Add(m_Content);
            hierarchy.Add(m_Viewport);
            RegisterCallback<WheelEvent>(OnWheel);
        }

        public ScrollViewMode mode { get; set; }
        public VisualElement contentViewport => m_Viewport;
        public override VisualElement contentContainer => m_Content;

        public Vector2 scrollOffset
        {
            get => m_ScrollOffset;
            set
            {
                // Only the lower bound of 0 is kept here. Unity's ScrollView also limits the
                // offset to how far the content overflows the viewport, so in this stub the
                // content can scroll past its end.
                m_ScrollOffset = new Vector2(Math.Max(0, value.x), Math.Max(0, value.y));
                m_Content.extraOffset = new Vector2(-m_ScrollOffset.x, -m_ScrollOffset.y);
                elementPanel?.MarkLayoutDirty();
            }
        }

        private void OnWheel(WheelEvent evt)
        {
            var d = evt.delta;
            const float lineSize = 18f;
            if (mode == ScrollViewMode.Horizontal) scrollOffset += new Vector2(d.y * lineSize, 0);
            else scrollOffset += new Vector2(0, d.y * lineSize);
            evt.StopPropagation();
        }
    }
}
