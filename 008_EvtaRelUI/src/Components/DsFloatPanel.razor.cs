using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components;

/// <summary>
/// A panel which opens in a corner and moves anywhere, going back there on a double-click.
/// </summary>
/// <remarks>
/// <para>What the user took up, kept open while the form underneath is used, and put back in its
/// corner when it is taken up and put to one side again, so it does not have to be found each
/// time.  The header moves it, a double-click puts it back, the spot is kept where the user keeps
/// their own settings.  The grip is the whole header, the close is a button, and Escape closes
/// it.</para>
///
/// <para>The page owns opening and closing.  Showing or hiding it is the page's <c>@if</c>, and
/// what closes it is what the page does when the user leaves it, not this knowing that the user
/// has moved on.</para>
/// </remarks>
public class DsFloatPanel : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime Js { get; set; } = null!;

    /// <summary>Whether the panel is open.  It is taken off the screen while it is not.</summary>
    [Parameter] public bool Open { get; set; }

    /// <summary>What the header says.</summary>
    [Parameter] public string Title { get; set; } = "";

    /// <summary>
    /// The key the spot it is put back in is kept under, in this user's and this device's
    /// store.  What matters here is that it is kept back in it and in no other.
    /// </summary>
    [Parameter] public string SpotKey { get; set; } = "raldalio.float.spot";

    /// <summary>
    /// A number printed in the header, or a reading a page puts there while it works, in a
    /// tile with a line round it, so which one it is reads in its own terms.
    /// </summary>
    [Parameter] public string? Chip { get; set; }

    /// <summary>What is shown first in the header, one of the components built for it.</summary>
    [Parameter] public string? Icon { get; set; }

    /// <summary>What is in the panel below the header.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>What is under the panel, on a line of its own.</summary>
    [Parameter] public RenderFragment? Footer { get; set; }

    /// <summary>The panel being taken off the screen, which the page answers.</summary>
    [Parameter] public EventCallback OnClose { get; set; }

    private ElementReference _panel;
    private bool _wasOpen;
    private IJSObjectReference? _module;
    private IJSObjectReference? _moving;

    // The title keeps its id while the panel is taken off the screen, so it is given one of its
    // own how the panel is named to the accessibility tree.
    private readonly string _titleId = $"dsf-{Guid.NewGuid():N}";

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // While closed nothing renders, so _panel refers to no live element until the next open
        // render.
        if (Open)
        {
            __builder.OpenElement(0, "section");
            __builder.AddAttribute(1, "class", "dsf");
            __builder.AddAttribute(2, "role", "dialog");
            __builder.AddAttribute(3, "aria-modal", "false");
            __builder.AddAttribute(4, "aria-labelledby", _titleId);
            __builder.AddAttribute(5, "tabindex", "-1");
            __builder.AddAttribute(6, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
            __builder.AddElementReferenceCapture(7, (__value) => _panel = __value);
            __builder.OpenElement(8, "header");
            __builder.AddAttribute(9, "class", "dsf-head");
            __builder.AddAttribute(10, "title", "Drag to move. Double-click to put it back in the corner.");
            if (!string.IsNullOrEmpty(Icon))
            {
                __builder.OpenElement(11, "span");
                __builder.AddAttribute(12, "class", "ds-caption-tile");
                __builder.OpenComponent<DsStrokeIcon>(13);
                __builder.AddComponentParameter(14, "Kind", Icon);
                __builder.AddComponentParameter(15, "Size", "14");
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            __builder.OpenElement(16, "span");
            __builder.AddAttribute(17, "class", "dsf-titles");
            __builder.OpenElement(18, "b");
            __builder.AddAttribute(19, "class", "dsf-title");
            __builder.AddAttribute(20, "id", _titleId);
            __builder.AddContent(21, Title);
            __builder.CloseElement();
            if (!string.IsNullOrEmpty(Chip))
            {
                __builder.OpenElement(22, "span");
                __builder.AddAttribute(23, "class", "ds-caption-chip");
                __builder.AddContent(24, Chip);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(25, "\n            ");
            __builder.OpenElement(26, "button");
            __builder.AddAttribute(27, "class", "dsf-x");
            __builder.AddAttribute(28, "type", "button");
            __builder.AddAttribute(29, "title", "Close (Esc)");
            __builder.AddAttribute(30, "aria-label", "Close " + Title);
            __builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
            __builder.AddContent(32, "✕");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(33, "\n        ");
            __builder.OpenElement(34, "div");
            __builder.AddAttribute(35, "class", "dsf-body");
            __builder.AddContent(36, ChildContent);
            __builder.CloseElement();
            if (Footer != null)
            {
                __builder.OpenElement(37, "div");
                __builder.AddAttribute(38, "class", "dsf-foot");
                __builder.AddContent(39, Footer);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only the closed-to-open edge sets up focus and dragging; re-renders while open do
        // nothing here.
        if (Open && !_wasOpen)
        {
            // Set before awaiting so a render during the JS calls does not enter this branch
            // again.
            _wasOpen = true;
            try
            {
                await _panel.FocusAsync();
                if (_module is null)
                    _module = await Js.InvokeAsync<IJSObjectReference>(
                        "import", "./_content/EvtaRel.UI/float-panel.js");
                // Releases any earlier handle before making a new one, so one panel never holds
                // two drag bindings.
                await LetGoAsync();
                _moving = await _module.InvokeAsync<IJSObjectReference>(
                    "movable", _panel, ".dsf-head", SpotKey);
            }
            catch (Exception error) when (
                error is InvalidOperationException or JSException or TaskCanceledException)
            {
            }
            // The page may have closed the panel during the awaits; the binding just made is
            // released so it does not outlive the element.
            if (!Open)
                await LetGoAsync();
        }
        else if (!Open && _wasOpen)
        {
            _wasOpen = false;
            // Closing drops the binding as well; the imported module is kept for the next open.
            await LetGoAsync();
        }
    }

    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
            await CloseAsync();
    }

    private Task CloseAsync() => OnClose.InvokeAsync();

    private async Task LetGoAsync()
    {
        if (_moving is null)
            return;
        // Cleared before the awaits so a second call cannot dispose the same handle twice.
        var moving = _moving;
        _moving = null;
        try
        {
            // The script's own dispose runs first to unhook its listeners, then the handle itself
            // is released.
            await moving.InvokeVoidAsync("dispose");
            await moving.DisposeAsync();
        }
        catch (Exception error) when (
            error is InvalidOperationException or JSException or TaskCanceledException
                or JSDisconnectedException)
        {
        }
    }

    public async ValueTask DisposeAsync()
    {
        // The binding goes before the module it came from.
        await LetGoAsync();
        if (_module is not null)
        {
            try { await _module.DisposeAsync(); }
            catch (Exception error) when (error is JSDisconnectedException or TaskCanceledException) { }
        }
    }
}
