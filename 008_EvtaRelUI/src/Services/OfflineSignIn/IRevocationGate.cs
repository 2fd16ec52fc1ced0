using Raldalio.Client.Offline;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>Whether the revocation list stops an enrolment from signing in offline.</summary>
public interface IRevocationGate
{
    Task<bool> StopsAsync(OfflineEnrolmentRecord enrolment, CancellationToken cancellationToken = default);
}
