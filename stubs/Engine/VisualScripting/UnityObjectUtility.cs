// Stand-in for Unity Visual Scripting (Unity.VisualScripting): src uses only the IsUnityNull() extension.
namespace Unity.VisualScripting
{
    public static class UnityObjectUtility
    {
        // True for null and for a destroyed (or never attached) UnityEngine.Object.
        public static bool IsUnityNull(this object obj) => obj == null || (obj is UnityEngine.Object o && o == null);
    }
}
