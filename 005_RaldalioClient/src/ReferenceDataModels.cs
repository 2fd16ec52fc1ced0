namespace Raldalio.Client
{
    /// <summary>
    /// Data transfer object for district reference data.
    /// </summary>
    public record DistrictDto(
        int Id,
        string Name,
        string Code,
        int RegionId,
        string RegionName);

    /// <summary>
    /// Data transfer object for region reference data.
    /// </summary>
    public record RegionDto(
        int Id,
        string Name,
        string Code,
        int DisplayOrder)
    {
        /// <summary>
        /// Overrides the record's generated ToString, which would otherwise print every member, so
        /// bound list and combo controls display just the region name.
        /// </summary>
        public override string ToString() => Name;
    }

    /// <summary>
    /// Data transfer object for language reference data.
    /// </summary>
    public record LanguageDto(
        int Id,
        string Name,
        string? ISO639Code,
        int DisplayOrder,
        bool IsActive = true)
    {
        /// <summary>
        /// Shows only the name; inactive languages still render the same, so filter on IsActive
        /// before binding if they should be hidden.
        /// </summary>
        public override string ToString() => Name;
    }

    /// <summary>
    /// Data transfer object for ethnicity reference data.
    /// </summary>
    public record EthnicityDto(
        int Id,
        string Name,
        int Type)
    {
        public override string ToString() => Name;
    }
}
