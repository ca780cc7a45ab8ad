// MainObject: an entry at the top of the zone list (a zone or a group); ChildObject: a zone inside a group.
public enum DuplicatableType
{
    MainObject,
    ChildObject
}
