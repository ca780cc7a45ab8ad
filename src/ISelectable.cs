// Something in the 3D view that a click toggles (NewInputManager raycasts for it): zones, zone meshes,
// knots, edges and tangent handles.
public interface ISelectable
{
    bool isSelected { get; }
    void Select();
    void DeSelect();
}
