/*
 * Maps keyboard shortcuts from the ZoneCreationInput actions to editor actions. Awake creates the
 * input object, OnEnable enables the Shortcuts map and subscribes each handler, and OnDisable
 * removes the same handlers before disabling the map. Ctrl+A selects all products or all zones
 * depending on edit mode, Ctrl+S saves, Escape opens settings, Tab toggles edit mode, Enter closes
 * the selected zones, Ctrl+G groups them and Ctrl+N starts a zone. The multiple-selection action
 * sets a flag while it is held. Viewers cannot save, open settings or toggle edit mode.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using LandaDex;

public class ShortcutHandler : SingletonMonoBehaviour<ShortcutHandler>
{
    public ZoneCreationInput zoneCreationInput;

    protected override void Awake()
    {
        // Unity calls Awake before OnEnable, so the input object exists by the time handlers
        // subscribe.
        zoneCreationInput = new ZoneCreationInput();
    }

    private void OnEnable()
    {
        zoneCreationInput.Shortcuts.Enable();
        zoneCreationInput.Shortcuts.CTRLA.performed += OnCtrlA;
        zoneCreationInput.Shortcuts.CTRLS.performed += OnCtrlS;
        zoneCreationInput.Shortcuts.CTRLG.performed += OnCtrlG;
        zoneCreationInput.Shortcuts.CTRLN.performed += OnCtrlN;
        zoneCreationInput.Shortcuts.Escape.performed += OnEscape;
        zoneCreationInput.Shortcuts.Tab.performed += OnTab;
        zoneCreationInput.Shortcuts.Enter.performed += OnEnter;
        zoneCreationInput.Shortcuts.ToggleMultipleSelection.performed += OnToggleMultipleSelectionPerformed;
        zoneCreationInput.Shortcuts.ToggleMultipleSelection.canceled += OnToggleMultipleSelectionCancelled;
    }


    private void OnDisable()
    {
        // Removing exactly the handlers added in OnEnable means a disabled component gets no
        // callbacks and re-enabling it does not subscribe twice.
        zoneCreationInput.Shortcuts.CTRLA.performed -= OnCtrlA;
        zoneCreationInput.Shortcuts.CTRLS.performed -= OnCtrlS;
        zoneCreationInput.Shortcuts.CTRLG.performed -= OnCtrlG;
        zoneCreationInput.Shortcuts.CTRLN.performed -= OnCtrlN;
        zoneCreationInput.Shortcuts.Escape.performed -= OnEscape;
        zoneCreationInput.Shortcuts.Tab.performed -= OnTab;
        zoneCreationInput.Shortcuts.Enter.performed -= OnEnter;
        zoneCreationInput.Shortcuts.ToggleMultipleSelection.performed -= OnToggleMultipleSelectionPerformed;
        zoneCreationInput.Shortcuts.ToggleMultipleSelection.canceled -= OnToggleMultipleSelectionCancelled;
        zoneCreationInput.Shortcuts.Disable();
    }

    private void OnCtrlA(InputAction.CallbackContext context)
    {
        if (EditModeToggler.Instance.isInEditMode)
        {
            SelectAllProducts();
        }
        else
        {
            SelectAllZones();
        }
        
    }

    /// <summary>
    /// Works as a toggle: it selects every zone that is not yet selected, and if all were already
    /// selected it deselects them all. With 3 of 3 selected the count equals the dictionary size
    /// and everything is deselected; with 2 of 3, the third is selected and nothing is deselected.
    /// </summary>
    private void SelectAllZones()
    {
        var zoneDictionary = ZoneManager.instance.createdZones;

        int selectedZoneCount = 0;

        if (zoneDictionary == null)
            return;

        if (zoneDictionary.Count > 0)
        {
            // The values are copied to a list, so the loop does not iterate the dictionary's live
            // value collection while Select runs.
            foreach (var zone in zoneDictionary.Values.ToList())
            {
                if (!zone.isSelected)
                    zone.Select();
                else
                    selectedZoneCount++;
            }

            if (selectedZoneCount == zoneDictionary.Count)
                ZoneManager.instance.DeselectAllZones();
        }
    }

    /// <summary>
    /// Collects the first SafeZone found under each loaded model. If there are more of these than
    /// objects currently selected, it selects them all; otherwise it deselects everything. Only the
    /// counts are compared, not which objects are selected.
    /// </summary>
    private void SelectAllProducts()
    {
        var loadedModels = ProductManager.instance.loadedModels;

        if (loadedModels == null)
            return;

        List<GameObject> loadedSafeZones = new List<GameObject>();

        foreach (var model in loadedModels)
        {
            var safeZone = model.gameObject.GetComponentInChildren<SafeZone>();

            if (safeZone != null)
                loadedSafeZones.Add(safeZone.gameObject);
        }

        if (loadedSafeZones.Count > ObjectSelectionCommander.instance.selectedObjects.Count)
            ObjectSelectionCommander.instance.SelectMultipleTargetObject(loadedSafeZones);
        else
            ObjectSelectionCommander.instance.DeselectAllObjects();
    }

    private void OnCtrlS(InputAction.CallbackContext context)
    {
        // Saving needs a non-viewer user and a loaded project.
        if (UserManager.instance.currentUserType != UserType.Viewer && SaveAndLoadController.instance.currentProjectData != null)
        {
            SaveAndLoadController.instance.SaveCurrentProject();
        }
    }

    private void OnEscape(InputAction.CallbackContext context)
    {
        if (UserManager.instance.currentUserType != UserType.Viewer)
        {
            // Clicks the settings button through its onClick event.
            NewUIController.instance.settingsButton.onClick?.Invoke();
        }
    }

    private void OnToggleMultipleSelectionPerformed(InputAction.CallbackContext context)
    {
        ObjectSelectionCommander.instance.isMultipleSelectionActive = true;
    }

    private void OnToggleMultipleSelectionCancelled(InputAction.CallbackContext context)
    {
        // Releasing the key also hides the selection box.
        ObjectSelectionCommander.instance.isMultipleSelectionActive = false;
        ObjectSelectionCommander.instance.DisableSelectionBox();
    }

    private void OnTab(InputAction.CallbackContext context)
    {
        if (UserManager.instance.currentUserType != UserType.Viewer)
        {
            EditModeToggler.Instance.ToggleEditMode();
        }
    }

    private void OnEnter(InputAction.CallbackContext context) 
    {
        ZoneManager.instance.CloseSelectedZones();
    }

    private void OnCtrlG(InputAction.CallbackContext context)
    {
        // Grouping needs at least one selected zone.
        if (ZoneManager.instance.selectedZones.Count <= 0)
        {
            return;
        }

        ZoneGroupManager.instance.CreateGroupButton();
    }

    private void OnCtrlN(InputAction.CallbackContext context)
    {
        // No new zone is started while one is being drawn.
        if (ZoneManager.instance.CheckIsDrawingOrNot())
        {
            return;
        }

        ZoneManager.instance.CreateZoneWithoutReturn();
    }
}
