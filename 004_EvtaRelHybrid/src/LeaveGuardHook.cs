using System.Windows;
using EvtaRel.UI.Services;
using Microsoft.Extensions.DependencyInjection;

namespace EvtaRel.Hybrid;

/// <summary>Refers a host window's closing to its web view's leave guard.</summary>
internal static class LeaveGuardHook
{
    public static void Attach<TWindow>(TWindow window, HybridWebView host)
        where TWindow : Window, IWindowHost
    {
        var released = false;
        window.Closing += (_, e) =>
        {
            // A close already cancelled by someone else, or one the guard has released, goes ahead
            // without asking again.
            if (e.Cancel || released || host.Services?.GetService<LeaveGuard>() is not { } guard) return;
            // Hold returns true when it is holding the close open; the callback runs later once
            // leaving is allowed.
            if (guard.Hold(window, () =>
            {
                released = true;
                // The next turn, not this handler: a window cannot be closed from inside its own
                // Closing handler.
                window.Dispatcher.BeginInvoke(window.Close);
            }))
                e.Cancel = true;
        };
    }
}
