namespace Raldalio.Application.Interfaces.Community;

/// <summary>The in-process wake-up the long poll rests on.
///
/// A posted message notifies its tenant, and every waiter for that tenant wakes
/// and re-reads its own room or conversation. The signal carries only the tenant,
/// never a sender, a room, or a message — so a wake-up is never evidence that
/// anything changed where this caller may read. Waiters always recheck; the signal
/// only decides WHEN to check, and the recheck is the whole authorisation, so the
/// signal can neither reveal nor hide anything.
///
/// The timeout is the correctness story, not a tuning knob: if the signal never
/// fired the poll would still converge within one timeout, so the long poll is
/// strictly at least as good as the fixed HTTP poll it replaces.
///
/// Implementations must be safe to signal and wait on from many concurrent tasks.
/// </summary>
public interface ICommunitySignal
{
    /// <summary>Wake every waiter for a tenant. Never throws, and a notify with no
    /// waiters is free, so the write path never has to know who is listening.</summary>
    void Notify(Guid tenantId);

    /// <summary>Rest until the tenant is notified or the timeout elapses, whichever
    /// comes first. Returns either way; the caller cannot tell which happened and
    /// must not need to.</summary>
    Task WaitAsync(Guid tenantId, TimeSpan timeout, CancellationToken cancel);
}
