/*
 * Lists the files attached to one service claim and shows one of them inside the window, with
 * buttons to open or save any of them. OnParametersSetAsync fetches the list once per claim and
 * passes a starting file to ShowAsync. ShowAsync downloads the bytes and, for PDFs and images
 * within InlineLimit, gets a blob URL from a JavaScript module for the img or iframe that
 * RenderBody draws. Each ShowAsync call bumps _showVersion so a slower earlier download is
 * discarded, and releases the previous URL through ReleaseAsync. OpenExternallyAsync and
 * SaveCopyAsync reuse the bytes already held for the current file, and DisposeAsync revokes the
 * last URL and disposes the module.
 */
using Raldalio.Application.DTOs.Documents;
using Raldalio.Client;
using Raldalio.Client.Funding;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Funding;

/// <summary>The invoice the operator is reading, drawn inside the window rather than beside it.</summary>
/// <remarks>
/// The declaration says a copy of every invoice is uploaded, so a claim with nothing attached is called out.
///
/// Every claim's files are fetched; the one that answers the declaration is shown by default and the
/// others can be picked from the list.
///
/// A file with no DocumentId on the invoice row is found by taking the one uploaded as that claim's
/// invoice, and failing that the first file attached.
///
/// The bytes are fetched once per file and handed on as a blob URL whose lifetime this page owns, and
/// switching documents releases the one before.
/// </remarks>
public class InvoiceWindowView : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The largest file turned into a blob URL in the browser. A larger file is offered as a save or a
    /// hand-off to the viewer the machine already has rather than read alongside.
    /// </summary>
    private const int InlineLimit = 12 * 1024 * 1024;

    /// <summary>
    /// The claim id whose files were last requested, compared in OnParametersSetAsync so the list
    /// is fetched only when the claim changes.
    /// </summary>
    private int _loadedFor;
    /// <summary>
    /// Null until the list arrives, which renders "Reading the attached files…"; an empty list
    /// renders the nothing-attached warning instead.
    /// </summary>
    private List<DocumentListDto>? _documents;
    private DocumentListDto? _current;
    /// <summary>
    /// Null while a download is in flight or after one fails; once set, Open in its app and Save a
    /// copy reuse it for the current file instead of downloading again.
    /// </summary>
    private byte[]? _bytes;
    /// <summary>
    /// A blob URL made through the module; it is revoked by ReleaseAsync before another replaces
    /// it, and on dispose.
    /// </summary>
    private string? _url;
    /// <summary>
    /// Set from each finished download and read by IsImage and IsPdf.
    /// </summary>
    private string _contentType = string.Empty;
    /// <summary>
    /// A failure to fetch the file list; when set, it replaces the whole window below the record
    /// link.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// A failure for one file, set by ShowAsync, OpenExternallyAsync or SaveCopyAsync, and drawn in
    /// the body area.
    /// </summary>
    private string? _previewFailure;
    /// <summary>
    /// Counts calls to ShowAsync, so a download that finishes after a later choice is dropped.
    /// </summary>
    private int _showVersion;

    #region Injected services

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    [Inject] private IJSRuntime Js { get; set; } = default!;

    [Inject] private IFileOpener Files { get; set; } = default!;

    [Inject] private IDownloadSaver Downloads { get; set; } = default!;

    #endregion

    /// <summary>The record being read and the screen this sits on top of.</summary>
    [Parameter, EditorRequired]
    public InvoiceWindowRecord Record { get; set; } = default!;

    #region Derived display values

    /// <summary>
    /// Imported on the first inline preview and cached in _module for the life of the page.
    /// </summary>
    private const string DocumentModule = "./_content/EvtaRel.UI/docview.js";

    private IJSObjectReference? _module;

    private bool IsImage => _contentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A file whose name ends in .pdf counts as a PDF even when the server reports another content
    /// type; ShowAsync then builds its blob as application/pdf so the iframe can draw it.
    /// </summary>
    private bool IsPdf => _contentType.Contains("pdf", StringComparison.OrdinalIgnoreCase)
        || (_current?.OriginalFileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ?? false);

    #endregion

    #region Markup

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "iw");

        builder.OpenComponent<RecordOpen>(2);
        builder.AddComponentParameter(3, "Kind", "Claim");
        builder.AddComponentParameter(4, "Id", Record.ClaimId);
        builder.CloseComponent();

        // The states are tested in order: list failure, list still loading, nothing attached, then
        // the file rows with the body below them.
        if (_failure is { } failure)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "iw-pad");
            builder.OpenComponent<DsStateInlineError>(7);
            builder.AddComponentParameter(8, "Title", "The invoice did not open");
            builder.AddComponentParameter(9, "Message", failure);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_documents == null)
        {
            builder.AddMarkupContent(10, "<div class=\"iw-pad\"><span class=\"fp-k\">Reading the attached files…</span></div>");
        }
        else if (_documents.Count == 0)
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "iw-pad");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "fp-foot fp-foot-first");
            builder.AddAttribute(15, "data-tone", "warn");
            builder.AddMarkupContent(16, "<span aria-hidden=\"true\">▲</span>");
            builder.OpenElement(17, "span");
            builder.AddContent(18, "Nothing is attached to ");
            builder.AddContent(19, Record.Reference);
            builder.AddContent(20, ". The declaration says a copy of every invoice is uploaded.");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "iw-files");
            // Each row opens its own region, so the fixed sequence numbers inside RenderFile do
            // not collide across rows or with this method.
            foreach (var file in _documents)
            {
                RenderFile(builder, file);
            }

            builder.CloseElement();

            RenderBody(builder);
        }

        builder.CloseElement();
    }

    private void RenderFile(RenderTreeBuilder builder, DocumentListDto file)
    {
        // Marks the row of the file being shown, through data-on and aria-pressed; a null data-on
        // leaves the attribute out.
        var on = _current?.Id == file.Id;

        builder.OpenRegion(100);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "iw-file");
        builder.AddAttribute(2, "data-on", on ? "1" : null);

        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "type", "button");
        builder.AddAttribute(5, "class", "iw-name");
        builder.AddAttribute(6, "aria-pressed", on ? "true" : "false");
        // Clicking the name of the file already shown does nothing once its bytes are here,
        // because ShowAsync returns early.
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowAsync(file)));
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "fp-v");
        builder.AddContent(10, file.OriginalFileName);
        builder.CloseElement();
        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "fp-k");
        builder.AddContent(13, Meta(file));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<DsChip>(14);
        // A category with no entry in ClaimFiles.Labels gets the chip "On file".
        builder.AddComponentParameter(15, "Label", ClaimFiles.Labels.TryGetValue(file.Category, out var label) ? label : "On file");
        builder.CloseComponent();

        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "type", "button");
        builder.AddAttribute(18, "class", "fp-btn");
        builder.AddAttribute(19, "title", "Open this file in the viewer this computer uses for it");
        builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenExternallyAsync(file)));
        builder.AddContent(21, "Open in its app");
        builder.CloseElement();

        builder.OpenElement(22, "button");
        builder.AddAttribute(23, "type", "button");
        builder.AddAttribute(24, "class", "fp-btn");
        builder.AddAttribute(25, "title", "Save a copy of this file where you choose");
        builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveCopyAsync(file)));
        builder.AddContent(27, "Save a copy");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderBody(RenderTreeBuilder builder)
    {
        builder.OpenRegion(200);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "iw-body");
        // No bytes and no failure means the download is still running. The failure branch comes
        // before the URL branches, so an error from Open in its app or Save a copy also replaces a
        // preview already on screen.
        if (_bytes == null && _previewFailure == null)
        {
            builder.AddMarkupContent(2, "<span class=\"fp-k\">Reading the file…</span>");
        }
        else if (_previewFailure is { } previewFailure)
        {
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "fp-docnone");
            builder.AddMarkupContent(5, "<span class=\"fp-v\">This file could not be shown here.</span>");
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "fp-k");
            builder.AddContent(8, previewFailure);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_url != null && IsImage)
        {
            builder.OpenElement(9, "img");
            builder.AddAttribute(10, "class", "fp-docimg");
            builder.AddAttribute(11, "src", _url);
            builder.AddAttribute(12, "alt", _current?.OriginalFileName);
            builder.CloseElement();
        }
        else if (_url != null)
        {
            builder.OpenElement(13, "iframe");
            builder.AddAttribute(14, "class", "fp-docframe");
            builder.AddAttribute(15, "src", _url);
            builder.AddAttribute(16, "title", _current?.OriginalFileName);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "fp-docnone");
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "fp-v");
            builder.AddContent(21, _current?.OriginalFileName);
            builder.CloseElement();
            builder.AddMarkupContent(22, "<span class=\"fp-k\">A file of this kind is not drawn here. Open it in its app to read it beside the record.</span>");
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    #endregion

    #region Loading, choosing a document and releasing the previous one

    /// <inheritdoc />
    protected override async Task OnParametersSetAsync()
    {
        if (_loadedFor == Record.ClaimId)
        {
            return;
        }

        // Recorded before the await so that another parameter pass during the fetch does not start
        // a second load for the same claim.
        _loadedFor = Record.ClaimId;
        try
        {
            var all = await Api.GetDocumentsForEntityAsync("ServiceClaim", Record.ClaimId.ToString());
            _documents = all;

            // Prefer the file the declaration names, then the one uploaded as the invoice itself.
            var start = all.FirstOrDefault(d => Record.DocumentId != null && d.Id == Record.DocumentId)
                        ?? all.FirstOrDefault(d => string.Equals(d.Category, "ClaimInvoice", StringComparison.OrdinalIgnoreCase))
                        ?? all.FirstOrDefault();
            // With an empty list nothing is shown, and the render falls to the nothing-attached
            // warning.
            if (start != null)
            {
                await ShowAsync(start);
            }
        }
        catch (Exception ex)
        {
            // Only the list fetch can fail into here, since ShowAsync catches its own download
            // errors.
            _failure = ex.ToUserMessage();
        }
    }

    /// <summary>
    /// Builds the row's second line, for example "Uploaded &lt;stamp&gt; · 1.2 MB" when no uploader
    /// name is recorded; an empty name or size drops that part and its separator.
    /// </summary>
    private static string Meta(DocumentListDto file)
    {
        var when = FundingText.Stamp(Raldalio.Core.Time.NzClock.ToNz(file.UploadedAt));
        var who = file.UploadedByName;
        var by = who is { Length: > 0 } ? " · " + who : string.Empty;
        var size = file.FileSizeFormatted;
        return "Uploaded " + when + by + (size is { Length: > 0 } ? " · " + size : string.Empty);
    }

    private async Task ShowAsync(DocumentListDto file)
    {
        // If the bytes are still null, because the download is running or failed, picking the same
        // file again starts a new download.
        if (_current?.Id == file.Id && _bytes != null)
        {
            return;
        }

        _current = file;
        // Any later call raises _showVersion, so the checks below tell this call that its result
        // is stale.
        var version = ++_showVersion;
        // Cleared before releasing the old URL so the body shows "Reading the file…" rather than
        // the previous document.
        _bytes = null;
        _previewFailure = null;
        await ReleaseAsync();
        // Renders the loading state now, before the download await, so the row highlight and
        // placeholder move at once.
        StateHasChanged();
        try
        {
            var (bytes, name, contentType) = await Api.DownloadDocumentAsync(file.Id);
            // A later choice was made during the download, so these bytes are dropped and that
            // choice's state is left alone.
            if (version != _showVersion)
            {
                return;
            }

            _bytes = bytes;
            _contentType = contentType;
            // InlineLimit is 12,582,912 bytes: a file of exactly that size is drawn inline, and
            // one byte more falls to the "not drawn here" placeholder.
            if (bytes.Length <= InlineLimit && (IsPdf || IsImage))
            {
                _module ??= await Js.InvokeAsync<IJSObjectReference>("import", DocumentModule);
                var url = await _module.InvokeAsync<string>("toObjectUrl", bytes, IsPdf ? "application/pdf" : contentType);
                // The choice changed during the JavaScript call, so the URL just made is revoked
                // at once rather than kept.
                if (version != _showVersion)
                {
                    await _module.InvokeVoidAsync("revoke", url);
                    return;
                }

                _url = url;
            }
        }
        catch (Exception ex)
        {
            // Errors from a superseded choice are not shown over the current one.
            if (version == _showVersion)
            {
                _previewFailure = ex.ToUserMessage();
            }
        }
    }

    private async Task OpenExternallyAsync(DocumentListDto file)
    {
        try
        {
            // For the file already shown, the held bytes are used with its original file name; for
            // any other file, the name and type come from the download.
            var (bytes, name, contentType) = _current?.Id == file.Id && _bytes != null
                ? (_bytes, file.OriginalFileName, _contentType)
                : await Api.DownloadDocumentAsync(file.Id);
            await Files.OpenAsync(name, contentType, bytes);
        }
        catch (Exception ex)
        {
            _previewFailure = ex.ToUserMessage();
        }
    }

    private async Task SaveCopyAsync(DocumentListDto file)
    {
        try
        {
            byte[] bytes;
            string name;
            // Same reuse rule as Open in its app: only the current file with its bytes loaded
            // skips the download.
            if (_current?.Id == file.Id && _bytes != null)
            {
                bytes = _bytes;
                name = file.OriginalFileName;
            }
            else
            {
                (bytes, name, _) = await Api.DownloadDocumentAsync(file.Id);
            }

            // A blank name from the server falls back to the file's original name.
            await Downloads.SaveAsync((string.IsNullOrWhiteSpace(name) ? file.OriginalFileName : name, bytes));
        }
        catch (SaveCancelledException)
        {
            // Choosing not to save is not a failure.
        }
        catch (Exception ex)
        {
            _previewFailure = ex.ToUserMessage();
        }
    }

    private async Task ReleaseAsync()
    {
        // A URL is only ever made after the module exists, so with no module there is nothing to
        // revoke and the field is just cleared.
        if (_url == null || _module == null)
        {
            _url = null;
            return;
        }

        try
        {
            await _module.InvokeVoidAsync("revoke", _url);
        }
        catch
        {
            // The document may have already gone; the address dies with the page either way.
        }

        _url = null;
    }

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
        // Revokes the last blob URL before the module that made it is disposed.
        await ReleaseAsync();
        if (_module != null)
        {
            try
            {
                await _module.DisposeAsync();
            }
            catch
            {
                // The module may already be gone.
            }
        }
    }

    #endregion
}
