/*
 * Renders a file-attachment field through a hand-built render tree. The ids in the value are
 * matched against the supplied Documents list, and each match gets a row with an Open button, plus
 * a Remove button when the field is writable and enabled. A writable field that is not a preview
 * also offers two InputFile pickers. Picked files are read fully into memory and then uploaded one
 * by one through the API client, and each kept record is passed to Uploaded. Removing a file only
 * hands a new value to Changed, so the parent must pass it back as Value. The only local state is
 * _busy, which swaps the pickers for a status note, and _failure, which shows the latest error as
 * an alert.
 */
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using Raldalio.Core.Forms;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms.Phone;

/// <summary>
/// A form field whose value is the files attached to a record. It lists each named file
/// with its size and when it was added, opens it, and, while the field can be edited,
/// removes it or adds photos and files.
/// </summary>
public class PfDocs : ComponentBase
{
    /// <summary>The largest file accepted, 25 MB.</summary>
    private const long MaxBytes = 25L * 1024 * 1024;

    /// <summary>
    /// Set only after every chosen file has been read and cleared in the finally block, so an
    /// exception during an upload still brings the pickers back.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Cleared at the start of each pick and each open, so a message lasts until the next attempt;
    /// when several files fail, only the last message written remains.
    /// </summary>
    private string? _failure;

    [Parameter, EditorRequired]
    public int RecordId { get; set; }

    /// <summary>The field's value, naming the ids of its files.</summary>
    [Parameter]
    public FormValue? Value { get; set; }

    /// <summary>Each file the field was dealt, for its name, size, and when it was added.</summary>
    [Parameter]
    public IReadOnlyList<FormDocumentDto> Documents { get; set; } = [];

    /// <summary>Whether the field can be edited, so a file can be added or removed.</summary>
    [Parameter] public bool Writing { get; set; }

    [Parameter] public bool Disabled { get; set; }
    [Parameter] public string Label { get; set; } = string.Empty;
    [Parameter] public string? LabelledBy { get; set; }
    [Parameter] public string? DescribedBy { get; set; }
    [Parameter, EditorRequired] public FormFieldDef Field { get; set; } = new();

    /// <summary>
    /// Receives the value without a removed file; Value is never changed here, so the row
    /// disappears only once the parent passes the new value back in.
    /// </summary>
    [Parameter] public EventCallback<FormValue?> Changed { get; set; }

    /// <summary>The record as returned once a chosen file has been kept.</summary>
    [Parameter] public EventCallback<FormRecordDto> Uploaded { get; set; }

    /// <summary>
    /// A preview: instead of the buttons to add a file, a note says that nothing is
    /// uploaded; listed files can still be opened.
    /// </summary>
    [Parameter] public bool Preview { get; set; }

