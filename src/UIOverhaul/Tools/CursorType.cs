// The cursor a tool asks for; ToolManager maps it to its optional cursor textures.
namespace UIOverhaul.Tools
{
    public enum CursorType
    {
        Default,
        Crosshair,
        Move,
        Rotate,
        Hand
    }
}
