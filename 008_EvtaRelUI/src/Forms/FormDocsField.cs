/*
 * Renders one form field's attached files, each with its size, when it was added, an Open button
 * and, while the form is being written, a Remove button. The list comes from matching the field
 * value's document ids against the Documents parameter, so a file shows only when both know about
 * it. In writing mode a drop zone feeds picked files to PickedAsync, or a plain note replaces it
 * in preview. The busy flag and failure text set by PickedAsync and OpenAsync decide what the zone
 * and the error line show.
 */
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using Raldalio.Core.Forms;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace EvtaRel.UI.Forms;

/// <summary>The document field of a form: the files on it, and add or remove them on a record that is still yours.</summary>
public partial class FormDocsField : ComponentBase
{
    /// <summary>
    /// The record that uploads, downloads and removals belong to; it is passed with every API call.
    /// </summary>
    [Parameter, EditorRequired] public int RecordId { get; set; }
    [Parameter, EditorRequired] public FormFieldDef Field { get; set; } = new();
    [Parameter] public FormValue? Value { get; set; }
    /// <summary>
    /// Metadata for the files known to the record; an entry whose id is not in Value is not shown.
    /// </summary>
    [Parameter] public IReadOnlyList<FormDocumentDto> Documents { get; set; } = Array.Empty<FormDocumentDto>();
    /// <summary>
    /// True while the form is editable: it turns on the Remove buttons and the drop zone, and hides
    /// the "No files" text.
    /// </summary>
    [Parameter] public bool Writing { get; set; }
    [Parameter] public EventCallback<FormValue?> Changed { get; set; }
    /// <summary>
    /// Raised once for each file that uploads, with the record the server returns for it.
    /// </summary>
    [Parameter] public EventCallback<FormRecordDto> Uploaded { get; set; }
    /// <summary>
    /// Together with Writing, replaces the drop zone with a note, so nothing can be picked or
    /// uploaded.
    /// </summary>
    [Parameter] public bool Preview { get; set; }

    [Inject] private IFileOpener Files { get; set; } = default!;

    /// <summary>
    /// Keeps the order of the ids in the value and drops ids with no matching document: ids [A, B,
    /// C] against documents B and A give [A, B]. The list is rebuilt on every read, so one render
    /// builds it twice.
    /// </summary>
    private List<FormDocumentDto> Files_ =>
        (Value?.Documents ?? new List<Guid>())
            .Select(id => Documents.FirstOrDefault(d => d.Id == id)).Where(d => d is not null).Select(d => d!).ToList();

    /// <summary>
    /// Below 1 MiB it shows whole kilobytes, never less than 1: 500 bytes gives "1 KB" and 1536
    /// gives "1 KB". From 1 MiB up it shows MiB to one decimal, so 3,670,016 bytes gives "3.5 MB".
    /// </summary>
    private static string Size(long bytes) => bytes < 1024 * 1024
        ? $"{Math.Max(1, bytes / 1024)} KB"
        : $"{bytes / 1024.0 / 1024.0:0.0} MB";

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The numbers passed to the builder identify each frame for diffing, and they stay the
        // same on every render.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "fm-docs");
        foreach (var doc in Files_)
        {
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "fm-file");
            __builder.OpenElement(4, "span");
            __builder.AddAttribute(5, "class", "fm-file-n");
            __builder.OpenElement(6, "span");
            __builder.AddAttribute(7, "class", "fm-file-t");
            __builder.AddContent(8, doc.Name);
            __builder.CloseElement();
            __builder.AddMarkupContent(9, "\r\n                ");
            __builder.OpenElement(10, "span");
            __builder.AddAttribute(11, "class", "fm-k");
            __builder.AddContent(12, Size(doc.Size));
            __builder.AddMarkupContent(13, " · added ");
            // UploadedAt goes through NzClock before FormRecordWords turns it into text.
            __builder.AddContent(14, FormRecordWords.Stamp(NzClock.ToNz(doc.UploadedAt)));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(15, "\r\n            ");
            __builder.OpenElement(16, "button");
            __builder.AddAttribute(17, "type", "button");
            __builder.AddAttribute(18, "class", "fm-tbtn");
            __builder.AddAttribute(19, "aria-label", "Open " + doc.Name);
            // The lambda captures this iteration's doc, so each button opens its own file.
            __builder.AddAttribute(20, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OpenAsync(doc)));
            __builder.AddContent(21, "Open");
            __builder.CloseElement();
            if (Writing)
            {
                __builder.OpenElement(22, "button");
                __builder.AddAttribute(23, "type", "button");
                __builder.AddAttribute(24, "class", "fm-tbtn");
                __builder.AddAttribute(25, "aria-label", "Remove " + doc.Name);
                __builder.AddAttribute(26, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => RemoveAsync(doc.Id)));
                __builder.AddContent(27, "Remove");
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        // Only the read view says "No files"; while the form is being written, the drop zone below
        // stands in for it.
        if (!Writing && Files_.Count == 0)
        {
            __builder.AddMarkupContent(28, "<span class=\"fm-rv\" data-empty=\"1\">No files</span>");
        }
        if (Writing && Preview)
        {
            __builder.AddMarkupContent(29, "<div class=\"fm-drop\">Files are added here. A preview does not upload them.</div>");
        }
        else if (Writing)
        {
            __builder.OpenComponent<DsFileDrop>(30);
            __builder.AddComponentParameter(31, "Class", (object?)("fm-drop"));
            // Turned off while the picked files upload, so a second pick cannot start alongside
            // them.
            __builder.AddComponentParameter(32, "Enabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(!_busy));
            __builder.AddAttribute(33, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenElement(34, "span");
                __builder2.AddContent(35, _busy ? "Adding the file…" : "Drop files here, or");
                __builder2.CloseElement();
                // While busy, the choose-files label is left out and the text reads "Adding the
                // file…" instead.
                if (!_busy)
                {
                    __builder2.OpenElement(36, "label");
                    __builder2.AddAttribute(37, "class", "fm-tbtn fm-choose");
                    __builder2.AddContent(38, "choose files");
                    __builder2.OpenComponent<InputFile>(39);
                    __builder2.AddComponentParameter(40, "OnChange", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(EventCallback.Factory.Create<InputFileChangeEventArgs>(this, PickedAsync)));
                    // Allows several files at once; PickedAsync accepts at most ten from one pick.
                    __builder2.AddComponentParameter(41, "multiple", (object?)true);
                    __builder2.AddComponentParameter(42, "aria-label", (object?)("Choose files for " + Field.Label));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                }
            }));
            __builder.CloseComponent();
        }
        // Holds the last message from a failed upload or open; starting a new pick clears it.
        if (_failure != null)
        {
            __builder.OpenElement(43, "span");
            __builder.AddAttribute(44, "class", "fm-fh");
            __builder.AddAttribute(45, "data-bad", "1");
            __builder.AddContent(46, _failure);
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }
}
