/*
 * Moves focus through an ordered set of buttons with Tab and Shift+Tab, and clicks each button as
 * it is reached. Awake registers the navigator with the UI manager and hides its panel unless
 * isActiveOnStart is set. EnableNavigator and DisableNavigator switch both the component and
 * isActive, and Update reacts to keys only while isActive is true. The index is kept between
 * presses, and ResetNavigatorID puts it back to the unselected state.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class InputFieldNavigatorWithInvoke : MonoBehaviour , IInputNavigator
{
    public GameObject mainPanelToSetInactive;

    [SerializeField] private Button[] formElements; // Array of input fields and buttons
    private int currentIndex = -1;      // Start at -1 to represent unselected state

    public bool isActive { get; set; }
    public bool isActiveOnStart;
    public string navigatorID { get; set; }
    public string NavigatorID ;
    
    private void Awake()
    {
        SingletonMonoBehaviour<UserProfileUIManager>.instance.navigators.Add(this);
        if (!isActiveOnStart)
        {
            mainPanelToSetInactive.SetActive(false);
        }
        
        
    }
    

    public void SetNavigatorID()
    {
        // Copies the inspector-set string into the interface property, so navigatorID stays unset
        // until this method runs.
        navigatorID = NavigatorID;
    }

    public void ResetNavigatorID()
    {
        // Only the index is reset, so the next Tab starts again from the first button.
        currentIndex = -1;
    }

    public void DisableNavigator()
    {
        // isActive is cleared as well as enabled, so Update does nothing even if the component is
        // switched back on by other means.
        this.enabled = false;
        this.isActive = false;
    }

    public void EnableNavigator()
    {
        this.enabled = true;
        this.isActive = true;
    }

    // Update is called once per frame
    void Update()
    {
        
        
        if (isActive)
        {
            // Check for Tab key press
            if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Tab))
            {
                MoveToPreviousElement();
            }else if(!Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Tab))
            {
                MoveToNextElement();
            }
        }
        
    }

    public void ChooseCurrentIndex(int index)
    {
        currentIndex = index;
    }
    private void MoveToNextElement()
    {
        // With 3 buttons, starting from -1, the first Tab gives index 0, then 1, then 2, then back
        // to 0.
        currentIndex = (currentIndex + 1) % formElements.Length;
        formElements[currentIndex].Select();
        // Invoking onClick makes reaching a button by Tab run the same handlers as clicking it.
        formElements[currentIndex].onClick.Invoke();
    }

    private void MoveToPreviousElement()
    {
        // Shift+Tab from the unselected state jumps to the last button. Adding Length before the
        // modulo keeps 0 from wrapping to -1: with 3 buttons, (0 - 1 + 3) % 3 = 2.
        if (currentIndex == -1)
        {
            currentIndex = formElements.Length - 1;
        }
        else
        {
            currentIndex = (currentIndex - 1 + formElements.Length) % formElements.Length;
        }
        formElements[currentIndex].Select();
        formElements[currentIndex].onClick.Invoke();
    }

    
}
