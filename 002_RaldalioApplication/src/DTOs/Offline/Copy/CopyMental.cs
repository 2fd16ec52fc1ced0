using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// Mental health section of an offline copy: the list of Disability entries
/// it holds. The list may be empty.
/// </summary>
public sealed record CopyMental
{
    /// <summary>
    /// Defaults to an empty array, so an unset list is enumerable rather than null. Record equality
    /// compares this list by reference, so two copies with equal items but different list instances
    /// are not equal.
    /// </summary>
    public IReadOnlyList<CopyHealthEntry> MentalHealthEntries { get; init; } = System.Array.Empty<CopyHealthEntry>();
}

/// <summary>
/// One Disability entry. DisabilityId is the catalog key; Name is the
/// display name carried along with it.
/// </summary>
public sealed record CopyHealthEntry
{
    public int DisabilityId { get; init; }
    /// <summary>
    /// Empty unless set.
    /// </summary>
    public string Name { get; init; } = string.Empty;
}
