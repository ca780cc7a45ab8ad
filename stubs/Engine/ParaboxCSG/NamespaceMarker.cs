// Stand-in for pb_CSG (Parabox.CSG): src only imports the namespace (ProductApi.cs) and calls no CSG operation,
// so this file only makes the namespace exist (a namespace needs a type to be visible from another assembly).
namespace Parabox.CSG
{
    internal static class NamespaceMarker
    {
    }
}
