using Raldalio.Application.DTOs.Property;
using Raldalio.Core.Property;

namespace Raldalio.Client.Property;

/// <summary>
/// One roster row under the holders page: a person, what they currently hold, and
/// where the things are.
/// </summary>
public sealed record PropertyHolderRow(
    /// <summary>Stable identity of the row.</summary>
    string Key,
    int? UserId,
    int? OfficeId,
    string Name,
    /// <summary>Position + office, for the row's second line.</summary>
    string? Sub,
    /// <summary>Leaving-overnight summary, or null when the column doesn't apply.</summary>
    string? Leaving,
    /// <summary>What they hold.</summary>
    IReadOnlyList<PropertyItemRowDto> Items,
    DateTime? OldestSince,
    /// <summary>The office column.</summary>
    string Office)
{
    /// <summary>Days the oldest holding has been out; 0 when nothing is held.</summary>
    public int OldestDays(DateTime today) => OldestSince is { } d ? -PropertyRules.DaysFrom(today, d) : 0;
}

/// <summary>One roster row under the per-item register: an item, plus its kind and holder.</summary>
public sealed record PropertyItemRow(
    PropertyItemRowDto Item,
    string Kind,
    string HeldBy,
    string? HeldSub,
    string Office)
{
    /// <summary>
    /// Exposes the item's id directly so rows can be keyed without reaching into the item.
    /// </summary>
    public int Id => Item.Id;
}
