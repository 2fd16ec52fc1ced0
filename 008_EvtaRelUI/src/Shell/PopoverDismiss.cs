using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Shell;

/// <summary>
/// Lets a popover be put away from outside itself. While the popover is out,
/// a watch in the shell's script module reports presses elsewhere in the
/// document, and this class then calls the owner's dismiss callback.
/// </summary>
public sealed class PopoverDismiss : IAsyncDisposable
{
    private const string Module = "./_content/EvtaRel.UI/shell.js";

    private readonly IJSRuntime js;
    private readonly Func<Task> onDismiss;
    private IJSObjectReference? _module;
    private DotNetObjectReference<PopoverDismiss>? _self;
    private bool _open;
    private ElementReference _menu;
    private ElementReference _trigger;
    private int _closes;
    private IJSObjectReference? _watch;
    private int? _watchFor;
    private Task _sync;
    private bool _disposed;

    public PopoverDismiss(IJSRuntime js, Func<Task> onDismiss)
    {
        this.js = js;
        this.onDismiss = onDismiss;
        _sync = Task.CompletedTask;
    }

    /// <summary>
    /// Says whether the popover should be out and, while it is, which elements
    /// belong to it. Notices are latest-value with a single worker. While a
    /// run is still in flight, a new call only records the wanted state, and
    /// the running worker converges on it.
    /// </summary>
    public Task SyncAsync(bool open, ElementReference menu = default, ElementReference trigger = default)
    {
        if (_disposed)
            return Task.CompletedTask;
        // The latest wish is always recorded here, even when a run is in flight, because the
        // running worker reads these fields on each pass.
        _open = open;
        if (open)
        {
            _menu = menu;
            _trigger = trigger;
        }
        else
        {
            // Counting closes lets a close followed by a reopen, seen between two passes, still
            // replace a watch that was installed for older elements.
            _closes++;
        }

        // Callers share the in-flight task, so they wait for the run that will take in their
        // state, and there is never more than one worker.
        if (!_sync.IsCompleted)
            return _sync;
        _sync = ConvergeAsync();
        return _sync;
    }

    /// <summary>Called from the module for a press; dismisses with the reason
    /// "press".</summary>
    [JSInvokable]
    public Task Invoke() => Dismiss("press");

    /// <summary>Called from the module with the reason the popover should go.
    /// Does nothing while the popover is not out or after dispose. Records
    /// whether the reason was Escape in <see cref="ByEscape"/>.</summary>
    [JSInvokable]
    public Task Dismiss(string reason)
    {
        // A press that arrives after close or dispose is dropped, so the owner's callback only
        // runs while the popover is out.
        if (!_open || _disposed)
            return Task.CompletedTask;
        ByEscape = string.Equals(reason, "escape", StringComparison.Ordinal);
        return onDismiss();
    }

    /// <summary>Whether the last put-away was by Escape.</summary>
    public bool ByEscape { get; private set; }

    /// <summary>Asks the module to put focus back after a dismissal. It does
    /// nothing after dispose.</summary>
    public async Task FocusBackAsync(ElementReference trigger, ElementReference menu)
    {
        if (_disposed)
            return;
        try
        {
            _module ??= await js.InvokeAsync<IJSObjectReference>("import", Module);
            await _module.InvokeVoidAsync("focusBack", trigger, menu, ByEscape);
        }
        catch (JSException)
        {
        }
        catch (JSDisconnectedException)
        {
        }
    }

    private async Task ConvergeAsync()
    {
        while (true)
        {
            // Dispose counts as closed, so a worker in flight releases the watch and then the
            // references itself.
            var open = _open && !_disposed;

            if (_watchFor is { } watchedFor)
            {
                // A watch is kept only while the popover is open and no close has happened since
                // the watch went in.
                if (!open || watchedFor != _closes)
                {
                    await ReleaseWatchAsync();
                    // Looping back after each await picks up any state that changed while it ran.
                    continue;
                }
            }

            if (!open)
            {
                break;
            }

            if (_watchFor is not null)
            {
                break;
            }

            await InstallAsync();
        }

        if (_disposed)
        {
            await ReleaseReferencesAsync();
        }
    }

    private async Task InstallAsync()
    {
        // The close count and the elements are taken before the awaits, so a later change is seen
        // as stale on the next pass.
        _watchFor = _closes;
        var menu = _menu;
        var trigger = _trigger;
        try
        {
            _module ??= await js.InvokeAsync<IJSObjectReference>("import", Module);
            _self ??= DotNetObjectReference.Create(this);
            // A failed install leaves _watchFor set with no watch, so the loop ends rather than
            // retrying until the next close.
            _watch = await _module.InvokeAsync<IJSObjectReference>("watchPopover", menu, trigger, _self);
        }
        catch (JSException)
        {
        }
        catch (JSDisconnectedException)
        {
        }
    }

    private async Task ReleaseWatchAsync()
    {
        var watch = _watch;
        // The fields are cleared before the await, so a reentrant pass never releases the same
        // watch twice.
        _watch = null;
        _watchFor = null;
        if (watch is null)
            return;
        try
        {
            await watch.InvokeVoidAsync("dispose");
            await watch.DisposeAsync();
        }
        catch (JSException)
        {
        }
        catch (JSDisconnectedException)
        {
        }
    }

    private async Task ReleaseReferencesAsync()
    {
        _self?.Dispose();
        _self = null;
        var module = _module;
        _module = null;
        if (module is null)
            return;
        try
        {
            await module.DisposeAsync();
        }
        catch (JSException)
        {
        }
        catch (JSDisconnectedException)
        {
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        // With a worker still running, release is left to that worker, which sees _disposed on its
        // next pass.
        if (!_sync.IsCompleted)
        {
            return;
        }

        await ReleaseWatchAsync();
        await ReleaseReferencesAsync();
    }
}
