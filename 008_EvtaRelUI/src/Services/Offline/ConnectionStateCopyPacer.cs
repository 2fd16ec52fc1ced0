namespace EvtaRel.UI.Services.Offline;

using Raldalio.Client;
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Copy;
using EvtaRel.UI.Services.Connectivity;

/// <summary>
/// The copy refresh's wait, built on the connection state's own <see cref="IConnectionState.Changed"/>:
/// it returns the moment the state is one the refresh may go in, rather than asking the network itself.
/// </summary>
/// <remarks>
/// Goes when the state is <see cref="ConnectionStatus.Online"/> or signed out by the server. A wait
/// nobody ends finishes on <see cref="MaxWait"/>, so a person who never connects again is never pinned
/// to the screen.
/// </remarks>
public sealed class ConnectionStateCopyPacer : ICopyRefreshPacer
{
    /// <summary>How long to wait for the state to give way before going back to the screen.</summary>
    public static readonly TimeSpan MaxWait = TimeSpan.FromMinutes(10);

    private readonly IConnectionState _state;
    private readonly TimeProvider _clock;

    /// <param name="state">The tree's own connection state.</param>
    /// <param name="clock">The clock the bound runs on; tests pass a fake rather than waiting out minutes.</param>
    public ConnectionStateCopyPacer(IConnectionState state, TimeProvider? clock = null)
    {
        _state = state ?? throw new ArgumentNullException(nameof(state));
        _clock = clock ?? TimeProvider.System;
    }

    /// <summary>The pure condition, public so a test names it without subscribing to anything.</summary>
    public static bool MayGo(ConnectionStatus status) =>
        status == ConnectionStatus.Online || status == ConnectionStatus.SignedOutByRaldalio;

    /// <summary>Returns once the state is one the refresh may ask, or after <see cref="MaxWait"/>.</summary>
    public async Task WaitForTurnAsync(CancellationToken cancellationToken = default)
    {
        // The fast path needs no subscription at all.
        if (MayGo(_state.Status))
        {
            return;
        }

        // Continuations run asynchronously, so setting the result inside the Changed handler does
        // not run the waiter on the raiser's stack.
        var turn = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        void OnChanged()
        {
            if (MayGo(_state.Status))
            {
                // TrySetResult, because the state may change several times before the waiter
                // resumes.
                turn.TrySetResult();
            }
        }

        _state.Changed += OnChanged;
        try
        {
            // Re-read after subscribing, so the state leaving the bad one between the read above and
            // the subscription is not missed.
            if (MayGo(_state.Status))
            {
                return;
            }

            try
            {
                // A timeout counts as a turn and returns normally; cancellation of the token is
                // thrown to the caller.
                await turn.Task.WaitAsync(MaxWait, _clock, cancellationToken).ConfigureAwait(false);
            }
            catch (TimeoutException)
            {
                // Gone back to the screen.
            }
        }
        finally
        {
            // Always unsubscribed, so a finished wait leaves no handler behind on the connection
            // state.
            _state.Changed -= OnChanged;
        }
    }
}
