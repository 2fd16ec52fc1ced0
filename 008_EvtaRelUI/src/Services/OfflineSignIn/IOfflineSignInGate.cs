using Raldalio.Client.Offline;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// Decides whether a sign-in on this computer without the service is offered: for a name typed
/// on the sign-in page, and for the account at the lock cover.
/// </summary>
public interface IOfflineSignInGate
{
    Task<OfflineSignInDecision> DecideAsync(string username, Guid? tenantId = null, CancellationToken cancellationToken = default);

    Task<OfflineSignInDecision> DecideAtCoverAsync(OfflineAccount account, CancellationToken cancellationToken = default);
}
