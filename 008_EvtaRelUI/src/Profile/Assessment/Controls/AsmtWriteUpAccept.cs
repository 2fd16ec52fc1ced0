using EvtaRel.UI.Profile.Assessment.Domain;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile.Assessment.Controls;

/// <summary>
/// The acceptance note for something the write-up added, shown while it awaits
/// acceptance, with a Remove to step back from it and an Accept to take it into
/// the plan. A view-only record carries the note without the two buttons. The
/// caller hands the record key and the noun the note speaks of.
/// </summary>
public class AsmtWriteUpAccept : ComponentBase
{
    /// <summary>The record the handling is addressed to.</summary>
    [Parameter, EditorRequired] public AssessmentSession Session { get; set; } = default!;

    /// <summary>The stable key the handling placed its thing under.</summary>
    [Parameter, EditorRequired] public string RecordKey { get; set; } = string.Empty;

    /// <summary>The noun of it for the note — "goal".</summary>
    [Parameter, EditorRequired] public string Noun { get; set; } = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing renders once the record no longer awaits acceptance, so the note and both
        // buttons go away after Accept or Remove.
        if (!AssessmentWriteUp.AwaitsAcceptance(Session, RecordKey)) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "hold");
        builder.AddAttribute(2, "role", "note");

        builder.OpenComponent<DomainGlyph>(3);
        builder.AddComponentParameter(4, "Kind", "warn");
        builder.AddComponentParameter(5, "Size", "14px");
        builder.AddComponentParameter(6, "Stroke", "1.7");
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\r\n        ");

        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "sec");
        builder.AddContent(10, "The write-up added this ");
        builder.AddContent(11, Noun);
        builder.AddContent(12, ". Check it with ");
        // The note names the person from the session, so the worker knows whom to check the item
        // with.
        builder.AddContent(13, Session.FirstName);
        builder.AddContent(14, ", change it if needed, then accept it. It joins the plan only once it is accepted.");
        builder.CloseElement();

        // A view-only record still shows the note, so the reader sees the item is not yet in the
        // plan, but it offers no way to act on it.
        if (!Session.IsViewOnly)
        {
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "type", "button");
            builder.AddAttribute(17, "class", "btn");
            // Remove goes through the session's "remove" flow for this key rather than dropping
            // the item here.
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Session.RequestFlow("remove", RecordKey)));
            builder.AddContent(19, "Remove");
            builder.CloseElement();
            builder.AddMarkupContent(20, "\r\n            ");

            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "type", "button");
            builder.AddAttribute(23, "class", "btn");
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Accept));
            builder.AddContent(25, "Accept");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void Accept() => AssessmentWriteUp.Accept(Session, RecordKey);
}
