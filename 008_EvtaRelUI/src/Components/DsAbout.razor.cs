/*
 * Renders an info button that opens a modal drawer holding the caller's content under a kicker and
 * title. Clicking the button sets both the open flag and a one-shot focus request; the next render
 * builds the drawer and captures its element, and the after-render hook then moves focus into it.
 * Focus has to land there because Escape is only heard by the drawer's own keydown handler. The
 * close button, the scrim and Escape all clear the same open flag, which drops the drawer from the
 * next render.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Components;

/// <summary>
/// <b>Where a page's card is too small for the words</b> — an info button that opens a drawer: scrim, a head
/// with a kicker, the title and a close button, and the body below. Escape or the scrim closes it.
/// </summary>
public class DsAbout : ComponentBase
{
    /// <summary>The drawer's title, at the head.</summary>
    [Parameter, EditorRequired] public string Title { get; set; } = string.Empty;
    /// <summary>The small word over the title.</summary>
    [Parameter] public string Kicker { get; set; } = "About";
    /// <summary>The drawer's body.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Whether the drawer is drawn; set only by the info button and cleared only by Close.
    /// </summary>
    private bool _open;

    /// <summary>
    /// Captured on each render that draws the drawer, so it is usable only after a render with the
    /// drawer open.
    /// </summary>
    private ElementReference _drawer;
    /// <summary>
    /// A one-shot request raised by the info button so that only the render that opens the drawer
    /// moves focus into it, not every later render.
    /// </summary>
    private bool _focusDrawer;

    private void Close() => _open = false;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Both flags are checked because the request may still be pending when the drawer has been
        // closed again before this hook ran.
        if (_focusDrawer && _open)
        {
            // Cleared before the await so a render triggered while focusing does not focus the
            // drawer a second time.
            _focusDrawer = false;
            await _drawer.FocusAsync();
        }
    }

    private void OnKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape") Close();
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "type", "button");
        __builder.AddAttribute(2, "class", "ds-ih");
        __builder.AddAttribute(3, "aria-label", "About " + Title);
        __builder.AddAttribute(4, "title", "About " + Title);
        __builder.AddAttribute(5, "aria-haspopup", "dialog");
        // bool.ToString gives "True" or "False"; ARIA expects the lowercase "true" or "false".
        __builder.AddAttribute(6, "aria-expanded", _open.ToString().ToLowerInvariant());
        __builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _open = true; _focusDrawer = true; }));
        __builder.AddMarkupContent(8, "<svg viewBox=\"0 0 16 16\" aria-hidden=\"true\"><circle cx=\"8\" cy=\"8\" r=\"6.85\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.3\"></circle><circle cx=\"8\" cy=\"4.85\" r=\"1.05\" fill=\"currentColor\"></circle><rect x=\"7.25\" y=\"6.75\" width=\"1.5\" height=\"5.4\" rx=\"0.45\" fill=\"currentColor\"></rect></svg>");
        __builder.CloseElement();
        // While closed only the button is drawn, which removes the scrim and drawer and so ends
        // their handlers too.
        if (!_open)
        {
            return;
        }

        __builder.OpenElement(9, "div");
        __builder.AddAttribute(10, "class", "dwrap");
        __builder.AddAttribute(11, "data-open", "1");
        __builder.OpenElement(12, "div");
        __builder.AddAttribute(13, "class", "dscrim");
        __builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        __builder.CloseElement();
        __builder.AddMarkupContent(15, " ");
        __builder.OpenElement(16, "div");
        __builder.AddAttribute(17, "class", "drw");
        __builder.AddAttribute(18, "role", "dialog");
        __builder.AddAttribute(19, "aria-modal", "true");
        __builder.AddAttribute(20, "aria-label", "About " + Title);
        // Lets the drawer itself take programmatic focus without joining the Tab order.
        __builder.AddAttribute(21, "tabindex", "-1");
        // Key presses inside the drawer bubble up to this handler, so Escape works from the close
        // button or the body as well.
        __builder.AddAttribute(22, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        __builder.AddElementReferenceCapture(46, r => _drawer = r);
        __builder.OpenElement(23, "div");
        __builder.AddAttribute(24, "class", "dhead");
        __builder.OpenElement(25, "span");
        __builder.AddAttribute(26, "class", "dhead-t");
        __builder.OpenElement(27, "span");
        __builder.AddAttribute(28, "class", "dhead-k");
        __builder.AddContent(29, Kicker);
        __builder.CloseElement();
        __builder.AddMarkupContent(30, " ");
        __builder.OpenElement(31, "span");
        __builder.AddAttribute(32, "class", "dhead-n");
        __builder.AddContent(33, Title);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(34, " ");
        __builder.OpenElement(35, "button");
        __builder.AddAttribute(36, "class", "dhead-x");
        __builder.AddAttribute(37, "type", "button");
        __builder.AddAttribute(38, "title", "Close");
        __builder.AddAttribute(39, "aria-label", "Close");
        __builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        __builder.AddMarkupContent(41, "✕");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(42, " ");
        __builder.OpenElement(43, "div");
        __builder.AddAttribute(44, "class", "dbody");
        __builder.AddContent(45, ChildContent);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
