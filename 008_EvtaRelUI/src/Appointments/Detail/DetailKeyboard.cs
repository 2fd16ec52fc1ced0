using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
namespace EvtaRel.UI.Appointments.Detail;
/// <summary>Asks whether a clicked control may keep the keyboard. One call, a
/// yes or a no - the wherewithal of DOM queries stays in the module beside <c>rfScroll</c> rather
/// than spreading into the table.</summary>
/// <remarks>Lazy: the module is imported on the first question.</remarks>
public sealed class DetailKeyboard(IJSRuntime js) : IAsyncDisposable
{
    private const string Module = "./_content/EvtaRel.UI/roster-detail.js";

    private IJSObjectReference? _module;
    private bool _disposed;

    /// <summary>True when the pressed control is landable, or when the module could not answer;
    /// false once disposed, disconnected or cancelled.</summary>
    public async Task<bool> LandableAsync(ElementReference? pressed)
    {
        if (_disposed)
        {
            return false;
        }

        try
        {
            // The import is tried again on later calls while the cached module is still null, for
            // example after a failed import.
            _module ??= await js.InvokeAsync<IJSObjectReference>("import", Module);
            return _module is null || await _module.InvokeAsync<bool>("landable", pressed);
        }
        catch (JSException)
        {
            // A script error answers yes, so a broken module never holds the keyboard back from a
            // control.
            return true;
        }
        catch (JSDisconnectedException)
        {
            // Once the circuit is gone there is no browser left to hand focus to, so the answer is
            // no.
            return false;
        }
        catch (TaskCanceledException)
        {
            return false;
        }
        catch (InvalidOperationException)
        {
            // unrendered pre-render
            return true;
        }
    }

    public async ValueTask DisposeAsync()
    {
        // The flag is set before the await, so a question arriving during disposal answers false
        // and does not import the module again.
        _disposed = true;
        try
        {
            if (_module is not null)
            {
                await _module.DisposeAsync();
            }
        }
        catch (Exception ex) when (ex is JSDisconnectedException or JSException)
        {
        }
    }
}
