// ReferenceUIController and SafeZoneController import DATA.DataManager but use no type from it; this type
// gives the namespace a member so the import resolves.
namespace DATA.DataManager
{
    internal static class DataManagerNamespace
    {
    }
}
