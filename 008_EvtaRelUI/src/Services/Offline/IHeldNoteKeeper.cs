using Raldalio.Client.Offline;

namespace EvtaRel.UI.Services.Offline;

/// <summary>
/// Keeps a note that could not be sent, to send when the service answers again; off where the
/// computer keeps no held work (<see cref="NoHeldNoteKeeper"/>).
/// </summary>
public interface IHeldNoteKeeper
{
    bool IsOn { get; }

    /// <summary>The sign-in a note kept now would be sent under, or null when there is none.</summary>
    HeldNoteSignIn? SignedInNow();

    Task<HoldResult> KeepAsync(HeldNoteToKeep note, CancellationToken cancellationToken = default);
}
