using EvtaRel.UI.Services.Diagnostics;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Components;

/// <summary>
/// Where an ID is shown: the control that opens the record, followed by the ID
/// text and a glyph that copies it. Nothing but the open control renders when
/// the ID has no text.
/// </summary>
public class DsRecordId : ComponentBase
{
    /// <summary>The table the ID belongs to; the texts say record for it.</summary>
    [Parameter, EditorRequired] public string Kind { get; set; } = string.Empty;

    /// <summary>The one identity for the record; the caller owns DBNull handling.</summary>
    [Parameter] public object? Id { get; set; }

    /// <summary>The label passed on to the control that opens the record.</summary>
    [Parameter] public string? Label { get; set; }


    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<RecordOpen>(0);
        __builder.AddComponentParameter(1, "Kind", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Kind));
        __builder.AddComponentParameter(2, "Id", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Id));
        __builder.AddComponentParameter(3, "Label", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Label));
        __builder.CloseComponent();

        // A null id text means the ID has no text; only the open control has rendered by then.
        string? idText = OpenRecords.IdText(Id);
        if (idText is null)
            return;

        __builder.OpenElement(4, "span");
        __builder.AddAttribute(5, "class", "ds-record-id ds-copy-host");
        __builder.OpenElement(6, "span");
        __builder.AddAttribute(7, "class", "ds-record-id-text");
        // The tooltip keeps Kind's case, while the copy title lowers it: "Order ID" against "Copy
        // the order ID".
        __builder.AddAttribute(8, "title", Kind + " ID");
        __builder.AddContent(9, "ID ");
        __builder.AddContent(10, idText);
        __builder.CloseElement();
        __builder.AddMarkupContent(11, "\r\n        ");
        __builder.OpenComponent<DsCopyGlyph>(12);
        // What gets copied is the OpenRecord form of kind and id text, not the bare id text shown
        // beside it.
        __builder.AddComponentParameter(13, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(new OpenRecord(Kind, idText).ToString()));
        __builder.AddComponentParameter(14, "Title", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck("Copy the " + Kind.ToLowerInvariant() + " ID"));
        __builder.CloseComponent();
        __builder.CloseElement();

    }
}
