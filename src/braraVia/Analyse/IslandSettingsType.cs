namespace braraVia.Analyse
{
    /// <summary>
    /// How the inner polygons (islands) of a polygon are found (IslandData.GetInnerPolygons);
    /// stored as int under ISL_METHOD.
    /// </summary>
    public enum IslandSettingsType
    {
        /// <summary>Window selection along the outline.</summary>
        UsingWindow,
        /// <summary>Window selection along the outline moved inwards by an offset.</summary>
        UsingOffset,
        /// <summary>Window and fence selection along the outline.</summary>
        UsingFence
    }
}
