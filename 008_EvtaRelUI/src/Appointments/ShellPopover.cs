using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using EvtaRel.UI.Shell;

namespace EvtaRel.UI.Appointments;

/// An anchored popover of the Appointments shell. Escape and outside-click dismissal go through the shared Shell.PopoverDismiss.
public sealed class ShellPopover : IAsyncDisposable
{
    private const string Module = "./_content/EvtaRel.UI/roster-shell.js";

    private readonly IJSRuntime _js;
    private readonly PopoverDismiss _dismiss;
    private IJSObjectReference? _module;
    private ElementReference _menu;
    private ElementReference _trigger;

    // Serialises open/close syncs, so an exception in one sync does not stop the later ones.
    private Task _sync = Task.CompletedTask;

    public ShellPopover(IJSRuntime js, Func<Task> close, Func<Func<Task>, Task> dispatch)
    {
        _js = js;
        // A dismissal runs through dispatch, so the close and the focus return run together on the
        // caller's side. Focus moves back only after close has finished.
        _dismiss = new PopoverDismiss(js, () => dispatch(async () => { await close(); await FocusBackAsync(); }));
    }

    /// Keeps the popover open or closed to match the razor branch. Call this, not close() from markup, so the handlers can never disagree with the shown popover.
    public Task SyncAsync(bool open, ElementReference menu, ElementReference trigger)
    {
        // FocusBackAsync reads these fields later, so they must hold the elements of the latest
        // render.
        _menu = menu;
        _trigger = trigger;
        // Each call chains onto the previous sync, so toggles reach PopoverDismiss in call order
        // even when the caller does not await. The stored task is the newest one, and it is the
        // one DisposeAsync waits on.
        return _sync = AfterAsync(_sync, () => _dismiss.SyncAsync(open, menu, trigger));
    }

    // A failed toggle is one failed toggle; the next must still run.
    private static async Task AfterAsync(Task before, Func<Task> next)
    {
        try { await before; } catch (Exception) { }
        await next();
    }

    // Hands focus back to the trigger when the popover is dismissed. Only on dismiss: on open, focus belongs in the menu.
    private async Task FocusBackAsync()
    {
        try
        {
            // The module is imported on the first dismissal only and reused after that.
            _module ??= await _js.InvokeAsync<IJSObjectReference>("import", Module);
            await _module.InvokeVoidAsync("focusBack", _trigger, _menu);
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }    // circuit torn down between dispatch and delivery
    }

    public async ValueTask DisposeAsync()
    {
        // Pending syncs finish before the dismiss handlers are disposed. A failed sync must not
        // stop the cleanup.
        try { await _sync; } catch (Exception) { }
        await _dismiss.DisposeAsync();
        try { if (_module is not null) await _module.DisposeAsync(); }
        catch (Exception e) when (e is JSDisconnectedException or JSException) { }
    }
}
