/*
 * Shows and withdraws desktop attendance alerts by passing the visits, the record of what was
 * already told and the current time to DesktopAttendanceRules.Due, then acting on the due and
 * resolved lists it returns. Look runs when the to-do list reports visits read, and also on a
 * background timer when one is set up. A sign-out or a view-as change clears the record and the
 * desktop.
 */
using EvtaRel.UI.Manager;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.ViewAs;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Services;

public sealed class DesktopAttendanceAlerts : IDisposable
{
    private readonly ToDoListCount _toDoList;
    private readonly IDesktopAlerts _desktop;
    private readonly AuthFlow _auth;
    private readonly ViewAsState _viewAs;
    private readonly IConnectionState? _connection;
    private readonly Func<DateTime> _now;
    /// <summary>
    /// DesktopAttendanceRules.Due reads and updates this record. Look can run on the timer thread
    /// and from VisitsRead at the same time, so every use takes a lock on it.
    /// </summary>
    private readonly Dictionary<string, DesktopAttendanceRules.Told> _told = new(StringComparer.Ordinal);
    private readonly CancellationTokenSource _stop = new();

    public DesktopAttendanceAlerts(ToDoListCount toDoList, IDesktopAlerts desktop, AuthFlow auth, ViewAsState viewAs, IConnectionState? connection)
        : this(toDoList, desktop, auth, viewAs, () => NzClock.Now, TimeSpan.FromMinutes(1), connection) { }

    public DesktopAttendanceAlerts(ToDoListCount toDoList, IDesktopAlerts desktop, AuthFlow auth, ViewAsState viewAs,
        Func<DateTime> now, TimeSpan? turn, IConnectionState? connection = null)
    {
        _toDoList = toDoList;
        _desktop = desktop;
        _auth = auth;
        _viewAs = viewAs;
        _now = now;
        _connection = connection;

        _toDoList.VisitsRead += Look;
        // Signing out, or starting or stopping viewing as somebody else, re-arms the telling.
        _auth.Cleared += OnSittingChanged;
        _viewAs.Changed += OnSittingChanged;

        // The public constructor passes one minute here. A null turn, or the NoDesktopAlerts
        // desktop, starts no timer, so Look then runs only on VisitsRead.
        if (turn is { } every && desktop is not NoDesktopAlerts)
        {
            var token = _stop.Token;
            _ = Task.Run(async () =>
            {
                using var timer = new PeriodicTimer(every);
                // Dispose cancels the token, which ends this loop and the task.
                while (!token.IsCancellationRequested && await timer.WaitForNextTickAsync(token).ConfigureAwait(false))
                    if (_connection?.PausesPolls != true) Look();
            }, token);
        }
    }

    /// <summary>Tell about what is due right now. Safe to call off the UI thread.</summary>
    public void Look()
    {
        // While viewing as somebody else nothing is shown or withdrawn, and the told record stays
        // as it is.
        if (_viewAs.IsActive) return;

        List<DesktopAlert> due;
        List<string> resolved;
        // The desktop calls below run outside the lock, so a slow Show or Withdraw never holds up
        // another Look.
        lock (_told) (due, resolved) = DesktopAttendanceRules.Due(_toDoList.Visits, _told, _now());
        foreach (var k in resolved) _desktop.Withdraw(k);
        foreach (var a in due) _desktop.Show(a);
    }

    private void OnSittingChanged()
    {
        lock (_told) _told.Clear();
        _desktop.Clear();
    }

    public void Dispose()
    {
        _stop.Cancel();
        _stop.Dispose();
        _toDoList.VisitsRead -= Look;
        _auth.Cleared -= OnSittingChanged;
        _viewAs.Changed -= OnSittingChanged;
    }
}
