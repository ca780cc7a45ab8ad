// Where a snap target came from; SnapEngine compares the int values and the lower kind wins a tie.
namespace UIOverhaul.Snapping
{
    public enum SnapProviderKind
    {
        GroundArea,
        Dwg,
        Safezone
    }
}
