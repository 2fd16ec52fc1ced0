namespace Raldalio.Application.DTOs.Notifications;

/// <summary>One page-controller "peek inside" item that lands as a comms alert.</summary>
/// <param name="Key">Stable key, e.g. "noteshaping:123" — future count changes of the SAME key
/// mutate the existing alert instead of stacking new ones.</param>
/// <param name="Kind">Alert kind.</param>
/// <param name="Route">Deep link into the area.</param>
/// <param name="Who">Optional friendly actor name.</param>
/// <param name="Company">Optional company name.</param>
/// <param name="Tells">False keeps it badge-only.</param>
public sealed record PcAlertItem(
    string Key,
    string Kind,
    string Route,
    string? Who = null,
    string? Company = null,
    bool Tells = true
);
