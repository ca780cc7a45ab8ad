// The DWG entity a DwgShape was read from, in the order DwgParser converts them.
namespace UIOverhaul.DwgImport
{
    public enum DwgEntityType
    {
        LwPolyline,
        Spline,
        Polyline2D,
        Polyline3D,
        Line,
        Arc,
        Circle,
        Ellipse,
        Point,
        Insert,
        Hatch
    }
}
