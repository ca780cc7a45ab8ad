// Stand-in for SplineMeshTools (UnityEngine.SplineMeshTools.Core): src only imports the namespace
// (SplineBooleanOperationCommand.cs) and uses none of its types, so this file only makes the namespace exist
// (a namespace needs a type to be visible from another assembly).
namespace UnityEngine.SplineMeshTools.Core
{
    internal static class NamespaceMarker
    {
    }
}
