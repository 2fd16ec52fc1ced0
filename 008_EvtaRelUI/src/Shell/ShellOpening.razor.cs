/*
 * Renders a polite live status region that holds a caption strip and a DsStateLoading showing the
 * given Label. When the injected window host reports that it can control the window, the caption
 * strip gets minimise, maximise and close buttons, each wired straight to the matching host
 * method. Otherwise the strip is rendered empty.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Shell;

/// <summary>
/// The busy mark shown while the real first view resolves.
///
/// Where the host window can be controlled, its minimise, maximise and close
/// buttons are shown here as well.
/// </summary>
public class ShellOpening : ComponentBase
{
    [Inject] IWindowHost ShellWindow { get; set; } = null!;

    /// <summary>
    /// Passed unchanged to DsStateLoading; the default applies when the parent sets none.
    /// </summary>
    [Parameter] public string Label { get; set; } = "Opening Raldalio";

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "shell-opening");
        // A status role with polite live updates lets assistive technology announce the loading
        // text without interrupting what it is reading.
        __builder.AddAttribute(2, "role", "status");
        __builder.AddAttribute(3, "aria-live", "polite");

        // The caption container is rendered in both cases; only its buttons depend on
        // CanControlWindow.
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "lk-caption");
        if (ShellWindow.CanControlWindow)
        {
            __builder.OpenElement(6, "span");
            __builder.AddAttribute(7, "class", "ds-caption-buttons");

            __builder.OpenElement(8, "button");
            __builder.AddAttribute(9, "class", "ds-caption-btn");
            __builder.AddAttribute(10, "data-kind", "minimise");
            __builder.AddAttribute(11, "type", "button");
            __builder.AddAttribute(12, "aria-label", "Minimise");
            // Each button wraps a host method in an Action, so the click's event arguments are not
            // passed on.
            __builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(ShellWindow.Minimise)));
            __builder.AddContent(14, "─");
            __builder.CloseElement();

            __builder.AddMarkupContent(15, "\r\n                ");
            __builder.OpenElement(16, "button");
            __builder.AddAttribute(17, "class", "ds-caption-btn");
            __builder.AddAttribute(18, "data-kind", "maximise");
            __builder.AddAttribute(19, "type", "button");
            __builder.AddAttribute(20, "aria-label", "Maximise");
            __builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(ShellWindow.ToggleMaximise)));
            __builder.AddContent(22, "◻");
            __builder.CloseElement();

            __builder.AddMarkupContent(23, "\r\n                ");
            __builder.OpenElement(24, "button");
            __builder.AddAttribute(25, "class", "ds-caption-btn");
            __builder.AddAttribute(26, "data-kind", "close");
            __builder.AddAttribute(27, "type", "button");
            __builder.AddAttribute(28, "aria-label", "Close");
            __builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(ShellWindow.Close)));
            __builder.AddContent(30, "✕");
            __builder.CloseElement();

            __builder.CloseElement();
        }
        __builder.CloseElement();

        __builder.AddMarkupContent(31, "\r\n    ");
        __builder.OpenComponent<DsStateLoading>(32);
        __builder.AddComponentParameter(33, "Label", Label);
        __builder.CloseComponent();

        __builder.CloseElement();
    }
}
