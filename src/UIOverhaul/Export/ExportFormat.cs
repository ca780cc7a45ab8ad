// The 3D file formats SceneExporter writes.
namespace UIOverhaul.Export
{
    public enum ExportFormat
    {
        GLB,
        FBX
    }
}
