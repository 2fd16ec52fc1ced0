using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments.Availability;

/// <summary>
/// The request form's two small behaviours, both plain HTML underneath so
/// that neither a missing script nor a lost connection costs the form.
/// </summary>
internal sealed class AvailabilityScript(IJSRuntime js) : IAsyncDisposable
{
    const string Path = "./_content/EvtaRel.UI/roster-blocks.js";
    IJSObjectReference? _module, _hold, _radios;

    public async Task AttachAsync(ElementReference panel)
    {
        try
        {
            // A failed import leaves the module null, so the next attach tries again.
            _module ??= await js.InvokeAsync<IJSObjectReference>("import", Path);
            if (_module is null) return;
            // Held, so the Escape goes to the panel's own cancel before the
            // drawer behind it can read it as a bare Escape and close the lot.
            _hold ??= await _module.InvokeAsync<IJSObjectReference>("holdTab", panel);
            _radios ??= await _module.InvokeAsync<IJSObjectReference>("radioGroups", panel);
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// Moves the keyboard to the target option once it exists. Every close
    /// focuses, so closing never strands it on a control that is gone;
    /// each option names itself, first wins.
    /// </summary>
    public async Task FocusAfterAsync(ElementReference panel, IReadOnlyList<string> selectors)
    {
        // Before a successful attach this does nothing, so focus stays wherever the browser left
        // it.
        try { if (_module is not null) await _module.InvokeVoidAsync("focusAfter", panel, selectors); }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            // Each handle drops its page listeners before its reference is released, and the
            // module goes last because both handles came from it.
            foreach (var handle in new[] { _hold, _radios })
                if (handle is not null) { await handle.InvokeVoidAsync("dispose"); await handle.DisposeAsync(); }
            if (_module is not null) await _module.DisposeAsync();
        }
        catch (JSException) { } // a dead circuit has nothing left to release
        catch (JSDisconnectedException) { }
    }
}
