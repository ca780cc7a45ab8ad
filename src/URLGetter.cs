using System.Runtime.InteropServices;
using UnityEngine;

public class URLGetter : MonoBehaviour
{
    // Import the JavaScript function to get current URL
    [DllImport("__Internal")]
    private static extern string GetCurrentURL();

    public string GetURL()
    {
#if UNITY_WEBGL && !UNITY_EDITOR
            return GetCurrentURL();
#elif UNITY_EDITOR
        return "Not available in editor";
#else
            return "Not on WebGL platform";
#endif
    }
}
