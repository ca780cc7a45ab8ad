/*
 * Turns a set of UI buttons into a single-choice selector for a Clipper boolean operation. A click
 * raises the manager's shared event, and the Select method of every enabled button receives it.
 * The clicked button highlights itself and pushes its operation type to the manager, and the
 * others drop their highlight. Clicking the selected button again clears the choice to NoClip.
 */
using Clipper2Lib;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class BooleanOperatorTypeButton : MonoBehaviour
{
    public bool isSelected; 
    public GameObject selectedPanel;
    public ClipType operationType; 
    private Button button; 
    private void Start()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(() => {
            SplineBooleanManager.instance.onBooleanOperatorTypeButtonClicked(this);
        });
    }

    private void OnEnable()
    {
        // Subscribing on enable means hidden buttons stop reacting to clicks.
        // SplineBooleanManager.instance must exist before this runs.
        SplineBooleanManager.instance.onBooleanOperatorTypeButtonClicked += Select;
    }

    private void OnDisable()
    {
        SplineBooleanManager.instance.onBooleanOperatorTypeButtonClicked -= Select;
    }

    public void Select(BooleanOperatorTypeButton givenButton)
    {
        // This deselects without touching the manager's operation type, so the clicked button's
        // own handler sets it, whatever order the handlers run in.
        if(givenButton != this && isSelected)
        {
            Deselect();
        }
        if (givenButton == this && !isSelected)
        {
            isSelected = true; 
            selectedPanel.SetActive(true);
            SplineBooleanManager.instance.ChangeOperationType(operationType);
        }
        else if(isSelected)
        {
            Deselect();
            SplineBooleanManager.instance.ChangeOperationType(ClipType.NoClip);
        }

    }

    public void Deselect()
    {
        isSelected = false;
        selectedPanel.SetActive(false);
    }

}
