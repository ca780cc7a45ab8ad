/*
 * Groups UISelectableElement instances into a menu that enforces single or multiple selection and
 * republishes their changes as menu-level events. Start can gather elements from the hierarchy. It
 * subscribes a stored pair of delegates to each element's OnSelected and OnDeselected and can
 * deselect everything. Element events drive HandleElementSelected and HandleElementDeselected,
 * which keep currentlySelected in selection order, deselect the others in single-select mode and
 * pass copies of the list to listeners. The public select, deselect and toggle methods call the
 * elements themselves, so their effects reach currentlySelected through those same events.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

public class UISelectableMenu : MonoBehaviour
{
    public enum SelectionMode
    {
        SingleSelect,
        MultiSelect
    }

    [Header("Menu Settings")]
    [Tooltip("Selection mode: Single or Multi")]
    [SerializeField] private SelectionMode selectionMode = SelectionMode.SingleSelect;
    [Tooltip("List of selectable elements in this menu")]
    [SerializeField] private List<UISelectableElement> selectableElements = new List<UISelectableElement>();
    [Tooltip("Auto-populate selectables from children on start")]
    [SerializeField] private bool autoPopulateFromChildren = true;
    [Tooltip("Automatically deselect all elements on start")]
    [SerializeField] private bool deselectAllOnStart = true;

    [Header("Events")]
    [Tooltip("Invoked when any element is selected (passes the selected element)")]
    public UnityEvent<UISelectableElement> OnElementSelected;
    [Tooltip("Invoked when any element is deselected (passes the deselected element)")]
    public UnityEvent<UISelectableElement> OnElementDeselected;
    [Tooltip("Invoked when the selection changes (passes all currently selected elements)")]
    public UnityEvent<List<UISelectableElement>> OnSelectionChanged;

    /// <summary>
    /// Ordered by when each element was selected, unlike selectableElements. It is changed only by
    /// the element event handlers and by the remove and clear methods.
    /// </summary>
    private List<UISelectableElement> currentlySelected = new List<UISelectableElement>();
    /// <summary>
    /// Holds the exact delegate instances added as listeners, because UnityEvent.RemoveListener
    /// needs the same instance and a new lambda would not match. The keys also record which
    /// elements are already subscribed.
    /// </summary>
    private Dictionary<UISelectableElement, UnityAction> selectedHandlers = new Dictionary<UISelectableElement, UnityAction>();
    private Dictionary<UISelectableElement, UnityAction> deselectedHandlers = new Dictionary<UISelectableElement, UnityAction>();

    private void Start()
    {
        if (autoPopulateFromChildren)
        {
            PopulateSelectablesFromChildren();
        }

        // After auto-population every element is already in selectedHandlers and is skipped, so
        // none gets two listeners. Otherwise this subscribes the list assigned in the Inspector.
        RegisterSelectableListeners();

        if (deselectAllOnStart)
        {
            DeselectAll();
        }
    }

    private void OnDestroy()
    {
        UnregisterSelectableListeners();
    }

    public void PopulateSelectablesFromChildren()
    {
        // The old list is unsubscribed before it is cleared, because after Clear its elements
        // could no longer be found to remove their listeners.
        UnregisterSelectableListeners();
        selectableElements.Clear();

        // Passing true includes inactive children, and GetComponentsInChildren also returns a
        // UISelectableElement on this GameObject itself.
        UISelectableElement[] children = GetComponentsInChildren<UISelectableElement>(true);
        selectableElements.AddRange(children);
        RegisterSelectableListeners();
    }

    private void RegisterSelectableListeners()
    {
        foreach (UISelectableElement selectable in selectableElements)
        {
            // Null entries, including destroyed elements, are skipped, and the ContainsKey check
            // makes repeated registration harmless.
            if (selectable != null && !selectedHandlers.ContainsKey(selectable))
            {
                // In C# 5 and later each foreach iteration gets a fresh variable, so each lambda
                // reports its own element.
                UnityAction onSelected = () => HandleElementSelected(selectable);
                UnityAction onDeselected = () => HandleElementDeselected(selectable);
                selectedHandlers[selectable] = onSelected;
                deselectedHandlers[selectable] = onDeselected;
                selectable.OnSelected.AddListener(onSelected);
                selectable.OnDeselected.AddListener(onDeselected);
            }
        }
    }

    private void UnregisterSelectableListeners()
    {
        foreach (UISelectableElement selectable in selectableElements)
        {
            if (selectable != null)
            {
                if (selectedHandlers.TryGetValue(selectable, out UnityAction onSelected))
                    selectable.OnSelected.RemoveListener(onSelected);
                if (deselectedHandlers.TryGetValue(selectable, out UnityAction onDeselected))
                    selectable.OnDeselected.RemoveListener(onDeselected);
            }
        }
        // Clearing both dictionaries lets the next RegisterSelectableListeners subscribe every
        // element again.
        selectedHandlers.Clear();
        deselectedHandlers.Clear();
    }

    private void HandleElementSelected(UISelectableElement element)
    {
        // Example: A is selected and B is clicked. B.Select raises OnSelected, and this loop calls
        // A.Deselect, whose event runs HandleElementDeselected(A) first, raising
        // OnElementDeselected(A) and OnSelectionChanged with A removed. Only then is the list
        // cleared, B added and the selected events raised with [B].
        if (selectionMode == SelectionMode.SingleSelect)
        {
            foreach (UISelectableElement other in selectableElements)
            {
                if (other != null && other != element && other.IsSelected())
                {
                    other.Deselect();
                }
            }
            currentlySelected.Clear();
        }

        // The Contains check keeps the list free of duplicates if the same element reports
        // selection twice.
        if (!currentlySelected.Contains(element))
        {
            currentlySelected.Add(element);
        }

        OnElementSelected?.Invoke(element);
        // Listeners receive a copy, so changing it cannot alter the menu's own list.
        OnSelectionChanged?.Invoke(new List<UISelectableElement>(currentlySelected));
    }

    private void HandleElementDeselected(UISelectableElement element)
    {
        // Remove changes nothing when the element was not tracked, and both events still fire.
        currentlySelected.Remove(element);

        OnElementDeselected?.Invoke(element);
        OnSelectionChanged?.Invoke(new List<UISelectableElement>(currentlySelected));
    }

    public void SelectElement(UISelectableElement element)
    {
        // Elements outside this menu are ignored. The menu's own state then updates through the
        // element's OnSelected callback.
        if (element != null && selectableElements.Contains(element))
        {
            element.Select();
        }
    }

    public void SelectElementByIndex(int index)
    {
        // Out-of-range indices are ignored without a warning.
        if (index >= 0 && index < selectableElements.Count)
        {
            SelectElement(selectableElements[index]);
        }
    }

    public void DeselectElement(UISelectableElement element)
    {
        if (element != null && selectableElements.Contains(element))
        {
            element.Deselect();
        }
    }

    public void DeselectElementByIndex(int index)
    {
        if (index >= 0 && index < selectableElements.Count)
        {
            DeselectElement(selectableElements[index]);
        }
    }

    /// <summary>
    /// Each Deselect reaches HandleElementDeselected, so OnSelectionChanged fires once per
    /// deselected element. The loop runs over selectableElements, which the handler does not
    /// change, while the handler edits currentlySelected.
    /// </summary>
    public void DeselectAll()
    {
        foreach (UISelectableElement element in selectableElements)
        {
            if (element != null && element.IsSelected())
            {
                element.Deselect();
            }
        }
    }

    public void SelectAll()
    {
        // In single-select mode each Select would deselect the one before it, leaving only the
        // last, so the call only logs a warning.
        if (selectionMode == SelectionMode.MultiSelect)
        {
            foreach (UISelectableElement element in selectableElements)
            {
                if (element != null && !element.IsSelected())
                {
                    element.Select();
                }
            }
        }
        else
        {
            Debug.LogWarning("SelectAll() can only be used in MultiSelect mode!");
        }
    }

    public void ToggleElement(UISelectableElement element)
    {
        if (element != null && selectableElements.Contains(element))
        {
            if (element.IsSelected())
            {
                element.Deselect();
            }
            else
            {
                element.Select();
            }
        }
    }

    public void ToggleElementByIndex(int index)
    {
        if (index >= 0 && index < selectableElements.Count)
        {
            ToggleElement(selectableElements[index]);
        }
    }

    public List<UISelectableElement> GetSelectedElements()
    {
        return new List<UISelectableElement>(currentlySelected);
    }

    /// <summary>
    /// Returns the earliest-selected element still selected, which can differ from the element at
    /// GetFirstSelectedIndex, the lowest list position.
    /// </summary>
    public UISelectableElement GetFirstSelectedElement()
    {
        if (currentlySelected.Count > 0)
        {
            return currentlySelected[0];
        }
        return null;
    }

    /// <summary>
    /// Reads each element's own IsSelected rather than currentlySelected, so the indices follow the
    /// order of selectableElements.
    /// </summary>
    public List<int> GetSelectedIndices()
    {
        List<int> selectedIndices = new List<int>();

        for (int i = 0; i < selectableElements.Count; i++)
        {
            if (selectableElements[i] != null && selectableElements[i].IsSelected())
            {
                selectedIndices.Add(i);
            }
        }

        return selectedIndices;
    }

    public int GetFirstSelectedIndex()
    {
        for (int i = 0; i < selectableElements.Count; i++)
        {
            if (selectableElements[i] != null && selectableElements[i].IsSelected())
            {
                return i;
            }
        }
        return -1;
    }

    public bool HasSelection()
    {
        return currentlySelected.Count > 0;
    }

    public int GetSelectedCount()
    {
        return currentlySelected.Count;
    }

    public void SetSelectionMode(SelectionMode mode)
    {
        selectionMode = mode;

        // Example: in multi-select, C then A were selected, so currentlySelected is [C, A].
        // Switching to single-select deselects both and then selects C again, and because
        // selectionMode is already SingleSelect, its handler leaves only C selected. Deselect and
        // select events fire for each step.
        if (mode == SelectionMode.SingleSelect && currentlySelected.Count > 1)
        {
            UISelectableElement firstSelected = currentlySelected[0];
            DeselectAll();
            if (firstSelected != null)
            {
                firstSelected.Select();
            }
        }
    }

    public SelectionMode GetSelectionMode()
    {
        return selectionMode;
    }

    public void AddSelectableElement(UISelectableElement element)
    {
        if (element != null && !selectableElements.Contains(element))
        {
            // An element that is already selected when added is not put into currentlySelected
            // until it raises OnSelected again.
            selectableElements.Add(element);
            UnityAction onSelected = () => HandleElementSelected(element);
            UnityAction onDeselected = () => HandleElementDeselected(element);
            selectedHandlers[element] = onSelected;
            deselectedHandlers[element] = onDeselected;
            element.OnSelected.AddListener(onSelected);
            element.OnDeselected.AddListener(onDeselected);
        }
    }

    public void RemoveSelectableElement(UISelectableElement element)
    {
        if (element != null && selectableElements.Contains(element))
        {
            if (selectedHandlers.TryGetValue(element, out UnityAction onSelected))
                element.OnSelected.RemoveListener(onSelected);
            if (deselectedHandlers.TryGetValue(element, out UnityAction onDeselected))
                element.OnDeselected.RemoveListener(onDeselected);
            selectedHandlers.Remove(element);
            deselectedHandlers.Remove(element);
            selectableElements.Remove(element);
            // The element leaves currentlySelected without Deselect being called, so it keeps its
            // own selected state and colors and no menu event fires.
            currentlySelected.Remove(element);
        }
    }

    public List<UISelectableElement> GetAllSelectableElements()
    {
        return new List<UISelectableElement>(selectableElements);
    }

    public int GetSelectableCount()
    {
        return selectableElements.Count;
    }

    public void ClearSelectables()
    {
        // Listeners are removed before the list is cleared, as in PopulateSelectablesFromChildren,
        // and the elements keep their own selection state.
        UnregisterSelectableListeners();
        selectableElements.Clear();
        currentlySelected.Clear();
    }
}
