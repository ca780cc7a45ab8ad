/*
 * Hides every GameObject in panels when CloseAllUIPanels is called. The list starts empty and is
 * filled from outside this class.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorkspaceResetter : SingletonMonoBehaviour<WorkspaceResetter>
{
    public List<GameObject> panels = new List<GameObject>();

    public void CloseAllUIPanels()
    {
        foreach (GameObject panel in panels)
        {
            panel.SetActive(false);
        }
    }
}
