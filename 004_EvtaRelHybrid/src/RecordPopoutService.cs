using System.Windows;
using EvtaRel.UI.Services;

namespace EvtaRel.Hybrid;

/// <summary>
/// Opens a record in its own window rather than into the shell. One window per
/// record: asking for a record already open brings that window forward instead of a second
/// copy appearing, which would mean two sets of its own state to reconcile.
/// </summary>
public sealed class RecordPopoutService : IRecordPopout
{
    private readonly RecordPopoutHub _hub;
    /// <summary>
    /// Records and pages are tracked apart, keyed by record key and by route or grid key
    /// respectively.
    /// </summary>
    private readonly Dictionary<string, RecordWindow> _windows = new();
    private readonly Dictionary<string, PageWindow> _pages = new();

    public RecordPopoutService(RecordPopoutHub hub, AuthFlow auth, EvtaRel.UI.Services.ViewAs.ViewAsState viewAs)
    {
        _hub = hub;

        // Signing out closes every window; otherwise they would stay open on the previous
        // identity's data.
        auth.Cleared += CloseAll;

        // Viewing as someone else closes the windows too, on the UI thread.
        viewAs.Changed += () => Application.Current?.Dispatcher.BeginInvoke(CloseAll);
    }

    public bool CanPopOut => true;

    /// <summary>
    /// Opens the record in its own window, or brings forward the one already open for it.
    /// </summary>
    public void Open(RecordHandle handle)
    {
        // A window is found here only while open; its Closed handler removes the entry.
        if (_windows.TryGetValue(handle.Key, out var existing))
        {
            // Activate alone does not restore a minimised window, so it is restored first.
            if (existing.WindowState == WindowState.Minimized)
            {
                existing.WindowState = WindowState.Normal;
            }

            existing.Activate();

            // Asking again is how someone gets back what they changed without closing first.
            _hub.RaiseReopened(handle);
            return;
        }

        var window = new RecordWindow(handle)
        {
            Owner = null,
        };

        // The entry goes when the window closes by any path, so a later Open creates a fresh
        // window.
        window.Closed += (_, _) =>
        {
            _windows.Remove(handle.Key);
            // Closing the last pop-out may be what lets a hidden shell close too.
            ShellPutAway.LetGoWhenAlone();
        };

        _windows[handle.Key] = window;
        window.Show();
        window.Activate();
    }

    /// <summary>
    /// One step back into the shell rather than two. The work continues on the record page,
    /// the window itself does not.
    /// </summary>
    public void DockBack(RecordHandle handle)
    {
        // The shell is shown before the pop-out closes, so its Closed handler does not find the
        // shell alone and hidden and close it.
        ShellPutAway.ShowAgain();

        // Removing the entry before Close makes the Closed handler's own Remove a no-op.
        if (_windows.Remove(handle.Key, out var window))
        {
            window.Close();
        }

        // The shell is asked to show the record after the window is gone, so there are never two
        // copies at once.
        _hub.RequestDock(handle);

        // The shell is what comes back, so it is the window activated.
        var shell = Application.Current.MainWindow;
        shell?.Activate();
    }

    /// <summary>
    /// The route is the key: asking again brings that one forward instead of opening a second copy.
    /// </summary>
    public void OpenPage(string route, string title)
    {
        if (_pages.TryGetValue(route, out var existing))
        {
            if (existing.WindowState == WindowState.Minimized)
            {
                existing.WindowState = WindowState.Normal;
            }

            existing.Activate();
            return;
        }

        // The dock callback captures the route, so docking from inside the window returns to the
        // same page.
        var window = new PageWindow(route, title, () => DockPage(route));

        window.Closed += (_, _) =>
        {
            _pages.Remove(route);
            ShellPutAway.LetGoWhenAlone();
        };

        _pages[route] = window;
        window.Show();
        window.Activate();
    }

    public void DockPage(string route)
    {
        ShellPutAway.ShowAgain();

        if (_pages.Remove(route, out var window))
        {
            window.Close();
        }

        _hub.RequestNavigate(route);
        Application.Current.MainWindow?.Activate();
    }

    public void OpenGrid(string route, string title, string grid, int ordinal, string? tab = null, int width = 0)
    {
        // Keyed by route, tab, grid and ordinal, so asking again for the same grid brings its
        // window forward.
        var key = $"{route}#grid:{tab}:{grid}:{ordinal}";
        if (_pages.TryGetValue(key, out var existing))
        {
            if (existing.WindowState == WindowState.Minimized)
            {
                existing.WindowState = WindowState.Normal;
            }

            existing.Activate();
            return;
        }

        var window = new PageWindow(route, title, () => DockGrid(key, route), grid, ordinal, tab, width);
        window.Closed += (_, _) =>
        {
            _pages.Remove(key);

            // The shell refreshes once a grid window has closed.
            _hub.RequestRefresh();
            ShellPutAway.LetGoWhenAlone();
        };

        _pages[key] = window;
        window.Show();
        window.Activate();
    }

    private void DockGrid(string key, string route)
    {
        // Same order as DockPage: the shell is shown before the grid window closes.
        ShellPutAway.ShowAgain();

        if (_pages.Remove(key, out var window))
        {
            window.Close();
        }

        _hub.RequestNavigate(route);
        Application.Current.MainWindow?.Activate();
    }

    public void ShowMain()
    {
        ShellPutAway.ShowAgain();

        var shell = Application.Current.MainWindow;
        if (shell is null)
        {
            return;
        }

        if (shell.WindowState == WindowState.Minimized)
        {
            shell.WindowState = WindowState.Normal;
        }

        shell.Activate();
    }

    private void CloseAll()
    {
        // ToList takes a copy, since each Close runs a handler that removes from the dictionary
        // being walked.
        foreach (var window in _windows.Values.ToList())
        {
            window.Close();
        }

        // The entries are already gone through the Closed handlers; Clear also covers any window
        // that cancelled its close.
        _windows.Clear();

        foreach (var window in _pages.Values.ToList())
        {
            window.Close();
        }

        _pages.Clear();
    }
}
