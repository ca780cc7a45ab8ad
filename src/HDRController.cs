/*
 * Declares a component whose Start and Update are empty, so attaching it changes nothing.
 */
using Unity.VisualScripting;
using UnityEngine;

public class HDRController : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
