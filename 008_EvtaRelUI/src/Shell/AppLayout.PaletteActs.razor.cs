/*
 * Maps a command-palette key to the matching layout action and awaits the asynchronous ones.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Shell;

public partial class AppLayout : LayoutComponentBase, IAsyncDisposable
{
    private async Task ActFromPalette(string key)
    {
        // Keys matching no case are ignored, and the method completes without effect.
        switch (key)
        {
            case "act:viewas":
                OpenViewAsPicker(null);
                break;
            case "act:viewas-stop":
                await ViewAs.StopAsync();
                break;
            case "lock":
                LockNow();
                break;
            case "sheet":
                // The null-conditional call makes this key do nothing while _shortcuts is null.
                _shortcuts?.Toggle();
                break;
            case "feedback":
                await OpenFeedbackAsync(null);
                break;
            case "help":
                OpenHelp();
                break;
        }
    }
}
