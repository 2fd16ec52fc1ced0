using EvtaRel.UI.Services.Connectivity;
using Microsoft.Win32;

namespace EvtaRel.Hybrid;

/// <summary>
/// Turns the machine going to sleep into an event the app can answer, and its coming back into another.
/// </summary>
/// <remarks>
/// Process scope. The subscription is static because <c>SystemEvents</c> is, and a sleep is about the machine and never
/// about a window — a second window would answer it twice.
/// </remarks>
public static class SleepNotice
{
    private static int _started;

    public static void Start(IConnectionState? connection)
    {
        // Only the first Start with a connection subscribes. A null connection returns before the
        // flag is set, so a later call can still subscribe.
        if (connection is null || Interlocked.Exchange(ref _started, 1) == 1) return;

        SystemEvents.PowerModeChanged += (_, e) =>
        {
            try
            {
                // Other power modes, such as a battery status change, are ignored.
                if (e.Mode == PowerModes.Suspend) connection.Asleep();
                else if (e.Mode == PowerModes.Resume) connection.Awake();
            }
            catch { /* a power notice must never become a crash of its own */ }
        };
    }
}
