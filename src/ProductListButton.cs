/*
 * Drives one row of a product list tied to a SelectableObject in the scene. Initialisation links
 * the row and the object both ways and moves the row to the end of its parent. The select button
 * toggles the object's selection through ObjectSelectionCommander and mirrors it with an outline.
 * The delete button opens a confirmation panel, and its confirm button queues a
 * DeleteObjectCommand through NewCommandManager.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using LandaDex;

public class ProductListButton : MonoBehaviour
{
    [Header("Buttons")]
    public Button deleteButton;
    public Button confirmDeleteButton;
    public Button cancelDeleteButton;
    public Button selectButton;
    [Header("Others")]
    public Outline selectedOutline;
    public GameObject confirmDeletePanel;
    [HideInInspector]
    public SelectableObject productSelectable;
    public TextMeshProUGUI productName;
    private void Awake()
    {
        // Listeners are added here and removed in OnDestroy, so all four buttons must be assigned
        // before Awake runs.
        selectButton.onClick.AddListener(SelectProductWithButton);
        confirmDeleteButton.onClick.AddListener(ConfirmDeleteButtonPressed);
        deleteButton.onClick.AddListener(DeleteButtonPressed);
        cancelDeleteButton.onClick.AddListener(CancelDeleteButtonPressed);
    }
    private void OnDestroy()
    {
        selectButton.onClick.RemoveListener(SelectProductWithButton);
        confirmDeleteButton.onClick.RemoveListener(ConfirmDeleteButtonPressed);
        deleteButton.onClick.RemoveListener(DeleteButtonPressed);
        cancelDeleteButton.onClick.RemoveListener(CancelDeleteButtonPressed);
    }

    public void SelectProductWithButton()
    {
        // The state is read from the object itself, so a selection made elsewhere is toggled off
        // here too.
        if(productSelectable.isSelected)
        {
            ObjectSelectionCommander.instance.DeselectTargetObject(productSelectable.gameObject);
            selectedOutline.enabled = false;
            // Deselecting also hides any open delete confirmation.
            confirmDeletePanel.SetActive(false);
        }
        else
        {
            ObjectSelectionCommander.instance.SelectTargetObject(productSelectable.gameObject);
            // In edit mode, when the position handle is not active, selecting also calls the
            // move-and-rotate action.
            if(!ProductGizmoController.instance.runtimePositionHandle.isActiveAndEnabled && EditModeToggler.Instance.isInEditMode)
            {
                CatalogModelImport.instance.userInput.MoveAndRotationObjectPressed();
            }
            selectedOutline.enabled = true;
        }

    }
    public void ConfirmDeleteButtonPressed()
    {
       // The command receives this row as well as the object.
       NewCommandManager.instance.AddCommand(new DeleteObjectCommand(productSelectable.gameObject, this));
       confirmDeletePanel.SetActive(false);
    }

    public void DeleteButtonPressed()
    {
        confirmDeletePanel.SetActive(true);
    }
    public void CancelDeleteButtonPressed()
    {
        confirmDeletePanel.SetActive(false);
    }
    /// <summary>
    /// This must run before any button is pressed, since every handler dereferences
    /// productSelectable.
    /// </summary>
    public void InitilizeProductListButton(SelectableObject productSelectable, string productName)
    {
        this.productSelectable = productSelectable;
        this.productName.text = productName;
        this.productSelectable.productListButton = this;
        transform.SetAsLastSibling();
    }
}
