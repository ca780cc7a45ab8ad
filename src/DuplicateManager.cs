/*
 * Tracks the current selection of duplicatable items in two groups, main items and child items,
 * each paired with a list of their game objects, and duplicates that selection when Ctrl+D is
 * pressed. Selection code calls AddSelectedDuplicatable and RemoveSelectedDuplicatable to keep the
 * lists current. Update watches for the key chord and starts the DuplicateSelected coroutine. The
 * coroutine registers one command for the whole batch, duplicates child items, waits for the end
 * of the frame, then duplicates main items and asks the edge manager to recalculate all edge
 * lengths.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class DuplicateManager : SingletonMonoBehaviour<DuplicateManager>
{
    #region Variables
    /// <summary>
    /// Main and child items are kept in separate lists because DuplicateSelected duplicates the two
    /// groups in different frames.
    /// </summary>
    public List<IDuplicatable> SelectedMainDuplicatables = new List<IDuplicatable>();
    public List<IDuplicatable> SelectedChildDuplicatables = new List<IDuplicatable>();
    /// <summary>
    /// These object lists are kept in step with the duplicatable lists: an object is added only
    /// when its duplicatable is newly added.
    /// </summary>
    public List<GameObject> MainObjects = new List<GameObject>();
    public List<GameObject> ChildObjects = new List<GameObject>();
    #endregion
    
    private void Update()
    {
        // GetKey on LeftControl holds for as long as the key is down, while GetKeyDown on D is
        // true only in the frame D is pressed, so each D press starts one duplication.
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.D))
        {
            // Nothing happens when the selection is empty, so no empty command is ever registered.
            if (SelectedMainDuplicatables.Count > 0 || SelectedChildDuplicatables.Count > 0)
            {
                StartCoroutine(DuplicateSelected());
            } 
        }
    }
    
    #region Public Methods
    public void AddSelectedDuplicatable(IDuplicatable selectedDuplicatable, GameObject selectedObject)
    {
        if(selectedDuplicatable == null)
            return;
        

        // Any item whose type is not MainObject is treated as a child item.
        if (selectedDuplicatable.DuplicatableType == DuplicatableType.MainObject)
        {
            // A repeat selection is ignored, so the matching object list never gets a second copy
            // of the same object.
            if (!SelectedMainDuplicatables.Contains(selectedDuplicatable))
            {
                SelectedMainDuplicatables.Add(selectedDuplicatable);
                MainObjects.Add(selectedObject);
            }
        }
        else
        {
            if(!SelectedChildDuplicatables.Contains(selectedDuplicatable))
            {
                SelectedChildDuplicatables.Add(selectedDuplicatable);
                ChildObjects.Add(selectedObject);
            }
        }
    }

    public void RemoveSelectedDuplicatable(IDuplicatable selectedDuplicatable, GameObject selectedObject)
    {
        if(selectedDuplicatable == null)
            return;
        
        // The item's current type decides which list it is removed from; the game object is
        // removed by reference, separately from the duplicatable.
        if (selectedDuplicatable.DuplicatableType == DuplicatableType.MainObject)
        {
            SelectedMainDuplicatables.Remove(selectedDuplicatable);
            MainObjects.Remove(selectedObject);
        }
        else
        {
            SelectedChildDuplicatables.Remove(selectedDuplicatable);
            ChildObjects.Remove(selectedObject);
        }
    }
    #endregion

    #region Private Methods
    public IEnumerator DuplicateSelected()
    {
        // Copies are taken so the coroutine works on the selection as it stood at the key press,
        // even if the live lists change across the yield.
        var _selectedMainDuplicatables = SelectedMainDuplicatables.ToArray();
        var _selectedChildDuplicatables = SelectedChildDuplicatables.ToArray();
        var _duplicatables = _selectedMainDuplicatables.Concat(_selectedChildDuplicatables).ToArray();
        
        // For example, two main items and one child give three entries and one multiple-duplicate
        // command; a single entry uses the single-item command instead.
        if(_duplicatables.Length > 1)
        {
            SingletonMonoBehaviour<NewCommandManager>.instance.AddCommand(new ZoneMultipleDuplicateNewICommand(_duplicatables));
        }
        else if(_duplicatables.Length == 1)
        {
            SingletonMonoBehaviour<NewCommandManager>.instance.AddCommand(new ZoneDuplicateNewICommand(_duplicatables[0]));
        }
        
        // This tests the live child list rather than the copy, and zones are deselected before the
        // child copies are made.
        if(SelectedChildDuplicatables.Count > 0)
        {
            SingletonMonoBehaviour<ZoneManager>.instance.DeselectAllZones();

            foreach (var duplicatable in _selectedChildDuplicatables)
            {
                duplicatable.Duplicate();
            }
        }

        // Main items are duplicated only after the end of the frame, once child duplication has
        // already run.
        yield return new WaitForEndOfFrame();
        
        if(_selectedMainDuplicatables.Length > 0)
        {
            SingletonMonoBehaviour<ZoneManager>.instance.DeselectAllZones();

            foreach (var duplicatable in _selectedMainDuplicatables)
            {
                duplicatable.Duplicate();
            }
        }
        
        // Edge lengths are recalculated once, after both groups are done, using the edge manager's
        // current show-length setting.
        SingletonMonoBehaviour<ZoneEdgeManager>.instance.CalculateAllEdgeLengths(SingletonMonoBehaviour<ZoneEdgeManager>.instance.shouldShowLength);
    }
    #endregion
}
