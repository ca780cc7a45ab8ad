// Which end of an edge moves when its length is set (ZoneEdgeManager maps the dropdown 0/1/2 to these).
public enum KnotMovementMode
{
    MoveLeftOnly,
    MoveBoth,
    MoveRightOnly
}
