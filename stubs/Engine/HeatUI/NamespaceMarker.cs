// Stand-in for Michsky Heat UI (Michsky.UI.Heat): src only imports the namespace (ScreenShotting.cs) and uses none
// of its types, so this file only makes the namespace exist (a namespace needs a type to be visible from another assembly).
namespace Michsky.UI.Heat
{
    internal static class NamespaceMarker
    {
    }
}
