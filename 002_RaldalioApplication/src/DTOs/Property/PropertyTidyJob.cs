using Raldalio.Application.Interfaces;

namespace Raldalio.Application.DTOs.Property;

/// <summary>
/// A tidy-up job over the property records.
/// </summary>
public enum PropertyTidyJob
{
    /// <summary>
    /// Each job runs over one part of the property records.
    /// </summary>
    Offices,
    People,
    Cars,
    Holders,
    Duplicates,
}
