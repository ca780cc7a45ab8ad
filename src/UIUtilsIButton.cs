/*
 * Configures a button from inspector data and registers it with the UI manager. InitializeButton
 * must run first, because it sets buttonIButton. It stores the button under its GameObject name
 * and adds click listeners: one shows objectsToActivate, one hides objectsToDeactivate, and one
 * switches navigators. Each listener is added only when its data is present. The navigator switch
 * disables every navigator and then enables and resets the one named by nextNavigatorIDToActivate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class UIUtilsIButton : MonoBehaviour , IButton
{
    public string nextNavigatorIDToActivate;
    public GameObject[] objectsToActivate;
    public GameObject[] objectsToDeactivate;
    public string buttonKeyIButton { get; set; }
    public Button buttonIButton { get; set; }

    public void ToggleNavigatorActiveState()
    {
        foreach (KeyValuePair<string, IInputNavigator> navigator in SingletonMonoBehaviour<UserProfileUIManager>.instance.InputNavigators)
        {
            navigator.Value.DisableNavigator();
        }
        // The literal string "null" means that every navigator is disabled and none is enabled. An
        // empty ID never gets this listener, because of the check in InitializeButton.
        if (nextNavigatorIDToActivate == "null")
        {
            return;
        }
        // The enabled navigator's index is reset, so its first Tab lands on its first button. An
        // unknown ID only logs a warning, which leaves all navigators disabled.
        if(SingletonMonoBehaviour<UserProfileUIManager>.instance.InputNavigators.TryGetValue(nextNavigatorIDToActivate, out IInputNavigator nav)){
            nav.EnableNavigator();
            nav.ResetNavigatorID();
        }else
        {
            Debug.LogWarning("No navigator found with ID: " + nextNavigatorIDToActivate);
        }
    }

    public void ToggleObjectActivationOn()
    {
        foreach (var obj in objectsToActivate)
        {
            obj.SetActive(true);
        }
    }
    
    public void ToggleObjectActivationOff()
    {
        foreach (var obj in objectsToDeactivate)
        {
            obj.SetActive(false);
        }
    }

    /// <summary>
    /// buttonIButton is only assigned in InitializeButton, so both overloads must be called after
    /// it. Each call adds one more listener.
    /// </summary>
    public void NewListenerAdded(Action methodToCall)
    {
        buttonIButton.onClick.AddListener(() => methodToCall());
    }
    public void NewListenerAdded<T>(Action<T> methodToCall,T parameter)
    {
        // The parameter is captured when the listener is added, and the same value is passed on
        // every click.
        buttonIButton.onClick.AddListener(() => methodToCall(parameter));
    }
    public void InitializeButton()
    {
        // Buttons are keyed by GameObject name. If that name is already registered, this button is
        // not stored, but it still gets its listeners below.
        buttonKeyIButton = gameObject.name;
        buttonIButton = GetComponent<Button>();
        if (!SingletonMonoBehaviour<UserProfileUIManager>.instance.UIButtonsDictionary.ContainsKey(buttonKeyIButton))
        {
            SingletonMonoBehaviour<UserProfileUIManager>.instance.UIButtonsDictionary.Add(buttonKeyIButton, this);
        }

        // The listeners are added in the order activate, deactivate, then navigator switch.
        if (objectsToActivate.Length != 0)
        {
            buttonIButton.onClick.AddListener(ToggleObjectActivationOn);
        }

        if (objectsToDeactivate.Length != 0)
        {
            buttonIButton.onClick.AddListener(ToggleObjectActivationOff);
        }
        

        if (!string.IsNullOrEmpty(nextNavigatorIDToActivate))
        {
            buttonIButton.onClick.AddListener(ToggleNavigatorActiveState);
        }
    }

}
