/*
 * Waits three seconds after Start, then loads the scene at build index 1.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadNextScene : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Invoke looks the method up by name, so renaming LoadSceneOne breaks this call.
        Invoke("LoadSceneOne", 3f);
    }

    void LoadSceneOne()
    {
        SceneManager.LoadScene(1);
    }
}
