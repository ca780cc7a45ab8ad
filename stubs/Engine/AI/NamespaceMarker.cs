// Stand-in for UnityEngine.AI (navigation): src only imports the namespace (ProductApi.cs) and uses none of its
// types, so this file only makes the namespace exist (a namespace needs a type to be visible from another assembly).
namespace UnityEngine.AI
{
    internal static class NamespaceMarker
    {
    }
}
