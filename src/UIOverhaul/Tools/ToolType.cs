// The scene tools ToolManager switches between; Select is 0, ToolManager's default initialTool.
namespace UIOverhaul.Tools
{
    public enum ToolType
    {
        Select,
        Measure,
        CreateShape
    }
}
