// Which end of a dragged edge was shared with another dragged edge (EdgeMovementNewICommand); none must stay 0,
// the value of a field nothing has set.
public enum intersectionType
{
    none = 0,
    left,
    right,
    both
}
