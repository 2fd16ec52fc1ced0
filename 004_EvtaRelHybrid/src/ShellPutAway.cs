using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace EvtaRel.Hybrid;

/// <summary>
/// Keeps the shell out of sight, rather than closed, while another window is still showing, and
/// lets it go once none is.
/// </summary>
internal static class ShellPutAway
{
    /// <summary>The shell is put away instead of closed while another window is showing.</summary>
    public static bool PutsAwayOnClose(bool otherWindowShowing) => otherWindowShowing;

    /// <summary>
    /// What a bring-forward lands on: the shell when it is the one up, a put-away shell when it is
    /// open but hidden, another showing window when the shell is not open.
    /// </summary>
    public static ForwardChoice WhatComesForward(bool shellOpen, bool shellShowing, bool otherWindowShowing)
    {
        if (shellOpen && shellShowing)
        {
            return ForwardChoice.Shell;
        }

        if (!shellOpen)
        {
            return otherWindowShowing ? ForwardChoice.OtherWindow : ForwardChoice.Nothing;
        }

        return ForwardChoice.ShellPutAway;
    }

    /// <summary>
    /// The rule <see cref="LetGoWhenAlone(Window?, IReadOnlyCollection{Window})"/> runs: an open
    /// shell that is hidden, with no other window showing, is let go.
    /// </summary>
    public static bool LetsGo(bool shellOpen, bool shellShowing, bool otherWindowShowing)
        => shellOpen && !shellShowing && !otherWindowShowing;

    /// <summary>
    /// Runs when the shell is closing: while another window is still showing, the close is
    /// cancelled and the shell is hidden instead. A close already cancelled is left alone.
    /// </summary>
    public static void Closing(Window shell, CancelEventArgs e, IReadOnlyCollection<Window> open)
    {
        // A handler that already cancelled is left alone, and the shell closes normally once no
        // other window is showing.
        if (e.Cancel || !PutsAwayOnClose(OtherShowing(shell, open)))
        {
            return;
        }

        e.Cancel = true;
        shell.Hide();
    }

    /// <summary>
    /// Where the next bring-forward lands: <see cref="WhatComesForward"/> made concrete. A put-away
    /// shell is shown again first.
    /// </summary>
    public static Window? BringForward(Window? shell, IReadOnlyCollection<Window> open)
    {
        var shellOpen = shell is not null && open.Contains(shell);
        // The IsVisible test is guarded by shellOpen, so a shell that is null or not in open is
        // never dereferenced.
        switch (WhatComesForward(shellOpen, shellOpen && shell!.IsVisible, OtherShowing(shell, open)))
        {
            case ForwardChoice.Shell:
                return shell;
            case ForwardChoice.ShellPutAway:
                // Shown before it is returned, since activating a hidden window would not bring it
                // up.
                shell!.Show();
                return shell;
            case ForwardChoice.OtherWindow:
                // With the shell not open, the first visible other window is taken; OtherWindow is
                // chosen only when one exists.
                return open.First(w => w != shell && w.IsVisible);
            default:
                return null;
        }
    }

    /// <summary>Shows the shell again when it is open but hidden.</summary>
    public static void ShowAgain(Window? shell, IReadOnlyCollection<Window> open)
    {
        var shellOpen = shell is not null && open.Contains(shell);
        if (shellOpen && !shell!.IsVisible)
        {
            shell.Show();
        }
    }

    /// <summary>Closes a hidden shell once no other window is showing.</summary>
    public static void LetGoWhenAlone(Window? shell, IReadOnlyCollection<Window> open)
    {
        var shellOpen = shell is not null && open.Contains(shell);

        if (LetsGo(shellOpen, shellOpen && shell!.IsVisible, OtherShowing(shell, open)))
        {
            shell!.Close();
        }
    }

    /// <summary>Shows the current application's shell again when it was put away.</summary>
    public static void ShowAgain()
    {
        var app = Application.Current;
        if (app is not null)
        {
            ShowAgain(app.MainWindow, Open(app));
        }
    }

    /// <summary>
    /// Posted to the dispatcher so a closing window's own bookkeeping has run first; nothing is
    /// done once shutdown has started.
    /// </summary>
    public static void LetGoWhenAlone()
    {
        var app = Application.Current;
        if (app is null || app.Dispatcher.HasShutdownStarted)
        {
            return;
        }

        // Work at Normal priority runs after the Closed handler that posted it, so the closed
        // window has left Application.Windows by then.
        app.Dispatcher.InvokeAsync(() =>
        {
            // Checked again, because shutdown may begin between posting and running.
            if (!app.Dispatcher.HasShutdownStarted)
            {
                LetGoWhenAlone(app.MainWindow, Open(app));
            }
        });
    }

    public static IReadOnlyCollection<Window> Open(Application app)
    {
        var open = new List<Window>();
        // The copy is taken so later changes to Application.Windows do not alter what the rules
        // see.
        open.AddRange(app.Windows.OfType<Window>());
        return [.. open];
    }

    private static bool OtherShowing(Window? shell, IReadOnlyCollection<Window> open)
        => open.Any(w => w != shell && w.IsVisible);
}

public enum ForwardChoice
{
    Nothing,
    Shell,
    ShellPutAway,
    OtherWindow,
}
