/*
 * Turns the current selection into a delete command while edit mode is on. It gathers the SafeZone
 * GameObject found on or under each selected object. A single zone is recorded as one
 * DeleteObjectCommand, and several as one MultipleDeleteObjectCommand, each paired with the list
 * button of the SelectableObject on or under that zone. Selected objects without a SafeZone are
 * skipped, and nothing is recorded when no zone is found.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LandaDex
{
    public class ObjectDeleteCommander : SingletonMonoBehaviour<ObjectDeleteCommander>
    {
        private List<GameObject> safezones = new List<GameObject>();
        public void InitilizeDeleteCommander()
        {
            if (EditModeToggler.Instance.isInEditMode)
            {
                safezones = new List<GameObject>();
                foreach (GameObject SelectedObject in ObjectSelectionCommander.instance.selectedObjects)
                {
                    SafeZone safezone = SelectedObject.GetComponentInChildren<SafeZone>();
                    if (safezone != null)
                    {
                        safezones.Add(safezone.gameObject);
                    }
                }
                if(safezones.Count == 1)
                {
                    NewCommandManager.instance.AddCommand(new DeleteObjectCommand(safezones[0] , safezones[0].GetComponentInChildren<SelectableObject>().productListButton));
                    return;
                }
                else if(safezones.Count > 1)
                {
                    List<ProductListButton> targetbuttons = new List<ProductListButton>(); 
                    foreach (var safezone in safezones)
                    {
                        targetbuttons.Add(safezone.GetComponentInChildren<SelectableObject>().productListButton);
                    }
                    NewCommandManager.instance.AddCommand(new MultipleDeleteObjectCommand(safezones,targetbuttons));
                }
               
            }
        }
    }
}
