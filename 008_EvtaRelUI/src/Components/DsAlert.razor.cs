using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components;

/// <summary>
/// <b>A one-button message</b> — modal, in the confirm dialog's card, for an outcome the operator has to
/// acknowledge.
///
/// <para>Stateless: it draws what its parameters say, and every dismissal path — the button, Escape and the
/// scrim — asks the owner to close, because a dropped window would otherwise come back the next time the owner
/// re-rendered.</para>
/// </summary>
public class DsAlert : ComponentBase, IAsyncDisposable
{
    /// <summary>Shows the window.</summary>
    [Parameter] public bool Open { get; set; }
    /// <summary>The short, specific statement the operator must acknowledge.</summary>
    [Parameter] public string Title { get; set; } = string.Empty;
    /// <summary>What to do next.</summary>
    [Parameter] public string Body { get; set; } = string.Empty;
    /// <summary>The words on the single button.</summary>
    [Parameter] public string CloseLabel { get; set; } = "Close";
    /// <summary>Asks the owner to close the window.</summary>
    [Parameter] public EventCallback OnClose { get; set; }

    private ElementReference _closeRef;
    private bool _focused;
    private SurfaceOpener? _opener;

    [Inject] private IJSRuntime Js { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // When closed, nothing is rendered, not even the scrim.
        if (!Open)
        {
            return;
        }

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "ds-confirm-scrim");
        __builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        __builder.CloseElement();
        __builder.AddMarkupContent(3, " ");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "ds-confirm");
        __builder.AddAttribute(6, "role", "alertdialog");
        __builder.AddAttribute(7, "aria-modal", "true");
        __builder.AddAttribute(8, "aria-labelledby", "ds-alert-title");
        __builder.AddAttribute(9, "aria-describedby", "ds-alert-body");
        __builder.AddAttribute(10, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        __builder.AddAttribute(11, "tabindex", "-1");
        __builder.OpenElement(12, "h2");
        __builder.AddAttribute(13, "class", "ds-confirm-title");
        __builder.AddAttribute(14, "id", "ds-alert-title");
        __builder.AddContent(15, Title);
        __builder.CloseElement();
        __builder.AddMarkupContent(16, " ");
        __builder.OpenElement(17, "p");
        __builder.AddAttribute(18, "class", "ds-confirm-body");
        __builder.AddAttribute(19, "id", "ds-alert-body");
        __builder.AddContent(20, Body);
        __builder.CloseElement();
        __builder.AddMarkupContent(21, " ");
        __builder.OpenElement(22, "div");
        __builder.AddAttribute(23, "class", "ds-confirm-actions");
        __builder.OpenElement(24, "button");
        __builder.AddAttribute(25, "type", "button");
        __builder.AddAttribute(26, "class", "pctl ds-confirm-go");
        __builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        __builder.AddElementReferenceCapture(28, element => _closeRef = element);
        __builder.AddContent(29, CloseLabel);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // _focused makes focusing happen once per opening, not on every render while open.
        if (Open && !_focused)
        {
            _focused = true;
            // One opener is created lazily and reused across openings.
            _opener ??= new SurfaceOpener(Js);
            await _opener.OpenedAsync();
            try
            {
                // The single button is already what Escape and the scrim resolve to, so nothing is lost by the
                // operator landing on it.
                await _closeRef.FocusAsync();
            }
            catch { }
        }
        else if (!Open && _focused)
        {
            // Resetting the flag lets the next opening focus the button again.
            _focused = false;
            if (_opener is not null)
            {
                await _opener.ClosedAsync();
            }
        }
    }

    /// <summary>
    /// Every dismissal only asks the owner to close; the window goes away when Open comes back
    /// false.
    /// </summary>
    private Task Close() => OnClose.InvokeAsync();

    private Task OnKeyDown(KeyboardEventArgs e) => e.Key == "Escape" ? Close() : Task.CompletedTask;

    public async ValueTask DisposeAsync()
    {
        if (_opener is not null)
        {
            await _opener.DisposeAsync();
        }
    }
}
