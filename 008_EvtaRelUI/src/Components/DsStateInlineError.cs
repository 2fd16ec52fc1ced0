using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Raldalio.Client;

namespace EvtaRel.UI.Components;

/// <summary>
/// DsStateInlineError — inline state block: small glyph, one-line
/// title in sentence case, optional message, then a reference line
/// ("Reference: " + id + a small <see cref="DsCopyGlyph"/>) when a reference
/// exists, optional retry slot.
/// NEVER a red catch-all — red does not act as a blanket fourth tone.
/// NOT the card-borderless
/// <c>ds-empty-state</c> variant (that's `.ds-empty-state`, H).
/// <para/>
/// This component ACCEPTS the caller's message string rather than requiring the caller to
/// parse it into id + for-line; the reference is split out of Message so it
/// renders on its own line with the copy-to-clipboard affordance.
/// </summary>
public class DsStateInlineError : ComponentBase
{
    /// <summary>One-line failure title ("We can't load sessions right now").</summary>
    [Parameter] public string? Title { get; set; }

    /// <summary>Failure message; the reference is split out so it
    /// renders on its own line with a copy affordance.</summary>
    [Parameter] public string? Message { get; set; }

    /// <summary>Retry affordance — e.g. a DsButton Ghost "Retry".</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Both properties reparse Message on every access; Reference is read up to three times per
    /// render.
    /// </summary>
    private string? Reference => InlineErrorText.ReferenceIn(Message);
    private string? Body => InlineErrorText.WithoutReference(Message);

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div"); // ds-inline-error
        __builder.AddAttribute(1, "class", "ds-inline-error");
        // role=alert announces the block assertively as soon as it is inserted.
        __builder.AddAttribute(2, "role", "alert");

        __builder.AddMarkupContent(3, "<span class=\"ds-inline-error-glyph\" aria-hidden=\"true\">!</span>\r\n    ");

        __builder.OpenElement(4, "div"); // ds-inline-error-body
        __builder.AddAttribute(5, "class", "ds-inline-error-body");

        __builder.OpenElement(6, "div"); // ds-inline-error-title
        __builder.AddAttribute(7, "class", "ds-inline-error-title");
        __builder.AddContent(8, Title);
        __builder.CloseElement();

        // Body is Message with the reference removed; if Message held only a reference, no message
        // line renders and only the reference line appears.
        if (!string.IsNullOrEmpty(Body))
        {
            __builder.OpenElement(9, "div"); // ds-inline-error-message
            __builder.AddAttribute(10, "class", "ds-inline-error-message");
            __builder.AddContent(11, Body);
            __builder.CloseElement();
        }

        // The reference line and its copy glyph render only when a reference was found in Message;
        // the copy glyph receives the bare reference, without the "Reference: " prefix.
        if (!string.IsNullOrEmpty(Reference))
        {
            __builder.OpenElement(12, "p"); // ds-inline-error-ref
            __builder.AddAttribute(13, "class", "ds-inline-error-ref");
            __builder.OpenElement(14, "span");
            __builder.AddContent(15, "Reference: ");
            __builder.AddContent(16, Reference);
            __builder.CloseElement(); // span
            __builder.AddMarkupContent(17, "\r\n                ");
            __builder.OpenComponent<DsCopyGlyph>(18);
            __builder.AddComponentParameter(19, "Value", Reference);
            __builder.AddComponentParameter(20, "Title", "Copy reference");
            __builder.CloseComponent();
            __builder.CloseElement(); // p ds-inline-error-ref
        }

        // The actions wrapper is emitted only when a retry slot is supplied, so no empty div takes
        // up spacing.
        if (ChildContent is not null)
        {
            __builder.OpenElement(21, "div"); // ds-inline-error-actions
            __builder.AddAttribute(22, "class", "ds-inline-error-actions");
            __builder.AddContent(23, ChildContent);
            __builder.CloseElement();
        }

        __builder.CloseElement(); // ds-inline-error-body
        __builder.CloseElement(); // root
    }
}
