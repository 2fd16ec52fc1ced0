using Microsoft.JSInterop;

namespace EvtaRel.UI.Shell;

/// <summary>
///   Notes what had focus before a drawer, dialogue or full-screen page opened,
///   and hands focus back to it when that closes.
/// </summary>
/// <remarks>
///   The script module is imported on first use and kept; the note is held
///   there under this opener's own key.  Failures on the script side, or a
///   lost connection, are swallowed.
/// </remarks>
public sealed class SurfaceOpener : IAsyncDisposable
{
    private IJSRuntime _js;
    private const string Module = "./_content/EvtaRel.UI/shell.js";
    /// <summary>
    /// A fresh key for each opener keeps two open surfaces from overwriting each other's note of
    /// where focus was.
    /// </summary>
    private readonly string _key = "surface-" + Guid.NewGuid().ToString("N");
    private IJSObjectReference? _module;

    public SurfaceOpener(IJSRuntime js) => _js = js;

    public async Task OpenedAsync()
    {
        try
        {
            // If the import throws, _module stays null and the next call tries again.
            _module ??= await _js.InvokeAsync<IJSObjectReference>("import", Module);
            await _module.InvokeVoidAsync("noteOpener", _key);
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
        catch (InvalidOperationException) { }
    }

    /// <summary>
    /// The fallbacks are passed to the script as they are. An empty array is allowed.
    /// </summary>
    public async Task ClosedAsync(params string[] fallbacks)
    {
        try
        {
            _module ??= await _js.InvokeAsync<IJSObjectReference>("import", Module);
            // The cast sends the array as one argument instead of spreading it across the params.
            await _module.InvokeVoidAsync("returnOpener", _key, (object)fallbacks);
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
        catch (InvalidOperationException) { }
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            // There is nothing to release when the module was never imported.
            if (_module is not null) await _module.DisposeAsync();
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }
}
