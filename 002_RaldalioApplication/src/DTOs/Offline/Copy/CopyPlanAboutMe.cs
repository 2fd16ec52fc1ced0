namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// One topic ("about me") section.
/// </summary>
public sealed record CopyPlanAboutMe
{
    /// <summary>Stable topic key, e.g. <c>Medication</c>.</summary>
    public required string Key { get; init; }

    /// <summary>
    /// True when there is no stored text for the topic and the caption is being shown.
    /// </summary>
    public required bool Unchanged { get; init; }

    /// <summary>Heading to show above the topic text.</summary>
    public string Title { get; init; } = string.Empty;

    /// <summary>The text of the topic, or the caption when unchanged.</summary>
    public required string Body { get; init; }
}
