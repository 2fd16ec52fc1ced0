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
    /// <summary>Pool or assigned.</summary>
    Pool,
    Reassign,
    // The names the tidy tab goes by.
    Office = Offices,
    Car = Cars,
    Duplicate = Duplicates,
    Assign = People,
    Settle = Holders,
}
