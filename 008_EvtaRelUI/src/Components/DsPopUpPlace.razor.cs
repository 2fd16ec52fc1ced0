using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components;

/// <summary>
/// The host pop-ups are placed in.
///
/// <para>
/// It renders one div that carries the place the pop-ups gather at, an optional
/// place for a pop-up that stands alone, and the rail direction, and hands that
/// div to shell.js, whose <c>liftPopUps</c> keeps it lifted until the component
/// is disposed.
/// </para>
/// </summary>
public class DsPopUpPlace : ComponentBase, IAsyncDisposable
{
    /// <summary>The host element handed to the script.</summary>
    private ElementReference _place;

    /// <summary>The imported shell.js module.</summary>
    private IJSObjectReference? _module;

    /// <summary>The live hold <c>liftPopUps</c> returns; disposed with the component.</summary>
    private IJSObjectReference? _lift;

    /// <summary>
    /// IJSRuntime is looked up rather than injected so the component still renders where no JS
    /// runtime is registered.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = default!;

    /// <summary>
    /// The place the pop-ups gather at, resolved through
    /// <see cref="PopUpPlaces"/> with <c>bottom-centre</c> as the default.
    /// </summary>
    [Parameter] public string? At { get; set; }

    /// <summary>The rail direction, written to <c>data-rail</c>.</summary>
    [Parameter] public string? Rail { get; set; }

    /// <summary>
    /// The place for a pop-up that stands alone; used only when it names a
    /// known place other than the one <see cref="At"/> resolves to.
    /// </summary>
    [Parameter] public string? AloneAt { get; set; }

    /// <summary>The pop-ups.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ds-popups");
        // At and AlonePlace resolve with the same default, so the comparison in AlonePlace matches
        // what data-at shows.
        builder.AddAttribute(2, "data-at", PopUpPlaces.Key(At, "bottom-centre"));
        builder.AddAttribute(3, "data-alone-at", AlonePlace);
        builder.AddAttribute(4, "data-rail", Rail);
        // The reference is only valid after render, which is why the script is called from
        // OnAfterRenderAsync.
        builder.AddElementReferenceCapture(5, element => _place = element);
        builder.AddContent(6, ChildContent);
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only the first render lifts the host; later renders reuse the same element and hold.
        if (!firstRender || Services.GetService(typeof(IJSRuntime)) is not IJSRuntime js)
            return;

        try
        {
            _module = await js.InvokeAsync<IJSObjectReference>(
                "import", "./_content/EvtaRel.UI/shell.js");
            // If the import succeeds and this call fails, _module is still set and is released on
            // disposal.
            _lift = await _module.InvokeAsync<IJSObjectReference>(
                "liftPopUps", _place);
        }
        catch (JSDisconnectedException)
        {
            // The circuit went away before JS connected; nothing to lift.
        }
        catch (TaskCanceledException)
        {
            // The circuit was torn down while the script was loading.
        }
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            // The hold is told to dispose in script before its reference is released; the other
            // order would leave nothing to call.
            if (_lift is not null)
            {
                await _lift.InvokeVoidAsync("dispose");
                await _lift.DisposeAsync();
            }

            // The module goes last because the hold came from it.
            if (_module is not null)
                await _module.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
        }
        catch (JSException)
        {
            // The module is already gone with the page.
        }
        catch (TaskCanceledException)
        {
            // Teardown raced an early disposal; nothing is left to release.
        }
    }

    /// <summary>
    /// <see cref="AloneAt"/> when it is a known place that differs from the
    /// resolved <see cref="At"/>; otherwise <c>null</c>, so the attribute is
    /// left off.
    /// </summary>
    private string? AlonePlace =>
        PopUpPlaces.All.Any(p => p.Key == AloneAt) && AloneAt != PopUpPlaces.Key(At, "bottom-centre")
            ? AloneAt
            : null;
}
