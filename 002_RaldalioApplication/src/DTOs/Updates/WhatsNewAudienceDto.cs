namespace Raldalio.Application.DTOs.Updates
{
    /// <summary>A guide and a narrow setting for one audience line.</summary>
    public sealed record WhatsNewAudienceLine(string Guide, string Narrow);

    /// <summary>A position by its identifier and name, and how many people hold it.</summary>
    public sealed record WhatsNewPositionDto(int Id, string Name, int People);

    /// <summary>How many people are in a position.</summary>
    public sealed record WhatsNewPositionReach(int Id, int People);

    /// <summary>How many people are in any of a line's positions, and how many only as administrator.</summary>
    public sealed record WhatsNewLineReach(IReadOnlyList<WhatsNewPositionReach> Positions, int People, int OnlyAsAdministrator)
    {
        /// <summary>
        /// True when the guide setting could not be matched, so the counts may not reflect the
        /// intended audience.
        /// </summary>
        public bool GuideUnknown { get; init; }
    }

    /// <summary>Everything the posting form needs to show who a notice will reach.</summary>
    public sealed record WhatsNewAudienceDto(
        IReadOnlyList<WhatsNewPositionDto> Positions,
        IReadOnlyList<WhatsNewLineReach> Reach)
    {
        /// <summary>
        /// Empty by default rather than null, so callers can look up keys without a null check.
        /// </summary>
        public IReadOnlyDictionary<string, string> Keys { get; init; } = new Dictionary<string, string>();
    }
}
