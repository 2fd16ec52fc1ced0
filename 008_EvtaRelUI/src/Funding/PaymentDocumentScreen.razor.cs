/*
 * Shows one attached document as a dialog laid over its record, with a header of back button,
 * name, meta line, state chip, an optional verify button, and pop-out and save buttons, and a body
 * that shows an error, a loading note, an inline image or PDF, or a fallback note. When the
 * parameters name a different document, OnParametersSetAsync clears the held state, revokes any
 * earlier object URL and downloads the bytes, file name and content type. For images and PDFs
 * within the inline limit, a JavaScript module turns the bytes into an object URL, which the body
 * uses as its source. Save and pop-out reuse the held bytes, or fetch again when none are held.
 * DisposeAsync revokes the URL before disposing the module that made it.
 */
using System;
using System.Threading.Tasks;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Funding;

/// <summary>
/// One attached file, brought up over the record it lives under rather than opened off to the
/// side, with back-to-the-record in the header.
/// </summary>
public class PaymentDocumentScreen : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The parent supplies this; a change of DocumentId is what triggers a fresh download in
    /// OnParametersSetAsync.
    /// </summary>
    [Parameter, EditorRequired] public Document Row { get; set; } = null!;
    /// <summary>
    /// Owned by the parent: while true, the verify button is rendered disabled.
    /// </summary>
    [Parameter] public bool Verifying { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public EventCallback OnVerify { get; set; }

    [Inject] private IFileOpener Files { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private IDownloadSaver Downloads { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// 12 * 1024 * 1024 = 12,582,912 bytes; an image or PDF larger than this gets no object URL and
    /// is not drawn inline.
    /// </summary>
    private const int InlineLimit = 12 * 1024 * 1024;

    /// <summary>
    /// Compared with Row.DocumentId on every parameter set, so re-renders for the same document do
    /// not fetch the file again.
    /// </summary>
    private Guid _loadedFor;
    private byte[]? _bytes;
    private string _fileName = string.Empty;
    private string _contentType = string.Empty;
    private string? _failure;
    private ElementReference _back;
    /// <summary>
    /// Null whenever nothing is drawn inline; the body reads a null here, once bytes are held, as
    /// the file that could not be shown.
    /// </summary>
    private string? _url;
    private IJSObjectReference? _module;

    /// <summary>
    /// Dereferences _bytes, so it is only read once bytes are held; for example, a 13 MB image/png
    /// is false here, gets no URL, and the body shows the could-not-be-shown note.
    /// </summary>
    private bool IsImage => _contentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase) && _bytes!.Length <= InlineLimit;
    /// <summary>
    /// A file counts as a PDF by its content type or by its name, so report.pdf served with another
    /// type still qualifies.
    /// </summary>
    private bool IsPdf => (_contentType.Contains("pdf", StringComparison.OrdinalIgnoreCase)
        || _fileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)) && _bytes!.Length <= InlineLimit;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fp-docscreen");
        builder.AddAttribute(2, "role", "dialog");
        builder.AddAttribute(3, "aria-label", Row.Name);
        // Keydown on the whole dialog goes to OnKeyDown, which turns Escape into OnClose.
        builder.AddAttribute(4, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "fp-dochead");

        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "type", "button");
        builder.AddAttribute(9, "class", "fp-back");
        builder.AddAttribute(10, "title", "Back to the record (Alt+←)");
        builder.AddAttribute(11, "aria-label", "Back to the record");
        builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
        // Kept so OnAfterRenderAsync can move focus to the back button.
        builder.AddElementReferenceCapture(13, value => _back = value);
        builder.AddMarkupContent(14, "‹");
        builder.CloseElement();
        builder.AddMarkupContent(15, "\r\n        ");

        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "fp-titles");
        builder.OpenElement(18, "span");
        builder.AddAttribute(19, "class", "fp-title");
        builder.AddContent(20, Row.Name);
        builder.CloseElement();
        builder.AddMarkupContent(21, "\r\n            ");
        builder.OpenElement(22, "span");
        builder.AddAttribute(23, "class", "fp-k");
        builder.AddContent(24, Row.Meta);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(25, "\r\n        ");

        builder.OpenComponent<DsChip>(26);
        builder.AddComponentParameter(27, "Label", Row.State);
        // A null tone falls back to the "neutral" chip.
        builder.AddComponentParameter(28, "Tone", Row.Tone ?? "neutral");
        builder.CloseComponent();

        // The verify button exists only for rows the user may verify; OnVerify leaves the actual
        // verifying to the parent.
        if (Row.CanVerify)
        {
            builder.OpenElement(29, "button");
            builder.AddAttribute(30, "type", "button");
            builder.AddAttribute(31, "class", "fp-btn");
            builder.AddAttribute(32, "disabled", Verifying);
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnVerify));
            builder.AddContent(34, "Mark verified");
            builder.CloseElement();
        }

        builder.OpenElement(35, "button");
        builder.AddAttribute(36, "type", "button");
        builder.AddAttribute(37, "class", "fp-btn");
        builder.AddAttribute(38, "title", "Open this file in its own window, beside the record");
        builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(PopOutAsync)));
        builder.OpenComponent<DsStrokeIcon>(40);
        builder.AddComponentParameter(41, "Kind", "popout");
        builder.AddComponentParameter(42, "Size", "13px");
        builder.CloseComponent();
        builder.AddMarkupContent(43, "Open in a window\r\n        ");
        builder.CloseElement();
        builder.AddMarkupContent(44, "\r\n        ");

        builder.OpenElement(45, "button");
        builder.AddAttribute(46, "type", "button");
        builder.AddAttribute(47, "class", "fp-btn");
        builder.AddAttribute(48, "title", "Save a copy of this file where you choose");
        builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(SaveCopyAsync)));
        builder.OpenComponent<DsStrokeIcon>(50);
        builder.AddComponentParameter(51, "Kind", "download");
        builder.AddComponentParameter(52, "Size", "13px");
        builder.CloseComponent();
        builder.AddMarkupContent(53, "Save a copy\r\n        ");
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(54, "\r\n    ");

        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "fp-docbody");
        // Branch order matters: an error beats everything, then missing bytes mean the fetch is
        // still running, then a missing URL means no inline view.
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(57);
            builder.AddComponentParameter(58, "Title", "The file did not open");
            builder.AddComponentParameter(59, "Message", failure);
            builder.CloseComponent();
        }
        else if (_bytes is null)
        {
            builder.AddMarkupContent(60, "<span class=\"fp-k\">Reading the file…</span>");
        }
        else if (_url is null)
        {
            builder.OpenElement(61, "span");
            builder.AddAttribute(62, "class", "fp-docnone");
            builder.OpenElement(63, "span");
            builder.AddAttribute(64, "class", "fp-v");
            builder.AddContent(65, Row.Name);
            builder.CloseElement();
            builder.AddMarkupContent(66, "\r\n                ");
            builder.AddMarkupContent(67, "<span class=\"fp-k\">This file could not be shown inside the record. Open it in a window to read it against the record behind this.</span>");
            builder.CloseElement();
        }
        else if (IsImage)
        {
            builder.OpenElement(68, "img");
            builder.AddAttribute(69, "class", "fp-docimg");
            builder.AddAttribute(70, "src", _url);
            builder.AddAttribute(71, "alt", Row.Name);
            builder.CloseElement();
        }
        else if (IsPdf)
        {
            builder.OpenElement(72, "iframe");
            builder.AddAttribute(73, "class", "fp-docframe");
            builder.AddAttribute(74, "src", _url);
            builder.AddAttribute(75, "title", Row.Name);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(76, "span");
            builder.AddAttribute(77, "class", "fp-docnone");
            builder.OpenElement(78, "span");
            builder.AddAttribute(79, "class", "fp-v");
            builder.AddContent(80, Row.Name);
            builder.CloseElement();
            builder.AddMarkupContent(81, "\r\n                ");
            builder.AddMarkupContent(82, "<span class=\"fp-k\">A file of this kind is not drawn here. Open it in a window to read it against the record behind this.</span>");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Runs on every parameter set but does work only when the document changes; clearing _bytes
    /// first makes the body show the loading note until the download ends.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (_loadedFor == Row.DocumentId) return;
        _loadedFor = Row.DocumentId;
        _bytes = null;
        _failure = null;
        // The old URL is revoked before the new fetch so a previous document's blob is not kept
        // alive or shown under the new name.
        await ReleaseUrlAsync();
        // Any download or URL failure ends up as a user message in _failure, which the body shows
        // in place of the file.
        try
        {
            (var bytes, _fileName, _contentType) = await Api.DownloadDocumentAsync(Row.DocumentId);
            _bytes = bytes;
            // Only inline-drawable files get an object URL; everything else is offered through the
            // header buttons.
            if (IsPdf || IsImage) await HoldAsync();
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
    }

    private async Task HoldAsync()
    {
        try
        {
            // The module is imported once and reused for later documents and for revoking.
            _module ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/docview.js");
            // PDFs are always typed as application/pdf so the frame's viewer handles them,
            // including files recognised only by their .pdf name.
            _url = await _module.InvokeAsync<string>("toObjectUrl", _bytes, IsPdf ? "application/pdf" : _contentType);
        }
        catch { _url = null; } // The reader holds the file inside the record, or says so — it never holds a half-formed page.
    }

    /// <summary>
    /// Clears the URL even when there is no module or revoking throws, so a stale URL is never
    /// rendered.
    /// </summary>
    private async Task ReleaseUrlAsync()
    {
        if (_url is null || _module is null) { _url = null; return; }
        try { await _module.InvokeVoidAsync("revoke", _url); } catch { }
        _url = null;
    }

    /// <summary>
    /// The URL is revoked first because revoking needs the module that is disposed next; errors in
    /// either step are swallowed.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await ReleaseUrlAsync();
        if (_module is not null) try { await _module.DisposeAsync(); } catch { }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Taking focus means the keyboard's Escape closes *this* and not the page behind it.
        if (firstRender) await _back.FocusAsync();
    }

    /// <summary>
    /// Only Escape closes; every other key is ignored.
    /// </summary>
    private Task OnKeyDown(KeyboardEventArgs e)
        => e.Key == "Escape" ? OnClose.InvokeAsync() : Task.CompletedTask;

    /// <summary>
    /// Uses the held bytes when present, otherwise downloads again, so saving works while loading
    /// or after a failed inline view; a blank file name falls back to Row.Name.
    /// </summary>
    private async Task SaveCopyAsync()
    {
        try
        {
            byte[] bytes;
            string fileName;
            if (_bytes is { } held) (bytes, fileName) = (held, _fileName);
            else (bytes, fileName, _) = await Api.DownloadDocumentAsync(Row.DocumentId);
            await Downloads.SaveAsync(new[] { (string.IsNullOrWhiteSpace(fileName) ? Row.Name : fileName, bytes) });
        }
        catch (SaveCancelledException) { } // The user put the save dialog away.
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
    }

    /// <summary>
    /// Same reuse-or-fetch pattern as saving; a failure sets _failure, and since the handler runs
    /// as an EventCallback the component re-renders and the body swaps to the error.
    /// </summary>
    private async Task PopOutAsync()
    {
        try
        {
            byte[] bytes;
            string fileName, contentType;
            if (_bytes is { } held) (bytes, fileName, contentType) = (held, _fileName, _contentType);
            else (bytes, fileName, contentType) = await Api.DownloadDocumentAsync(Row.DocumentId);
            await Files.OpenAsync(fileName, contentType, bytes);
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
    }

    /// <summary>
    /// The file on display.
    /// </summary>
    /// <param name="Name">The document's name.</param>
    /// <param name="Meta">The line shown beneath the name.</param>
    /// <param name="State">The document's state.</param>
    /// <param name="Tone">The chip tone naming that state.</param>
    /// <param name="DocumentId">The document's record identifier, used to fetch the file.</param>
    /// <param name="CanVerify">Whether the signed-in user may mark this file verified.</param>
    public sealed record Document(string Name, string Meta, string State, string? Tone, Guid DocumentId, bool CanVerify);
}
