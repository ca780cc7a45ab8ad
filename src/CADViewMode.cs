// CADCameraController's camera modes: View2D is the top-down orthographic view, View3D the orbit view.
// A serialized field (initialMode) holds it, so View2D stays 0.
public enum CADViewMode
{
    View2D,
    View3D
}