    [Inject] private IFileOpener Files { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// The files the value names, in the order it names them. An id with no file among
    /// <see cref="Documents"/> is not listed.
    /// </summary>
    private List<FormDocumentDto> Listed =>
        (Value?.Documents ?? [])
        .Select(id => Documents.FirstOrDefault(d => d.Id == id))
        .Where(d => d is not null)
        .Select(d => d!)
        .ToList();

    /// <summary>
    /// Sequence numbers are tied to source positions, so each file row in the loop reuses 5 to 40.
    /// The gaps after each AddIcon call (10 to 14, 49 to 53, 65 to 69) hold the four numbers that
    /// AddIcon consumes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pf-docs");
        builder.AddAttribute(2, "aria-labelledby", LabelledBy);
        builder.AddAttribute(3, "aria-describedby", DescribedBy);
        builder.AddAttribute(4, "role", "group");

        // Listed is rebuilt on every access. For example, if Value names ids A, B and C and
        // Documents holds only A and C, two rows are shown, A then C.
        foreach (var doc in Listed)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "pf-file");

            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "pf-file-icon");
            builder.AddAttribute(9, "aria-hidden", "true");
            AddIcon(builder, 10, "paperclip");
            builder.CloseElement();

            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "pf-file-words");
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "pf-file-name");
            builder.AddContent(19, doc.Name);
            builder.CloseElement();
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "pf-meta");
            builder.AddContent(23, PfRules.Size(doc.Size));
            builder.AddContent(24, " · added ");
            builder.AddContent(25, PfRules.Stamp(NzClock.ToNz(doc.UploadedAt)));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "pf-file-acts");
            builder.OpenElement(29, "button");
            builder.AddAttribute(30, "type", "button");
            builder.AddAttribute(31, "class", "pf-link");
            builder.AddAttribute(32, "aria-label", "Open " + doc.Name);
            builder.AddAttribute(33, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAsync(doc)));
            builder.AddContent(34, "Open");
            builder.CloseElement();
            // Open is always offered, even in a preview or when disabled; Remove needs the field
            // to be both writable and enabled.
            if (Writing && !Disabled)
            {
                builder.OpenElement(35, "button");
                builder.AddAttribute(36, "type", "button");
                builder.AddAttribute(37, "class", "pf-link");
                builder.AddAttribute(38, "aria-label", "Remove " + doc.Name);
                builder.AddAttribute(39, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveAsync(doc.Id)));
                builder.AddContent(40, "Remove");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        // The "No files" text appears only in read mode; an empty writable field shows just the
        // pickers or a note.
        if (!Writing && Listed.Count == 0)
        {
            builder.AddMarkupContent(41, "<span class=\"pf-value\" data-empty=\"1\">No files</span>");
        }

        // In a preview the note replaces the pickers whatever Disabled or _busy hold.
        if (Writing && Preview)
        {
            builder.AddMarkupContent(42,
                "<p class=\"pf-note\">A photo or a file is added here. The preview does not upload one.</p>");
        }
        else if (Writing)
        {
            // While uploads run, the pickers are not rendered, so a second pick cannot start in
            // the middle of the upload loop.
            if (_busy)
            {
                builder.AddMarkupContent(43, "<p class=\"pf-note\" role=\"status\">Adding the file…</p>");
            }
            else if (!Disabled)
            {
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "pf-doc-buttons");

                builder.OpenElement(46, "label");
                builder.AddAttribute(47, "class", "pf-btn");
                builder.AddAttribute(48, "data-kind", "secondary");
                AddIcon(builder, 49, "upload");
                builder.AddMarkupContent(54, "<span>Take a photo</span>");
                builder.OpenComponent<InputFile>(55);
                builder.AddComponentParameter(56, "class", "pf-file-input");
                builder.AddComponentParameter(57, "accept", "image/*");
                builder.AddComponentParameter(58, "capture", "environment");
                builder.AddComponentParameter(59, "OnChange",
                    EventCallback.Factory.Create<InputFileChangeEventArgs>(this, PickedAsync));
                builder.AddComponentParameter(60, "aria-label", "Take a photo for " + Label);
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(62, "label");
                builder.AddAttribute(63, "class", "pf-btn");
                builder.AddAttribute(64, "data-kind", "secondary");
                AddIcon(builder, 65, "paperclip");
                builder.AddMarkupContent(70, "<span>Choose a file</span>");
                builder.OpenComponent<InputFile>(71);
                builder.AddComponentParameter(72, "class", "pf-file-input");
                // This picker allows several files in one choice; the photo picker allows only
                // one.
                builder.AddComponentParameter(73, "multiple", true);
                builder.AddComponentParameter(74, "OnChange",
                    EventCallback.Factory.Create<InputFileChangeEventArgs>(this, PickedAsync));
                builder.AddComponentParameter(75, "aria-label", "Choose files for " + Label);
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
            }
        }

        if (_failure is { } failure)
        {
            builder.OpenElement(76, "span");
            builder.AddAttribute(77, "class", "pf-bad");
            builder.AddAttribute(78, "role", "alert");
            builder.AddContent(79, failure);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequence through sequence + 3, so a caller's next sequence number must be at least
    /// sequence + 4.
    /// </summary>
    private static void AddIcon(RenderTreeBuilder builder, int sequence, string kind)
    {
        builder.OpenComponent<DsStrokeIcon>(sequence);
        builder.AddComponentParameter(sequence + 1, "Kind", kind);
        builder.AddComponentParameter(sequence + 2, "Size", "18px");
        builder.AddComponentParameter(sequence + 3, "StrokeWidth", 1.8);
        builder.CloseComponent();
    }

    /// <summary>
    /// Up to ten chosen files: one over the size bound is named and not sent; the rest
    /// are uploaded one after another.
    /// </summary>
    private async Task PickedAsync(InputFileChangeEventArgs e)
    {
        _failure = null;
        try
        {
            var picked = new List<(IBrowserFile File, byte[] Bytes)>();
            // If more than ten files are chosen, GetMultipleFiles throws; the catch turns that
            // into the failure message, and nothing is read or uploaded.
            foreach (var file in e.GetMultipleFiles(10))
            {
                // An oversized file is skipped while the others continue. For example, with a 30
                // MB photo and a 2 MB PDF, the PDF is sent and the message names the photo, unless
                // a later upload failure overwrites that message.
                if (file.Size > MaxBytes) { _failure = $"{file.Name} is larger than 25 MB."; continue; }
                using var buffer = new MemoryStream();
                // The stream's limit is raised to MaxBytes, because OpenReadStream's default limit
                // is far lower and would throw for most photos.
                await using (var stream = file.OpenReadStream(MaxBytes))
                {
                    await stream.CopyToAsync(buffer);
                }
                picked.Add((file, buffer.ToArray()));
            }
            // Every file is read before any upload starts, so a read error aborts the whole pick
            // before anything is sent.
            _busy = true;
            // An explicit render is needed so the status note appears before the first upload's
            // await.
            StateHasChanged();
            foreach (var (file, bytes) in picked)
            {
                // A blank or empty browser content type falls back to application/octet-stream.
                var contentType = string.IsNullOrWhiteSpace(file.ContentType)
                    ? "application/octet-stream"
                    : file.ContentType;
                var result = await Api.UploadFormDocumentAsync(
                    RecordId, Field.Key, file.Name, contentType, bytes);
                // An upload counts as kept only when it is Ok and also returns a record; Ok
                // without a record is treated as a failure.
                if (result.Ok && result.Record is { } keptRecord)
                {
                    // Uploaded is raised once per kept file, so the parent sees a fresh record
                    // after each upload.
                    await Uploaded.InvokeAsync(keptRecord);
                    continue;
                }
                _failure = result.Message ?? $"{file.Name} was not added.";
            }
        }
        catch (Exception ex)
        {
            _failure = "The file was not added: " + ex.ToClause();
        }
        finally
        {
            // No StateHasChanged call is needed here, because an EventCallback created with this
            // as its receiver re-renders the component once the handler completes.
            _busy = false;
        }
    }

    /// <summary>
    /// No API call is made for a removal; only the value passed to Changed loses the id.
    /// </summary>
    private Task RemoveAsync(Guid id) => Changed.InvokeAsync(PfValues.WithoutDocument(Value, id));

    /// <summary>
    /// The file is downloaded first and then handed to the file opener. Any exception from either
    /// step becomes a message naming the file, and the exception's detail is dropped.
    /// </summary>
    private async Task OpenAsync(FormDocumentDto doc)
    {
        _failure = null;
        try
        {
            var (bytes, contentType, downloadName) =
                await Api.DownloadFormDocumentAsync(RecordId, doc.Id);
            await Files.OpenAsync(contentType, downloadName, bytes);
        }
        catch (Exception)
        {
            _failure = $"{doc.Name} could not be opened.";
        }
    }
}
