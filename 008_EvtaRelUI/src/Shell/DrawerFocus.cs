using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Shell;

/// <summary>
/// The drawer's keyboard trap, per shell. The trap itself lives in
/// shell.js; this owns the module handle and tells it when the drawer
/// opens or closes.
///
/// The import is lazy: the module is loaded on the first change of the
/// drawer's state, not when the shell is created.
/// </summary>
public sealed class DrawerFocus(IJSRuntime js) : IAsyncDisposable
{
    private const string Module = "./_content/EvtaRel.UI/shell.js";

    private IJSObjectReference? _module;
    private bool _open;
    private bool _disposed;

    public async Task SyncAsync(bool open, ElementReference panel)
    {
        // Repeating the current state sends nothing, so each open or close reaches shell.js once.
        if (_disposed || open == _open)
            return;

        // The state is recorded before the call, so a failed call is not retried on the next sync
        // with the same state.
        _open = open;
        try
        {
            // The module is imported only once; a failed import leaves it null so a later change
            // tries again.
            _module ??= await js.InvokeAsync<IJSObjectReference>("import", Module);
            await _module.InvokeVoidAsync(open ? "drawerOpened" : "drawerClosed", panel);
        }
        catch (JSException) { }          // shell.js not loaded yet — no trap needed
        catch (JSDisconnectedException) { }    // page leaving mid-call
        catch (TaskCanceledException) { }      // the client went away with the call in flight
        catch (InvalidOperationException) { }  // circuit gone
    }

    public async ValueTask DisposeAsync()
    {
        // A call resolving after this must not touch a torn-down shell.
        _disposed = true;
        try
        {
            if (_module is not null)
                await _module.DisposeAsync();
        }
        catch (JSDisconnectedException) { }   // the circuit left before the module was released
        catch (JSException) { }
    }
}
