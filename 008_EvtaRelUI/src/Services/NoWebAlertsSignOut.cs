namespace EvtaRel.UI.Services;

/// <summary>
/// A sign-out hook that has nothing to forget, for hosts that do not need one.
/// </summary>
public sealed class NoWebAlertsSignOut : IWebAlertsSignOut
{
    /// <summary>
    /// Completes at once, so a caller awaiting sign-out never waits on this host.
    /// </summary>
    public Task ForgetHereAsync() => Task.CompletedTask;
}
