/*
 * Immutable value types for area totals: one result per material, and a summary that holds those
 * results with overall totals. They store exactly what the constructors receive and compute
 * nothing themselves.
 */
namespace UIOverhaul.GroundArea
{
    public readonly struct MaterialAreaResult
    {
        public readonly GroundMaterialType Material;
        public readonly float GrossArea;
        public readonly float NetArea;
        public readonly int Count;

        public MaterialAreaResult(GroundMaterialType material, float gross, float net, int count)
        {
            Material = material;
            GrossArea = gross;
            NetArea = net;
            Count = count;
        }
    }

    public readonly struct AreaSummary
    {
        /// <summary>
        /// The array is stored as passed, so readonly protects only the reference, not the
        /// elements.
        /// </summary>
        public readonly MaterialAreaResult[] Materials;
        public readonly float TotalGrossArea;
        public readonly float TotalNetArea;

        public AreaSummary(MaterialAreaResult[] materials, float totalGross, float totalNet)
        {
            Materials = materials;
            TotalGrossArea = totalGross;
            TotalNetArea = totalNet;
        }

        /// <summary>
        /// One shared summary with no materials and zero totals.
        /// </summary>
        public static readonly AreaSummary Empty = new AreaSummary(
            System.Array.Empty<MaterialAreaResult>(), 0f, 0f);
    }
}
