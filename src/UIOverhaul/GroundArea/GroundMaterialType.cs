// A ground area's material. Project files and GroundMaterialAsset store it as int, so the order is fixed:
// the built-in presets in GroundMaterialDefs.All order, then Custom (a texture from CustomMaterialLibrary).
namespace UIOverhaul.GroundArea
{
    public enum GroundMaterialType
    {
        Grass,
        Sand,
        RedEDPM,
        BlueEDPM,
        Mulch,
        Concrete,
        Custom
    }
}
