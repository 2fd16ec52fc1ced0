using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Manager;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Shell;

/// <summary>
/// Keeps the <see cref="ToDoListCount"/> badge fresh from inside the shell — the
/// count-poll reconciliation.
/// </summary>
/// <remarks>
/// A <b>null</b> component: it draws nothing and exists only so it can own the
/// poll for the session. It sits in <c>MainLayout</c>'s Ready branch, **permanent
/// chrome** — not an RCL feature the shell drops between sittings — so the badge
/// stays correct ON the To-do list page and everywhere else. It runs
/// <see cref="PollTurns.ToDoListAsync"/> every minute, started from
/// <see cref="OnInitialized"/> — shell start — so it falls in the
/// shell-start window and never looks like a session read.
/// </remarks>
public class ToDoListPoll : ComponentBase, IDisposable
{
    [Inject] private FormFactor Form { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;
    [Inject] private IConnectionState Connection { get; set; } = null!;
    [Inject] private ToDoListCount ToDoList { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    private CancellationTokenSource? _poll;

    protected override void OnInitialized()
    {
        _poll = new CancellationTokenSource();
        var token = _poll.Token;
        
        // A phone is level zero too: its case is a poll the shell
        // answers alone, and a phone's shell never opens a socket.
        var levelZero = LevelZero.IsOn(Provider) || Form.IsPhone;
        _ = Task.Run(async () =>
        {
            using var timer = new PeriodicTimer(TimeSpan.FromMinutes(1));
            // PeriodicTimer ticks first after one minute, so there is no poll at start. Cancelling
            // the token ends the wait with an exception that this code never observes.
            while (!token.IsCancellationRequested && await timer.WaitForNextTickAsync(token).ConfigureAwait(false))
                await PollTurns.ToDoListAsync(Connection, ToDoList, Api, levelZero);
        }, token);
        
    }

    /// <summary>Stop the poll with the shell — so an after-sign-out RCL poke can't
    /// clear the badge, and a dead session isn't polled.</summary>
    public void Dispose()
    {
        _poll?.Cancel();
        // Cancel comes before Dispose so the loop sees cancellation and does not find its token
        // source already disposed.
        _poll?.Dispose();
    }
}
