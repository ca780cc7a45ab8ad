// Stand-in for the Unity Input System's InputAction, CallbackContext and InputBinding: actions really fire
// started/performed/canceled from the stand-in player's keyboard, mouse and touch state (see InputDriver.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase
    {
        Disabled, Waiting, Started, Performed, Canceled
    }

    public enum InputActionType
    {
        Value, Button, PassThrough
    }

    [Serializable]
    public struct InputBinding
    {
        public string name { get; set; }
        public string id { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string interactions { get; set; }
        public string processors { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public string effectivePath => string.IsNullOrEmpty(overridePath) ? path : overridePath;

        public InputBinding(string path, string action = null, string groups = null, string processors = null,
            string interactions = null, string name = null)
        {
            this = default;
            this.path = path;
            this.action = action;
            this.groups = groups;
            this.processors = processors;
            this.interactions = interactions;
            this.name = name;
        }

        internal bool Matches(InputBinding mask)
        {
            return (mask.path == null || string.Equals(mask.path, path, StringComparison.OrdinalIgnoreCase))
                && (mask.action == null || string.Equals(mask.action, action, StringComparison.OrdinalIgnoreCase))
                && (mask.name == null || string.Equals(mask.name, name, StringComparison.OrdinalIgnoreCase))
                && (mask.groups == null || (groups ?? "").Split(';').Contains(mask.groups));
        }

        public override string ToString() => effectivePath;
    }

    public sealed class InputAction : IDisposable
    {
        internal readonly List<InputBinding> bindingList = new List<InputBinding>();
        private Action<CallbackContext> startedHandlers, performedHandlers, canceledHandlers;

        // State kept by the driver.
        internal object value;
        internal float magnitude;
        internal bool pressed;
        internal bool tapFailed;
        internal float startTime;
        internal int pressedFrame = -1, releasedFrame = -1, performedFrame = -1;

        public string name { get; }
        public InputActionType type { get; }
        public Guid id { get; }
        public string expectedControlType { get; set; }
        public string interactions { get; }
        public string processors { get; }
        public InputActionMap actionMap { get; internal set; }
        public bool enabled { get; private set; }
        public InputActionPhase phase { get; internal set; } = InputActionPhase.Disabled;
        public bool triggered => WasPerformedThisFrame();
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(bindingList.ToArray());

        public event Action<CallbackContext> started
        {
            add => startedHandlers += value;
            remove => startedHandlers -= value;
        }

        public event Action<CallbackContext> performed
        {
            add => performedHandlers += value;
            remove => performedHandlers -= value;
        }

        public event Action<CallbackContext> canceled
        {
            add => canceledHandlers += value;
            remove => canceledHandlers -= value;
        }

        public InputAction(string name = null, InputActionType type = default, string binding = null,
            string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            this.interactions = interactions;
            this.processors = processors;
            this.expectedControlType = expectedControlType;
            id = Guid.NewGuid();
            if (!string.IsNullOrEmpty(binding))
            {
                bindingList.Add(new InputBinding(binding, name));
            }
        }

        internal InputAction(string name, InputActionType type, Guid id, string interactions, string processors, string expectedControlType)
            : this(name, type, null, interactions, processors, expectedControlType)
        {
            if (id != Guid.Empty)
            {
                this.id = id;
            }
        }

        public void Enable()
        {
            if (enabled)
            {
                return;
            }
            enabled = true;
            phase = InputActionPhase.Waiting;
            InputDriver.Register(this);
        }

        public void Disable()
        {
            if (!enabled)
            {
                return;
            }
            var wasActive = phase == InputActionPhase.Started || phase == InputActionPhase.Performed;
            enabled = false;
            InputDriver.Unregister(this);
            if (wasActive)
            {
                Fire(InputActionPhase.Canceled);
            }
            phase = InputActionPhase.Disabled;
            value = null;
            magnitude = 0f;
            pressed = false;
        }

        public void Dispose() => Disable();

        /// <summary>
        /// A TValue that does not match the bound control's value type is coerced or comes back as
        /// default (see InputDriver.Convert), where Unity throws InvalidOperationException.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (!enabled)
            {
                return default;
            }
            InputDriver.Compute(this, out var live, out var liveMagnitude);
            return InputDriver.Convert<TValue>(live, liveMagnitude);
        }

        public object ReadValueAsObject()
        {
            if (!enabled)
            {
                return null;
            }
            InputDriver.Compute(this, out var live, out _);
            return live;
        }

        public bool IsPressed() => enabled && pressed;
        public bool WasPressedThisFrame() => enabled && pressedFrame == InputDriver.Frame;
        public bool WasReleasedThisFrame() => enabled && releasedFrame == InputDriver.Frame;
        public bool WasPerformedThisFrame() => enabled && performedFrame == InputDriver.Frame;

        internal void Fire(InputActionPhase newPhase)
        {
            phase = newPhase;
            if (newPhase == InputActionPhase.Performed)
            {
                performedFrame = InputDriver.Frame;
            }
            var handlers = newPhase == InputActionPhase.Started ? startedHandlers
                : newPhase == InputActionPhase.Performed ? performedHandlers : canceledHandlers;
            if (handlers == null)
            {
                return;
            }
            var context = new CallbackContext(this, newPhase, value, magnitude, Time.unscaledTime, startTime);
            foreach (Action<CallbackContext> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(context);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public override string ToString() => actionMap != null ? actionMap.name + "/" + name : name;

        public struct CallbackContext
        {
            private readonly object value;
            private readonly float magnitude;

            internal CallbackContext(InputAction action, InputActionPhase phase, object value, float magnitude, double time, double startTime)
            {
                this.action = action;
                this.phase = phase;
                this.value = value;
                this.magnitude = magnitude;
                this.time = time;
                this.startTime = startTime;
            }

            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public double time { get; }
            public double startTime { get; }
            public double duration => time - startTime;
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
            /// <summary>
            /// Same coercion as ReadValue on the action: a mismatched type gives a converted value
            /// or default instead of Unity's exception.
            /// </summary>
            public TValue ReadValue<TValue>() where TValue : struct => InputDriver.Convert<TValue>(value, magnitude);
            public object ReadValueAsObject() => value;
            public bool ReadValueAsButton() => magnitude >= InputDriver.PressPoint;
            public override string ToString() => $"{{ action={action} phase={phase} time={time} value={value} }}";
        }
    }
}
