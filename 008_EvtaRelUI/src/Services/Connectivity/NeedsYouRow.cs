namespace EvtaRel.UI.Services.Connectivity;

/// <summary>
/// A change the service set aside, shown under "Needs you" until the person sends it again or
/// throws it away: what it was and whose, when it was kept, what the service said, its
/// reference, and its first line unless only what was typed may be shown.
/// </summary>
public sealed record NeedsYouRow(
    string Key,
    Guid ItemId,
    DateTime KeptAtUtc,
    string Head,
    string When,
    string Says,
    string? Reference,
    string? FirstLine,
    bool TypedOnly);
