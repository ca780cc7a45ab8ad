// What a LayerTreeItem stands for in the Layers tree: a layer (folder) or a ground area.
namespace UIOverhaul.UI.Shell
{
    public enum LayerNodeType
    {
        Layer,
        Area
    }
}
