// Where a dragged zone sits against the closest other zone (ZoneMesh.CheckRelativePosition).
public enum SnapPosition
{
    None,
    Up,
    Below,
    Left,
    Right
}
