namespace braraVia.Properties
{
    /// <summary>
    /// Name and release of the product.
    /// </summary>
    public static class Version
    {
        public const string Name = "SelraTix";

        /// <summary>The main release, e.g. in the host's caption.</summary>
        public const string MainRelease = "25";

        /// <summary>Registry subkey of the product's profile values (ScProduct.ScProfileVal).</summary>
        public const string ProfilKey = "Profile";

        /// <summary>Area limits in m²; [0]: a building area below it is reported as implausibly small.</summary>
        public static readonly double[] HypsometricArea = { 1.0 };
    }
}
