/*
 * Runs one outbox send pass for the signed-in account as an after-sign-in step at order 40, and
 * reports that pass's outcome as Continue or DidNotRun.
 */
namespace Raldalio.Client.Offline.Items;

/// <summary>
/// After sign-in, sends whatever of this computer's held work can be sent now.
/// </summary>
public sealed class HeldItemsStep : IAfterSignInStep
{
    private readonly Outbox _outbox;

    public HeldItemsStep(Outbox outbox)
    {
        _outbox = outbox ?? throw new ArgumentNullException(nameof(outbox));
    }

    public int Order => 40;
    public string Name => "held items";

    public async Task<AfterSignInResult> RunAsync(OfflineAccount account, CancellationToken cancellationToken)
    {
        // Only the ViewingAs, Barred, DoneForThisRun and DailyCapReached outcomes report Continue;
        // every other pass outcome reports DidNotRun.
        return (await _outbox.SendAsync(account, cancellationToken).ConfigureAwait(false)).Outcome
            is OutboxPassOutcome.ViewingAs or OutboxPassOutcome.Barred
            or OutboxPassOutcome.DoneForThisRun
            or OutboxPassOutcome.DailyCapReached
                ? AfterSignInResult.Continue
                : AfterSignInResult.DidNotRun;
    }
}
