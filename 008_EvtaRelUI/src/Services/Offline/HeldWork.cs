using Raldalio.Client;
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Items;
using Microsoft.Extensions.Configuration;

namespace EvtaRel.UI.Services.Offline;

/// <summary>
/// Reads the switches that decide whether held work may be taken on this computer and what
/// the end of holding does.
/// </summary>
public static class HeldWorkSettings
{
    /// <summary>
    /// The switch that lets a save be taken while the server cannot be seen. Absent, or
    /// anything but exactly <c>true</c>, this machine keeps no held work.
    /// </summary>
    public const string OutboxEnabledKey = "Offline:OutboxEnabled";

    /// <summary>
    /// Whether a later queued case of a client whose client needs eyes is set aside at the end of
    /// holding.
    /// </summary>
    public const string NeedsYouDiscardKey = "Offline:NeedsYouDiscard";

    /// <summary>
    /// Whether held work tied to a client whose client needs eyes is removed from this machine at the
    /// end of holding. Absent, or anything but exactly <c>true</c>, nothing is removed.
    /// </summary>
    public const string HeldWorkEraseKey = "Offline:HeldWorkErase";

    /// <summary>
    /// Whether this workstation is allowed to take a save while the server cannot be seen. Only
    /// the value <c>true</c> turns the hold on; anything else - an absent key, <c>"false"</c>,
    /// <c>"1"</c> - leaves it off, because an absent key is not assent.
    /// </summary>
    public static bool OutboxEnabled(IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        // An absent key reads as null, which TryParse rejects, so the result is false. Case is
        // ignored, so "True" also turns it on, while "1" and "yes" leave it off.
        return bool.TryParse(configuration[OutboxEnabledKey], out bool enabled) && enabled;
    }

    /// <summary>
    /// Reads the two switches that decide what the end of holding does, each exactly
    /// as <see cref="OutboxEnabled"/> reads its own: only the value <c>true</c> turns a switch on,
    /// and an absent key means both are off.
    /// </summary>
    public static HeldWorkEndSettings End(IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        // The switches are read on their own, so either one can be on without the other. An
        // unparsable value turns off only its own switch and throws nothing.
        return new HeldWorkEndSettings(
            bool.TryParse(configuration[NeedsYouDiscardKey], out bool discard) && discard,
            bool.TryParse(configuration[HeldWorkEraseKey], out bool erase) && erase);
    }
}

/// <summary>
/// The choice of "empty" for the rendering layer: it lists no accounts holding work and
/// notes none.
/// </summary>
public sealed class NoHeldWorkAccounts : IHeldWorkAccounts
{
    /// <summary>
    /// Returns the shared empty array, so callers always get an empty list and never null.
    /// </summary>
    public Task<IReadOnlyList<OfflineAccount>> ListAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult<IReadOnlyList<OfflineAccount>>(Array.Empty<OfflineAccount>());

    /// <summary>
    /// Always false, whatever account it is given.
    /// </summary>
    public Task<bool> NoteAsync(OfflineAccount account, CancellationToken cancellationToken = default) =>
        Task.FromResult(false);
}
