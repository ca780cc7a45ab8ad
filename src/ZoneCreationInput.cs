// The Input System wrapper class generated from ZoneCreationInput.inputactions (the asset itself is not in the
// repository; its actions are rebuilt here): map UserInput (pointer press and position) and map Shortcuts.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

public partial class @ZoneCreationInput : IInputActionCollection2, IDisposable
{
    /// <summary>
    /// The single InputActionAsset behind every member of this wrapper. It is set once in the
    /// constructor and destroyed by Dispose, and nothing recreates it.
    /// </summary>
    public InputActionAsset asset { get; }

    /// <summary>
    /// Builds the asset from the inline JSON, then resolves each map and action by name with
    /// throwIfNotFound. A name that differs from the JSON makes construction throw instead of
    /// leaving a null field. These lookups can only happen here, because the fields are readonly.
    /// </summary>
    public @ZoneCreationInput()
    {
        // The Ctrl shortcuts are OneModifier composites, so CTRLS fires only while ctrl is held
        // and s is pressed. Enter has two bindings, so the main and numpad keys both trigger it.
        // No control schemes are defined. No action fires until Enable is called on the wrapper or
        // on one of its maps.
        asset = InputActionAsset.FromJson(@"{
    ""name"": ""ZoneCreationInput"",
    ""maps"": [
        {
            ""name"": ""UserInput"",
            ""actions"": [
                { ""name"": ""Press"", ""type"": ""Button"" },
                { ""name"": ""Position"", ""type"": ""Value"", ""expectedControlType"": ""Vector2"" }
            ],
            ""bindings"": [
                { ""name"": """", ""path"": ""<Pointer>/press"", ""action"": ""Press"" },
                { ""name"": """", ""path"": ""<Pointer>/position"", ""action"": ""Position"" }
            ]
        },
        {
            ""name"": ""Shortcuts"",
            ""actions"": [
                { ""name"": ""CTRLA"", ""type"": ""Button"" },
                { ""name"": ""CTRLS"", ""type"": ""Button"" },
                { ""name"": ""CTRLG"", ""type"": ""Button"" },
                { ""name"": ""CTRLN"", ""type"": ""Button"" },
                { ""name"": ""Escape"", ""type"": ""Button"" },
                { ""name"": ""Tab"", ""type"": ""Button"" },
                { ""name"": ""Enter"", ""type"": ""Button"" },
                { ""name"": ""ToggleMultipleSelection"", ""type"": ""Button"" }
            ],
            ""bindings"": [
                { ""name"": ""One Modifier"", ""path"": ""OneModifier"", ""action"": ""CTRLA"", ""isComposite"": true },
                { ""name"": ""modifier"", ""path"": ""<Keyboard>/ctrl"", ""action"": ""CTRLA"", ""isPartOfComposite"": true },
                { ""name"": ""binding"", ""path"": ""<Keyboard>/a"", ""action"": ""CTRLA"", ""isPartOfComposite"": true },
                { ""name"": ""One Modifier"", ""path"": ""OneModifier"", ""action"": ""CTRLS"", ""isComposite"": true },
                { ""name"": ""modifier"", ""path"": ""<Keyboard>/ctrl"", ""action"": ""CTRLS"", ""isPartOfComposite"": true },
                { ""name"": ""binding"", ""path"": ""<Keyboard>/s"", ""action"": ""CTRLS"", ""isPartOfComposite"": true },
                { ""name"": ""One Modifier"", ""path"": ""OneModifier"", ""action"": ""CTRLG"", ""isComposite"": true },
                { ""name"": ""modifier"", ""path"": ""<Keyboard>/ctrl"", ""action"": ""CTRLG"", ""isPartOfComposite"": true },
                { ""name"": ""binding"", ""path"": ""<Keyboard>/g"", ""action"": ""CTRLG"", ""isPartOfComposite"": true },
                { ""name"": ""One Modifier"", ""path"": ""OneModifier"", ""action"": ""CTRLN"", ""isComposite"": true },
                { ""name"": ""modifier"", ""path"": ""<Keyboard>/ctrl"", ""action"": ""CTRLN"", ""isPartOfComposite"": true },
                { ""name"": ""binding"", ""path"": ""<Keyboard>/n"", ""action"": ""CTRLN"", ""isPartOfComposite"": true },
                { ""name"": """", ""path"": ""<Keyboard>/escape"", ""action"": ""Escape"" },
                { ""name"": """", ""path"": ""<Keyboard>/tab"", ""action"": ""Tab"" },
                { ""name"": """", ""path"": ""<Keyboard>/enter"", ""action"": ""Enter"" },
                { ""name"": """", ""path"": ""<Keyboard>/numpadEnter"", ""action"": ""Enter"" },
                { ""name"": """", ""path"": ""<Keyboard>/shift"", ""action"": ""ToggleMultipleSelection"" }
            ]
        }
    ],
    ""controlSchemes"": []
}");
        // UserInput
        m_UserInput = asset.FindActionMap("UserInput", throwIfNotFound: true);
        // Press is a button on the pointer's press control. Position is a Vector2 value read from
        // the pointer's screen position.
        m_UserInput_Press = m_UserInput.FindAction("Press", throwIfNotFound: true);
        m_UserInput_Position = m_UserInput.FindAction("Position", throwIfNotFound: true);
        // Shortcuts
        m_Shortcuts = asset.FindActionMap("Shortcuts", throwIfNotFound: true);
        // Each action is looked up in the Shortcuts map only, so an action with the same name in
        // UserInput could not be returned here.
        m_Shortcuts_CTRLA = m_Shortcuts.FindAction("CTRLA", throwIfNotFound: true);
        m_Shortcuts_CTRLS = m_Shortcuts.FindAction("CTRLS", throwIfNotFound: true);
        m_Shortcuts_CTRLG = m_Shortcuts.FindAction("CTRLG", throwIfNotFound: true);
        m_Shortcuts_CTRLN = m_Shortcuts.FindAction("CTRLN", throwIfNotFound: true);
        m_Shortcuts_Escape = m_Shortcuts.FindAction("Escape", throwIfNotFound: true);
        m_Shortcuts_Tab = m_Shortcuts.FindAction("Tab", throwIfNotFound: true);
        m_Shortcuts_Enter = m_Shortcuts.FindAction("Enter", throwIfNotFound: true);
        m_Shortcuts_ToggleMultipleSelection = m_Shortcuts.FindAction("ToggleMultipleSelection", throwIfNotFound: true);
    }

    /// <summary>
    /// Object.Destroy is deferred to the end of the frame. After this call, any InputAction taken
    /// from the wrapper belongs to a destroyed asset.
    /// </summary>
    public void Dispose()
    {
        UnityEngine.Object.Destroy(asset);
    }

    /// <summary>
    /// Passes straight through to the asset. A mask limits which bindings are active, and null
    /// removes the limit.
    /// </summary>
    public InputBinding? bindingMask
    {
        get => asset.bindingMask;
        set => asset.bindingMask = value;
    }

    /// <summary>
    /// When this is null, the actions bind to any matching device. Otherwise only the listed
    /// devices are used.
    /// </summary>
    public ReadOnlyArray<InputDevice>? devices
    {
        get => asset.devices;
        set => asset.devices = value;
    }

    /// <summary>
    /// The JSON declares no schemes, so this is empty.
    /// </summary>
    public ReadOnlyArray<InputControlScheme> controlSchemes => asset.controlSchemes;

    public bool Contains(InputAction action)
    {
        return asset.Contains(action);
    }

    /// <summary>
    /// Enumerates the actions of both maps through the asset. The non-generic version below
    /// forwards here.
    /// </summary>
    public IEnumerator<InputAction> GetEnumerator()
    {
        return asset.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Enables both maps at once. Use UserInput.Enable or Shortcuts.Enable to switch only one.
    /// </summary>
    public void Enable()
    {
        asset.Enable();
    }

    public void Disable()
    {
        asset.Disable();
    }

    public IEnumerable<InputBinding> bindings => asset.bindings;

    /// <summary>
    /// Accepts a name or an id, searched over both maps. With the default throwIfNotFound of false,
    /// a missing action returns null.
    /// </summary>
    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
    {
        return asset.FindAction(actionNameOrId, throwIfNotFound);
    }

    /// <summary>
    /// Returns the index of the first binding that matches the mask and sets action to its owner.
    /// When nothing matches, it returns -1.
    /// </summary>
    public int FindBinding(InputBinding bindingMask, out InputAction action)
    {
        return asset.FindBinding(bindingMask, out action);
    }

    // UserInput
    private readonly InputActionMap m_UserInput;
    /// <summary>
    /// Readonly references filled by the constructor; the structs below only read them.
    /// </summary>
    private readonly InputAction m_UserInput_Press;
    private readonly InputAction m_UserInput_Position;

    /// <summary>
    /// A lightweight view that holds nothing but the wrapper. Every copy reaches the same actions,
    /// so creating one on each access keeps no separate state.
    /// </summary>
    public struct UserInputActions
    {
        private @ZoneCreationInput m_Wrapper;

        public UserInputActions(@ZoneCreationInput wrapper)
        {
            m_Wrapper = wrapper;
        }

        public InputAction @Press => m_Wrapper.m_UserInput_Press;
        public InputAction @Position => m_Wrapper.m_UserInput_Position;
        /// <summary>
        /// Enable and Disable here affect only the UserInput map, so pointer input can stay on
        /// while Shortcuts is off, or the other way round.
        /// </summary>
        public InputActionMap Get() { return m_Wrapper.m_UserInput; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
        /// <summary>
        /// Lets the struct be passed wherever an InputActionMap is expected.
        /// </summary>
        public static implicit operator InputActionMap(UserInputActions set) { return set.Get(); }
    }

    /// <summary>
    /// Returns a new view on each access. It is cheap, because it only wraps this object.
    /// </summary>
    public UserInputActions @UserInput => new UserInputActions(this);

    // Shortcuts
    private readonly InputActionMap m_Shortcuts;
    private readonly InputAction m_Shortcuts_CTRLA;
    private readonly InputAction m_Shortcuts_CTRLS;
    private readonly InputAction m_Shortcuts_CTRLG;
    private readonly InputAction m_Shortcuts_CTRLN;
    private readonly InputAction m_Shortcuts_Escape;
    private readonly InputAction m_Shortcuts_Tab;
    private readonly InputAction m_Shortcuts_Enter;
    private readonly InputAction m_Shortcuts_ToggleMultipleSelection;

    /// <summary>
    /// The same view pattern as UserInputActions, over the Shortcuts map.
    /// </summary>
    public struct ShortcutsActions
    {
        private @ZoneCreationInput m_Wrapper;

        public ShortcutsActions(@ZoneCreationInput wrapper)
        {
            m_Wrapper = wrapper;
        }

        /// <summary>
        /// Each Ctrl action performs only through its composite, so the letter key alone does
        /// nothing.
        /// </summary>
        public InputAction @CTRLA => m_Wrapper.m_Shortcuts_CTRLA;
        public InputAction @CTRLS => m_Wrapper.m_Shortcuts_CTRLS;
        public InputAction @CTRLG => m_Wrapper.m_Shortcuts_CTRLG;
        public InputAction @CTRLN => m_Wrapper.m_Shortcuts_CTRLN;
        public InputAction @Escape => m_Wrapper.m_Shortcuts_Escape;
        public InputAction @Tab => m_Wrapper.m_Shortcuts_Tab;
        public InputAction @Enter => m_Wrapper.m_Shortcuts_Enter;
        /// <summary>
        /// Bound directly to the shift key.
        /// </summary>
        public InputAction @ToggleMultipleSelection => m_Wrapper.m_Shortcuts_ToggleMultipleSelection;
        public InputActionMap Get() { return m_Wrapper.m_Shortcuts; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(ShortcutsActions set) { return set.Get(); }
    }

    /// <summary>
    /// A new view on each access, sharing this wrapper's actions.
    /// </summary>
    public ShortcutsActions @Shortcuts => new ShortcutsActions(this);
}
