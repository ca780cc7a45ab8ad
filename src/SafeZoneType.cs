// The kind of a product's safety area, set on the SafeZone component: the box around the product or the
// safezone meshes MeshLoader adds.
public enum SafeZoneType
{
    Box,
    Mesh
}
