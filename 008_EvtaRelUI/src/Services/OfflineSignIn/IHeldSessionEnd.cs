using Raldalio.Client;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>Ends the online session still held on this computer before an offline sitting opens.</summary>
public interface IHeldSessionEnd
{
    void EndHeldSession();
}

/// <summary>
/// Forgets the held session here at once and, where a logout is given, tells the service in the
/// background; a logout that fails leaves the session to expire there.
/// </summary>
public sealed class LogoutHeldSession(ISessionStorage session, Func<Guid, Task>? logout = null) : IHeldSessionEnd
{
    public void EndHeldSession()
    {
        if (session.SessionId is not { } held) return;
        session.ClearSession();
        if (logout is null) return;
        _ = Task.Run(async () =>
        {
            try { await logout(held).ConfigureAwait(false); }
            catch (Exception) { }
        });
    }
}
