/*
 * On the frame Delete is pressed, deletes the selected groups and then the selected zones, each as
 * its own command. When both kinds are selected, one key press makes two undo steps.
 */
using UnityEngine;

public class UserInputManager : SingletonMonoBehaviour<UserInputManager>
{
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Delete))
        {
            DeleteSelectedGroups();
            DeleteSelectedZoneButtons();
        }
    }

    private void DeleteSelectedGroups()
    {
        if (SingletonMonoBehaviour<ZoneGroupManager>.instance.selectedZoneGroups.Count <= 0)
        {
            return;
        }

        // ToArray snapshots the selection, because deleting removes groups from selectedZoneGroups
        // while the command runs.
        SingletonMonoBehaviour<NewCommandManager>.instance.AddCommand(new ZoneGroupMultipleDeletionNewICommand(SingletonMonoBehaviour<ZoneGroupManager>.instance.selectedZoneGroups.ToArray()));
    }

    private void DeleteSelectedZoneButtons()
    {
        if (SingletonMonoBehaviour<ZoneManager>.instance.selectedZones.Count <= 0)
        {
            return;
        }

        SingletonMonoBehaviour<NewCommandManager>.instance.AddCommand(new ZoneButtonMultipleDeletionNewICommand(SingletonMonoBehaviour<ZoneManager>.instance.selectedZones.ToArray()));
    }
}
