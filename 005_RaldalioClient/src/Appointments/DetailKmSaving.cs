using Raldalio.Application.DTOs.AppointmentCentre;

namespace Raldalio.Client.Appointments;

/// <summary>
/// The newest version of a shift seen from each save, and the save last started, so a
/// later step can wait for it to settle.
/// </summary>
public sealed class DetailKmSaving
{
    /// <summary>
    /// The shift whose versions are tracked; null until the first save, so no card matches it.
    /// </summary>
    string? _key;
    int _version;

    // The save in flight, kept whole so it can be waited on.
    Task<bool> _last = Task.FromResult(true);

    // The save just started.
    public void Started(Task<bool> save) => _last = save;

    /// <summary>A shift this page has now been shown, announced once its save has reached
    /// the client.</summary>
    public void Saved(ApptShiftCardDto card)
    {
        // Another shift starts its count afresh; the same one keeps its newest version.
        if (card.Key != _key) (_key, _version) = (card.Key, 0);
        // A save that arrives out of order can carry an older version; the newest one seen is
        // kept.
        _version = Math.Max(_version, card.Version);
    }

    // The last save started, to wait for it to settle.
    public Task<bool> SettledAsync() => _last;

    /// <summary>
    /// A card for the tracked shift never reads back older than the newest save seen; any other
    /// shift gives its own version.
    /// </summary>
    public int VersionOf(ApptShiftCardDto card) =>
        card.Key == _key ? Math.Max(card.Version, _version) : card.Version;
}
