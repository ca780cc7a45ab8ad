// The unit system UnitsManager displays; stored in PlayerPrefs "UnitSystem" as its int value, so the numbers are fixed.
namespace UIOverhaul.Units
{
    public enum UnitSystem
    {
        Metric = 0,
        Imperial = 1
    }
}
