using Raldalio.Client.Offline;

namespace EvtaRel.UI.Services.Offline;

/// <summary>The accounts that have held work on this computer, kept so it can be sent or ended later.</summary>
public interface IHeldWorkAccounts
{
    Task<IReadOnlyList<OfflineAccount>> ListAsync(CancellationToken cancellationToken = default);

    /// <summary>Notes the account as one with held work; false when it could not be kept.</summary>
    Task<bool> NoteAsync(OfflineAccount account, CancellationToken cancellationToken = default);
}
