// Which Bezier handle of a knot a ZoneTangentKnot edits.
public enum TangentType
{
    In,
    Out
}
