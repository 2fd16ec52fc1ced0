using System;
using System.Threading.Tasks;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments.CoverTab;

/// Sends the reader to the thing that just appeared — or stays put.
internal sealed class CoverFocus(IJSRuntime js) : IAsyncDisposable
{
    private IJSObjectReference? _module;

    /// The first id in <paramref name="ids"/> that is on the page; the list is a
    /// preference, not a requirement. <paramref name="onlyIfLost"/> leaves focus where a
    /// reader working by keyboard put it.
    public async Task FirstAsync(bool onlyIfLost, params string[] ids)
    {
        try
        {
            // The module is imported once and reused by later calls.
            _module ??= await js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster-cover.js");
            await _module.InvokeVoidAsync("focusFirst", ids, onlyIfLost);
        }
        catch (JSException) { }             // the element went, or the page did
        catch (JSDisconnectedException) { } // and the same again on the way out
    }

    public async ValueTask DisposeAsync()
    {
        // Nothing to release if no focus was ever asked for.
        if (_module is null) return;
        try { await _module.DisposeAsync(); }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
    }
}
