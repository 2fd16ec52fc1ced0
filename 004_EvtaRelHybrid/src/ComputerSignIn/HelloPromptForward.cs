using System.Runtime.InteropServices;
using System.Text;

using EvtaRel.Hybrid.OfflineSignIn;

namespace EvtaRel.Hybrid.ComputerSignIn;

/// <summary>
/// Brings the Windows Hello dialog to the front.
///
/// <c>EnumWindows</c> lists the top-level windows until one of the dialog's class shows up
/// that was not there before; that one is brought forward. If none comes, the search ends at
/// its limit and the dialog is left as Windows shows it.
/// </summary>
internal sealed class HelloPromptForward : IDisposable
{
    /// <summary>The class every Windows Hello dialog is made with.</summary>
    internal const string PromptClass = "Credential Dialog Xaml Host";

    /// <summary>A permission: any program may bring a window forward afterwards.</summary>
    private const int AnyProcess = -1;

    private delegate bool EnumWindowsProc(IntPtr window, IntPtr state);

    [DllImport("user32.dll")]
    private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr state);

    [DllImport("user32.dll")]
    private static extern bool IsWindowVisible(IntPtr window);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetClassName(IntPtr window, StringBuilder name, int size);

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr window);

    [DllImport("user32.dll")]
    private static extern bool AllowSetForegroundWindow(int processId);

    /// <summary>How often the windows standing are looked at again.</summary>
    private static readonly TimeSpan Every = TimeSpan.FromMilliseconds(100);

    /// <summary>
    /// Where to stop looking if the dialog never comes, so the scan's cost ends rather than
    /// going on until the app does.
    /// </summary>
    private static readonly TimeSpan Limit = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Cancelled by Dispose, which ends the scan as soon as the sign or creation returns.
    /// </summary>
    private readonly CancellationTokenSource _stop = new();

    private HelloPromptForward()
    {
        // The prompts shown now are noted, so only a new one is brought forward.
        HashSet<IntPtr> before = Prompts();
        // Runs apart from the caller, so the sign or creation that raises the dialog isn't held up
        // by the scan.
        _ = Task.Run(() => LookAsync(before, _stop.Token));
    }

    /// <summary>
    /// Starts forwarding the one dialog the next sign or creation shows.
    /// </summary>
    /// <remarks>
    /// Remember to <see cref="IDisposable.Dispose">dispose</see>.
    /// </remarks>
    public static HelloPromptForward Start()
    {
        // Called before the dialog exists, so the process that shows it may take the foreground
        // from this one.
        AllowSetForegroundWindow(AnyProcess);
        return new HelloPromptForward();
    }

    /// <summary>
    /// Wait for any prompt to appear.
    /// </summary>
    /// <param name="before">The prompts that existed at the start.</param>
    /// <param name="stop">The cancellation token.</param>
    private static async Task LookAsync(HashSet<IntPtr> before,
        CancellationToken stop)
    {
        // A 15 s limit at 100 ms steps is about 150 scans at most.
        DateTime until = DateTime.UtcNow + Limit;
        try
        {
            while (DateTime.UtcNow < until && !stop.IsCancellationRequested)
            {
                foreach (IntPtr window in Prompts())
                {
                    // Only a dialog that was not already there is this window.
                    if (before.Contains(window))
                    {
                        continue;
                    }

                    // Only the first new dialog is brought forward; the scan then ends, so a later
                    // one is left where Windows puts it.
                    SetForegroundWindow(window);
                    return;
                }

                // Passing the token ends the wait at once on Dispose, through the cancellation
                // caught below.
                await Task.Delay(Every, stop);
            }
        }
        catch (OperationCanceledException)
        {
            // The sign-in returned, or the prompt was forwarded or abandoned. Nothing waiting.
        }
    }

    /// <summary>The visible Windows Hello dialogs shown now, as a set to compare by.</summary>
    private static HashSet<IntPtr> Prompts()
    {
        HashSet<IntPtr> found = [];
        // 64 characters is more than the dialog class name needs; a longer name is cut and can't
        // match it.
        var name = new StringBuilder(64);
        EnumWindows(NotePromptIfVisible, IntPtr.Zero);
        return found;

        bool NotePromptIfVisible(IntPtr window, IntPtr _)
        {
            name.Clear();
            if (IsWindowVisible(window)
                && GetClassName(window, name, name.Capacity) > 0
                && name.ToString() == PromptClass)
            {
                found.Add(window);
            }

            // True keeps EnumWindows going, so every top-level window is looked at.
            return true;
        }
    }

    public void Dispose()
    {
        _stop.Cancel();
    }
}
