/*
 * Lists the files attached to one record, named by a scope string and an id, under a heading with
 * a count chip. A file opens in one of three ways: it is handed to the parent, shown over the
 * section, or downloaded and passed to IFileOpener for its own window. OnParametersSetAsync
 * fetches once per (EntityType, EntityId) pair, clears the previous record's state and drops late
 * results. BuildRenderTree then shows, in order of precedence, a load failure, a missing-id
 * warning, a loading line, an empty message or the file rows. Row turns each DTO into the document
 * shape that both the rows and the overlay use.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Documents;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Funding;

/// <summary>
/// The "Files" part of a record's detail — what is attached to it.
/// </summary>
public class RecordDocumentsSection : ComponentBase
{
    /// <summary>
    /// The scope and id of the last fetch started. It is compared after the await to drop results
    /// that belong to an older record.
    /// </summary>
    private (string Type, int Id)? _loadedFor;
    /// <summary>
    /// Null until a fetch succeeds for the current record; the chip reads "Reading" while it is
    /// null.
    /// </summary>
    private List<DocumentListDto>? _documents;
    /// <summary>
    /// The user message from a failed fetch. When set it wins over every other state in the render.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// The file shown over the section. It is cleared on close and whenever the record changes.
    /// </summary>
    private PaymentDocumentScreen.Document? _open;

    [Inject] private IFileOpener Files { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>The document scope's id.</summary>
    [Parameter, EditorRequired] public string EntityType { get; set; } = string.Empty;

    /// <summary>
    /// What a row shows as its category. A missing label falls back to
    /// "On file" rather than to the raw id.
    /// </summary>
    [Parameter] public IReadOnlyDictionary<string, string> CategoryLabels { get; set; } = new Dictionary<string, string>();

    /// <summary>
    /// The section's heading. Default "Files".
    /// </summary>
    [Parameter] public string Heading { get; set; } = "Files";

    [Parameter, EditorRequired] public int EntityId { get; set; }

    /// <summary>
    /// What the section says when nothing is attached.
    /// </summary>
    [Parameter] public string EmptyWarning { get; set; } = "Nothing attached.";

    /// <summary>
    /// Whether an empty window is a warning (the payment record) or just says
    /// nothing is attached (the contractor record).
    /// </summary>
    [Parameter] public bool EmptyIsWarning { get; set; } = true;

    /// <summary>
    /// When bound, a clicked file is handed up to the parent, which has a window
    /// to put it into. Left unbound, the section opens it over itself.
    /// </summary>
    [Parameter] public EventCallback<Guid> OnOpen { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The overlay renders before the section without returning, so the section stays in the
        // tree beneath it.
        if (_open is { } open)
        {
            builder.OpenComponent<PaymentDocumentScreen>(0);
            builder.AddComponentParameter(1, "Row", open);
            builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, () => { _open = null; }));
            builder.CloseComponent();
        }

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "fp-sec");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "fp-sh");
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "fp-st");
        builder.AddContent(9, Heading);
        builder.CloseElement();
        builder.OpenComponent<DsChip>(10);
        builder.AddComponentParameter(11, "Label", Chip);
        builder.CloseComponent();
        builder.CloseElement();

        // The failure branch comes first because a failed fetch also leaves _documents null, which
        // would otherwise show as still reading.
        if (_failure is { } failure)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "fp-foot fp-foot-first");
            builder.AddAttribute(14, "data-tone", "warn");
            builder.AddMarkupContent(15, "<span aria-hidden=\"true\">▲</span>");
            builder.OpenElement(16, "span");
            builder.AddContent(17, "The files did not load, so nothing here says what is attached. ");
            builder.AddContent(18, failure);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (EntityId <= 0)
        {
            builder.AddMarkupContent(19, "<div class=\"fp-foot fp-foot-first\" data-tone=\"warn\"><span aria-hidden=\"true\">▲</span><span>This record did not arrive with an id, so its files could not be looked up. Open it from the list again.</span></div>");
        }
        else if (_documents is null)
        {
            builder.AddMarkupContent(20, "<span class=\"fp-k\">Reading the attached files…</span>");
        }
        else if (_documents.Count == 0 && !EmptyIsWarning)
        {
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "fp-none");
            builder.AddContent(23, EmptyWarning);
            builder.CloseElement();
        }
        else if (_documents.Count == 0)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "fp-foot fp-foot-first");
            builder.AddAttribute(26, "data-tone", "warn");
            builder.AddMarkupContent(27, "<span aria-hidden=\"true\">▲</span>");
            builder.OpenElement(28, "span");
            builder.AddContent(29, EmptyWarning);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            foreach (DocumentListDto file in _documents)
            {
                // Built once per file and reused for the meta line, the state chip and, if
                // clicked, the overlay.
                PaymentDocumentScreen.Document row = Row(file);
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "fp-drow");

                builder.OpenElement(32, "button");
                builder.AddAttribute(33, "type", "button");
                builder.AddAttribute(34, "class", "fp-drow-body fp-docname");
                // The tooltip follows the same test as OpenFile, so it names where the file will
                // actually open.
                builder.AddAttribute(35, "title", OnOpen.HasDelegate ? "Open the file in its own window" : "Open the file over the record");
                builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenFile(file.Id, row)));
                builder.OpenElement(37, "span");
                builder.AddAttribute(38, "class", "fp-v");
                builder.AddContent(39, file.OriginalFileName);
                builder.CloseElement();
                builder.OpenElement(40, "span");
                builder.AddAttribute(41, "class", "fp-k");
                builder.AddContent(42, row.Meta);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(43, "button");
                builder.AddAttribute(44, "type", "button");
                builder.AddAttribute(45, "class", "fp-btn");
                builder.AddAttribute(46, "title", "Open this file in its own window");
                builder.AddAttribute(47, "aria-label", "Open " + file.OriginalFileName + " in its own window");
                // The pop-out button always downloads, whether or not a parent handles OnOpen.
                builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PopAsync(file.Id)));
                builder.OpenComponent<DsStrokeIcon>(49);
                builder.AddComponentParameter(50, "Kind", "popout");
                builder.AddComponentParameter(51, "Size", "13px");
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenComponent<DsChip>(52);
                builder.AddComponentParameter(53, "Label", row.State);
                builder.CloseComponent();
                builder.CloseElement();
            }

            // A pop-out error appears only under a non-empty list, since only a row can start a
            // pop-out.
            if (_popFailure is { } popFailure)
            {
                builder.OpenElement(54, "div");
                builder.AddAttribute(55, "class", "fp-foot");
                builder.AddAttribute(56, "data-tone", "warn");
                builder.AddAttribute(57, "role", "alert");
                builder.AddMarkupContent(58, "<span aria-hidden=\"true\">▲</span>");
                builder.OpenElement(59, "span");
                builder.AddContent(60, popFailure);
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// A bound parent receives just the id. Otherwise the row is kept, and the overlay shows after
    /// the event callback re-renders.
    /// </summary>
    private Task OpenFile(Guid id, PaymentDocumentScreen.Document row)
    {
        if (OnOpen.HasDelegate) return OnOpen.InvokeAsync(id);
        _open = row;
        return Task.CompletedTask;
    }

    /// <summary>
    /// For example, 0 files reads "Nothing attached", 1 reads "1 file" and 3 reads "3 files".
    /// </summary>
    private string Chip => _documents switch
    {
        null => "Reading",
        { Count: 0 } => "Nothing attached",
        { Count: 1 } => "1 file",
        _ => _documents.Count + " files",
    };

    /// <summary>
    /// On the first call _loadedFor is null, so the guard fails and a fetch always runs.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Skip the refetch when neither the scope nor the id has changed.
        if (_loadedFor is { } previous && previous is { Type: var type, Id: var id }
            && type == EntityType && id == EntityId) return;
        (string Type, int Id) key = (EntityType, EntityId);
        // The key is recorded before the await, so a parameter change during the fetch makes the
        // key comparisons below fail.
        _loadedFor = key;
        // The reset clears the previous record's files, errors and overlay, so none of them show
        // against the new one.
        _documents = null;
        _failure = null;
        _open = null;
        // With no id the fetch is skipped, and the render shows the missing-id warning.
        if (EntityId <= 0) return;
        // Any failure becomes a user message on screen rather than an unhandled exception.
        // A fetch that finishes after the record has changed is dropped.
        try
        {
            var documents = await Api.GetDocumentsForEntityAsync(EntityType, EntityId.ToString());
            // The tuple comparison is by value, so only a fetch for the current scope and id is
            // kept.
            if (_loadedFor == key) _documents = documents;
        }
        catch (Exception ex) { if (_loadedFor == key) _failure = ex.ToUserMessage(); }
    }

    private PaymentDocumentScreen.Document Row(DocumentListDto file)
    {
        // A category with no label shows "On file" rather than its raw value.
        string category = CategoryLabels.TryGetValue(file.Category, out string? label) ? label : "On file";
        // Produces "Uploaded <stamp>" and appends " · <uploader>" and " · <size>" only when those
        // are non-empty. The upload time is converted with NzClock.ToNz before FundingText.Stamp
        // formats it.
        string meta = "Uploaded " + FundingText.Stamp(NzClock.ToNz(file.UploadedAt))
            + (file.UploadedByName is { Length: > 0 } by ? " · " + by : string.Empty)
            + (file.FileSizeFormatted is { Length: > 0 } size ? " · " + size : string.Empty);
        return new PaymentDocumentScreen.Document(file.OriginalFileName, meta, category, null, file.Id, false);
    }

    /// <summary>
    /// Kept apart from _failure so that a failed pop-out shows under the list instead of replacing
    /// it.
    /// </summary>
    private string? _popFailure;

    /// <summary>
    /// Download the file and hand it to <see cref="IFileOpener"/> to open in
    /// its own window.
    /// </summary>
    private async Task PopAsync(Guid documentId)
    {
        // Cleared first so that a successful second attempt removes the earlier message.
        _popFailure = null;
        try
        {
            (byte[] bytes, string fileName, string contentType) = await Api.DownloadDocumentAsync(documentId);
            await Files.OpenAsync(fileName, contentType, bytes);
        }
        catch (Exception ex) { _popFailure = ex.ToUserMessage(); }
    }
}
