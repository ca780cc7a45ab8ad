// The fixed views CADCameraController.ApplyPresetView frames (numpad shortcuts).
public enum CADPresetView
{
    Top,
    Front,
    Right,
    Back,
    Left,
    Isometric
}
