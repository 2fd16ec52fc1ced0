using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Property.Flows;

/// <summary>The bottom line every flow ends with — cancel on one side, the
/// one thing the flow is for on the other — with the problem, if any, and
/// the note about the change said above them. The main action is disabled
/// while it cannot be done or while work is under way.</summary>
public class PropFlowFoot : ComponentBase
{
    /// <summary>What the flow is for.</summary>
    [Parameter, EditorRequired] public string Label { get; set; } = "";

    /// <summary>Marks the one that gives a thing up.</summary>
    [Parameter] public bool Danger { get; set; }

    /// <summary>Whether the main action can be taken.</summary>
    [Parameter] public bool CanDone { get; set; } = true;

    /// <summary>
    /// While true, both buttons are disabled and the main one reads "Working…", so neither can be
    /// pressed twice during work.
    /// </summary>
    [Parameter] public bool Busy { get; set; }

    /// <summary>The one problem there is, so it is seen before the button.
    /// Empty meaning none.</summary>
    [Parameter] public string Problem { get; set; }

    /// <summary>What the user's change will cost and what could not follow,
    /// set above the actions; empty means nothing to say.</summary>
    [Parameter] public string Note { get; set; }

    [Parameter] public EventCallback OnDone { get; set; }

    [Parameter] public EventCallback OnCancel { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dfoot");

        // Null and empty both mean no problem; only a non-empty text draws the alert.
        if (Problem is { Length: > 0 } problem)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "derr");
            builder.AddAttribute(4, "role", "alert");
            // The triangle is hidden from screen readers; the alert role reads out only the
            // problem text.
            builder.AddMarkupContent(5, "<span aria-hidden=\"true\">▲</span>");
            builder.OpenElement(6, "span");
            builder.AddContent(7, problem);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Role "status" lets screen readers announce the note politely when it changes, unlike the
        // problem's alert.
        if (Note is { Length: > 0 } note)
        {
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "pf-footnote");
            builder.AddAttribute(10, "role", "status");
            builder.AddContent(11, note);
            builder.CloseElement();
        }

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "dfoot-row");
        builder.OpenElement(14, "button");
        builder.AddAttribute(15, "type", "button");
        builder.AddAttribute(16, "class", "dcancel");
        builder.AddAttribute(17, "disabled", Busy);
        builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
        builder.AddContent(19, "Cancel");
        builder.CloseElement();
        builder.AddMarkupContent(20, "\r\n        ");
        builder.OpenElement(21, "button");
        builder.AddAttribute(22, "type", "button");
        builder.AddAttribute(23, "class", "dsave");
        // Null drops the attribute entirely, so styling can key on its presence; a dangerous
        // action also loses data-key="save".
        builder.AddAttribute(24, "data-danger", Danger ? "1" : null);
        builder.AddAttribute(25, "data-key", Danger ? null : "save");
        // CanDone alone does not enable the button: Busy overrides it.
        builder.AddAttribute(26, "disabled", !CanDone || Busy);
        builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDone));
        builder.AddContent(28, Busy ? "Working…" : Label);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }
}
