using EvtaRel.UI.Services.Connectivity;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Mail;

/// <summary>
/// Keeps the <see cref="MailUnread"/> count fresh from inside the shell, as
/// <see cref="EvtaRel.UI.Shell.ToDoListPoll"/> does for the to-do list: it draws nothing and runs
/// <see cref="PollTurns.MailAsync"/> every minute while it is on the page.
/// </summary>
public class MailPoll : ComponentBase, IDisposable
{
    [Inject] private IConnectionState Connection { get; set; } = null!;
    [Inject] private MailUnread Unread { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    private CancellationTokenSource? _poll;

    protected override void OnInitialized()
    {
        _poll = new CancellationTokenSource();
        var token = _poll.Token;
        _ = Task.Run(async () =>
        {
            using var timer = new PeriodicTimer(TimeSpan.FromMinutes(1));
            while (!token.IsCancellationRequested && await timer.WaitForNextTickAsync(token).ConfigureAwait(false))
                await PollTurns.MailAsync(Connection, Unread, Api);
        }, token);
    }

    public void Dispose()
    {
        _poll?.Cancel();
        _poll?.Dispose();
    }
}
