// An entry of the zone list panel: a zone button or a group button.
public interface IZoneListButton
{
    bool isSelected { get; set; }
    void SetOutlineActiveness(bool newValue);
    void Select();
}
