// The shapes PredefinedZoneCreator builds from an area.
public enum ZoneShape
{
    Triangle,
    Square,
    Polygon,
    Circle
}
