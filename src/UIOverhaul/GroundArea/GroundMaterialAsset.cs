/*
 * Holds one ground material's settings as a project asset: its name, the enum type it stands for,
 * a Unity material, an optional border prefab and colours. GroundMaterialDefs finds it by
 * MaterialType when it sits under Resources/GroundMaterials.
 */
using UnityEngine;

namespace UIOverhaul.GroundArea
{
    [CreateAssetMenu(fileName = "NewGroundMaterial", menuName = "Ground Material Asset")]
    public class GroundMaterialAsset : ScriptableObject
    {
        [Header("Display")]
        [Tooltip("Human-readable name shown in dropdowns.")]
        public string DisplayName;

        /// <summary>
        /// Lookups are keyed on this value, so when two assets share a type only one of them is
        /// used.
        /// </summary>
        [Tooltip("Which material type this asset represents.")]
        public GroundMaterialType MaterialType;

        [Header("Unity Material")]
        [Tooltip("The actual Unity Material applied to the ground area fill mesh. Should be a URP-compatible material (e.g. URP/Unlit or URP/Lit with transparency).")]
        public Material FillMaterial;

        [Header("Border Prefab (optional)")]
        [Tooltip("Default border prefab for this material (e.g. wooden fence for Mulch).")]
        public GameObject DefaultBorderPrefab;

        /// <summary>
        /// GroundMaterialDefs returns these colours whenever the asset exists, whatever
        /// FillMaterial holds.
        /// </summary>
        [Header("Fallback Colors (used when FillMaterial is null)")]
        [Tooltip("Semi-transparent fill color for the polygon mesh.")]
        public Color FillColor = new Color(0.5f, 0.5f, 0.5f, 0.25f);

        [Tooltip("Border line color.")]
        public Color BorderColor = new Color(0.4f, 0.4f, 0.4f, 0.9f);

        [Tooltip("Default spacing for border prefab placement.")]
        public float DefaultBorderSpacing = 1.5f;
    }
}
