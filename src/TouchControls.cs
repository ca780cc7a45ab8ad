// The Input System wrapper class generated from TouchControls.inputactions (the asset itself is not in the
// repository; its actions are rebuilt here): map Touch with the second finger's contact, a long press of the
// first finger (Hold) and both fingers' positions, as MobileControls uses them for pinch zoom and hold-select.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

public partial class @TouchControls : IInputActionCollection2, IDisposable
{
    public InputActionAsset asset { get; }

    public @TouchControls()
    {
        asset = InputActionAsset.FromJson(@"{
    ""name"": ""TouchControls"",
    ""maps"": [
        {
            ""name"": ""Touch"",
            ""actions"": [
                { ""name"": ""SecondaryTouchContact"", ""type"": ""Button"" },
                { ""name"": ""Hold"", ""type"": ""Button"", ""interactions"": ""Hold"" },
                { ""name"": ""PrimaryFinderPosition"", ""type"": ""Value"", ""expectedControlType"": ""Vector2"" },
                { ""name"": ""SecondaryFinderPosition"", ""type"": ""Value"", ""expectedControlType"": ""Vector2"" }
            ],
            ""bindings"": [
                { ""name"": """", ""path"": ""<Touchscreen>/touch1/press"", ""action"": ""SecondaryTouchContact"" },
                { ""name"": """", ""path"": ""<Touchscreen>/primaryTouch/press"", ""action"": ""Hold"" },
                { ""name"": """", ""path"": ""<Touchscreen>/primaryTouch/position"", ""action"": ""PrimaryFinderPosition"" },
                { ""name"": """", ""path"": ""<Touchscreen>/touch1/position"", ""action"": ""SecondaryFinderPosition"" }
            ]
        }
    ],
    ""controlSchemes"": []
}");
        // Touch
        m_Touch = asset.FindActionMap("Touch", throwIfNotFound: true);
        m_Touch_SecondaryTouchContact = m_Touch.FindAction("SecondaryTouchContact", throwIfNotFound: true);
        m_Touch_Hold = m_Touch.FindAction("Hold", throwIfNotFound: true);
        m_Touch_PrimaryFinderPosition = m_Touch.FindAction("PrimaryFinderPosition", throwIfNotFound: true);
        m_Touch_SecondaryFinderPosition = m_Touch.FindAction("SecondaryFinderPosition", throwIfNotFound: true);
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(asset);
    }

    public InputBinding? bindingMask
    {
        get => asset.bindingMask;
        set => asset.bindingMask = value;
    }

    public ReadOnlyArray<InputDevice>? devices
    {
        get => asset.devices;
        set => asset.devices = value;
    }

    public ReadOnlyArray<InputControlScheme> controlSchemes => asset.controlSchemes;

    public bool Contains(InputAction action)
    {
        return asset.Contains(action);
    }

    public IEnumerator<InputAction> GetEnumerator()
    {
        return asset.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public void Enable()
    {
        asset.Enable();
    }

    public void Disable()
    {
        asset.Disable();
    }

    public IEnumerable<InputBinding> bindings => asset.bindings;

    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
    {
        return asset.FindAction(actionNameOrId, throwIfNotFound);
    }

    public int FindBinding(InputBinding bindingMask, out InputAction action)
    {
        return asset.FindBinding(bindingMask, out action);
    }

    // Touch
    private readonly InputActionMap m_Touch;
    private readonly InputAction m_Touch_SecondaryTouchContact;
    private readonly InputAction m_Touch_Hold;
    private readonly InputAction m_Touch_PrimaryFinderPosition;
    private readonly InputAction m_Touch_SecondaryFinderPosition;

    public struct TouchActions
    {
        private @TouchControls m_Wrapper;

        public TouchActions(@TouchControls wrapper)
        {
            m_Wrapper = wrapper;
        }

        public InputAction @SecondaryTouchContact => m_Wrapper.m_Touch_SecondaryTouchContact;
        public InputAction @Hold => m_Wrapper.m_Touch_Hold;
        public InputAction @PrimaryFinderPosition => m_Wrapper.m_Touch_PrimaryFinderPosition;
        public InputAction @SecondaryFinderPosition => m_Wrapper.m_Touch_SecondaryFinderPosition;
        public InputActionMap Get() { return m_Wrapper.m_Touch; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(TouchActions set) { return set.Get(); }
    }

    public TouchActions @Touch => new TouchActions(this);
}
