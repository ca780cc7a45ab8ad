/*
 * Fixed category names that manifest entries use; lookups in the catalog and placer compare them
 * ignoring case.
 */
namespace UIOverhaul.Decoratives
{
    // Canonical category identifiers used by manifest entries. Renaming one means
    // editing both this file and every manifest entry that references it.
    public static class DecorativeCategories
    {
        public const string Trees = "Trees";
        public const string Lighting = "Lighting";
        public const string Benches = "Benches";
        public const string Rocks = "Rocks";

        /// <summary>
        /// Holds the four names in declaration order.
        /// </summary>
        public static readonly string[] All = { Trees, Lighting, Benches, Rocks };
    }
}
