/*
 * Deactivates each object in tempToDisable once, when this component starts.
 */
using UnityEngine;

public class DeactivateActiveStartGameObjects : MonoBehaviour
{
    public GameObject[] tempToDisable;

    void Start()
    {
        foreach (var item in tempToDisable)
        {
            item.SetActive(false);
        }
    }
    
}
