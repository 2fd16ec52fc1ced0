/*
 * Renders the phone's top bar. It holds the title with an optional count, an optional menu button,
 * any caller-supplied Actions, and then a settings button. The component keeps no state of its
 * own, and every part of the output follows from the parameters on each render. The menu button
 * exists only when the parent binds OnMenu. The settings button is always rendered, and
 * SettingsCurrent marks it as the current page.
 */
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Shell;

/// <summary>The small top bar. Page title centred.</summary>
public class PhoneTop : ComponentBase
{
    [Parameter] public string Title { get; set; } = string.Empty;

    [Parameter] public string? Count { get; set; }

    [Parameter] public bool Hidden { get; set; }

    [Parameter] public RenderFragment? Actions { get; set; }

    [Parameter] public EventCallback OnMenu { get; set; }

    [Parameter] public EventCallback OnSettings { get; set; }

    [Parameter] public bool SettingsCurrent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", "ph-top");
        // A boolean attribute is written when true and dropped when false. The header stays in the
        // render tree, so child components such as those in Actions are kept rather than disposed
        // while it is hidden.
        builder.AddAttribute(2, "hidden", Hidden);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "ph-title");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "ph-title-text");
        builder.AddContent(7, Title);
        builder.CloseElement();
        // Count is text, so null or empty hides the badge, while a value such as "0" is still
        // shown.
        if (!string.IsNullOrEmpty(Count))
        {
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "ph-title-count");
            builder.AddContent(10, Count);
            builder.CloseElement();
        }
        builder.CloseElement();

        // Without a bound OnMenu there is no menu button at all, rather than one that does
        // nothing.
        if (OnMenu.HasDelegate)
        {
            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "type", "button");
            builder.AddAttribute(13, "class", "ph-icon-btn");
            builder.AddAttribute(14, "aria-label", "More places");
            builder.AddAttribute(15, "aria-haspopup", "dialog");
            builder.AddAttribute(16, "title", "More places");
            // Wrapping the parent's EventCallback lets the click invoke it directly, and the mouse
            // event arguments are not passed on.
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnMenu));
            builder.OpenComponent<DsStrokeIcon>(18);
            builder.AddComponentParameter(19, "Kind", "list");
            builder.AddComponentParameter(20, "Size", "22px");
            builder.AddComponentParameter(21, "StrokeWidth", 1.5);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // A null Actions fragment adds nothing, so the bar then holds only the menu and settings
        // buttons.
        builder.AddContent(22, Actions);
        builder.AddMarkupContent(23, " ");

        // Unlike the menu button, this one does not depend on its callback being bound.
        builder.OpenElement(24, "button");
        builder.AddAttribute(25, "type", "button");
        builder.AddAttribute(26, "class", "ph-icon-btn");
        builder.AddAttribute(27, "aria-label", "Settings");
        // Null drops the attribute, as with the tab bar.
        builder.AddAttribute(28, "aria-current", SettingsCurrent ? "page" : null);
        builder.AddAttribute(29, "title", "Settings");
        builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSettings));
        builder.OpenComponent<DsStrokeIcon>(31);
        builder.AddComponentParameter(32, "Kind", "settings");
        builder.AddComponentParameter(33, "Size", "22px");
        builder.AddComponentParameter(34, "StrokeWidth", 1.5);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }
}
