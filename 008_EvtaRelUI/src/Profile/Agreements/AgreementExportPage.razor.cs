/*
 * Routed Blazor page that loads one service agreement record, the values AgreementSheet reads
 * through ReadInkAsync and a letterhead, then renders a print desk made of a toolbar and an
 * AgreementSheet. A load failure replaces the desk with an inline error, and a loading block shows
 * until the record arrives. Print and Save as PDF both pass the sheet's element and footer texts
 * to a lazily imported JS module, and saving then hands a file name to the export service while a
 * small state enum drives the toolbar status. A cascading freshness tracker can trigger reloads,
 * and disposal unregisters from it and releases the module.
 */
using Raldalio.Client;
using Raldalio.Core.Agreements;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Profile.Agreements;

[Layout(typeof(EvtaRel.UI.Shell.AppLayout))]
[Route("/people/{ClientId:int}/agreements/{AgreementId:int}/export")]
public class AgreementExportPage : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Null until the first successful load; the render treats null as "still loading" unless a
    /// failure is set.
    /// </summary>
    private Raldalio.Application.DTOs.Agreements.AgreementRecordDto? _r;
    /// <summary>
    /// Each load passes the previous result back into ReadInkAsync and replaces this field with
    /// what it returns.
    /// </summary>
    private Dictionary<int, string> _ink = new();
    /// <summary>
    /// Fetched only while still null, so reloads keep the first letterhead that was read.
    /// </summary>
    private Raldalio.Application.DTOs.Comms.CommsPrintLetterheadDto? _letterhead;
    private string? _failure;
    private AgreementSheet? _sheet;

    /// <summary>
    /// Cached after the first import; null means the module was never imported, which lets
    /// DisposeAsync skip all JS calls.
    /// </summary>
    private IJSObjectReference? _module;
    private Act _act = Act.Idle;
    /// <summary>
    /// Path returned by the export service; OpenSaved does nothing while it is null.
    /// </summary>
    private string? _saved;
    private FreshnessSource? _freshnessSource;

    [Parameter] public int ClientId { get; set; }
    [Parameter] public int AgreementId { get; set; }

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    [Inject] private IDocumentExport Export { get; set; } = default!;
    [Inject] private IJSRuntime Js { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// True only for the Signed and Active steps, and false while no record is loaded; it drives
    /// the draft label, the middle footer, the file name suffix and the sheet's Final parameter.
    /// </summary>
    private bool Final => _r?.Step is AgreementStep.Signed or AgreementStep.Active;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pexp");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "pexp-desk");

        // The failure branch wins over the record, so a reload that fails after an earlier success
        // shows the error even though _r still holds the old record.
        var failure = _failure;
        var r = _r;
        if (failure is not null)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "pexp-load");
            builder.OpenComponent<DsStateInlineError>(6);
            builder.AddComponentParameter(7, "Title", "The agreement could not be opened for printing");
            builder.AddComponentParameter(8, "Message", failure);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (r is null)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "pexp-load");
            builder.OpenComponent<DsStateLoading>(11);
            builder.AddComponentParameter(12, "Variant", "block");
            builder.AddComponentParameter(13, "Height", (int?)120);
            builder.AddComponentParameter(14, "Label", "Making the document");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "pexp-bar");

            builder.OpenElement(17, "b");
            builder.AddMarkupContent(18, "Service agreement · ");
            builder.AddContent(19, r.ClientName);
            builder.CloseElement();

            builder.OpenElement(21, "i");
            builder.AddContent(22, "A4");
            // A record in any other step shows "A4 · Draft".
            builder.AddContent(23, Final ? "" : " · Draft");
            builder.CloseElement();

            builder.OpenComponent<DsRecordId>(25);
            builder.AddComponentParameter(26, "Kind", "Service agreement");
            builder.AddComponentParameter(27, "Id", (object)r.Id);
            builder.CloseComponent();

            builder.AddMarkupContent(28, "<span class=\"pexp-sp\"></span>");

            // Idle renders nothing here, so the status span appears only after a save has started.
            switch (_act)
            {
                case Act.Working:
                    builder.AddMarkupContent(29, "<span class=\"pexp-act\" data-s=\"working\" role=\"status\">Making the PDF…</span>");
                    break;
                case Act.Done:
                    builder.OpenElement(30, "span");
                    builder.AddAttribute(31, "class", "pexp-act");
                    builder.AddAttribute(32, "data-s", "done");
                    builder.AddAttribute(33, "role", "status");
                    builder.AddContent(34, "Saved as ");
                    // Only the last segment of the saved path is shown.
                    builder.AddContent(35, Path.GetFileName(_saved));
                    builder.OpenElement(36, "button");
                    builder.AddAttribute(37, "type", "button");
                    builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSaved));
                    builder.AddContent(39, "Open it");
                    builder.CloseElement();
                    builder.CloseElement();
                    break;
                case Act.Failed:
                    builder.OpenElement(40, "span");
                    builder.AddAttribute(41, "class", "pexp-act");
                    builder.AddAttribute(42, "data-s", "failed");
                    builder.AddAttribute(43, "role", "alert");
                    builder.AddContent(44, "The PDF could not be made.");
                    builder.OpenElement(45, "button");
                    builder.AddAttribute(46, "type", "button");
                    builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                    builder.AddContent(48, "Try again");
                    builder.CloseElement();
                    builder.CloseElement();
                    break;
            }

            builder.OpenElement(49, "button");
            builder.AddAttribute(50, "type", "button");
            builder.AddAttribute(51, "class", "pexp-bt");
            builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrintAsync));
            builder.AddContent(53, "Print");
            builder.CloseElement();

            // The button is rendered only when the export service reports PDF support, and it is
            // disabled while a save runs; SaveAsync also guards against re-entry.
            if (Export.CanSavePdf)
            {
                builder.OpenElement(54, "button");
                builder.AddAttribute(55, "type", "button");
                builder.AddAttribute(56, "class", "pexp-bt");
                builder.AddAttribute(57, "data-p", "1");
                builder.AddAttribute(58, "disabled", _act == Act.Working);
                builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                builder.AddContent(60, "Save as PDF");
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.OpenComponent<AgreementSheet>(61);
            builder.AddComponentParameter(62, "Record", r);
            builder.AddComponentParameter(63, "Ink", (IReadOnlyDictionary<int, string>)_ink);
            builder.AddComponentParameter(64, "Letterhead", _letterhead);
            builder.AddComponentParameter(65, "Final", Final);
            // _sheet is filled after render, so Print and Save send a null element if the sheet
            // has not rendered yet.
            builder.AddComponentReferenceCapture(66, value => _sheet = (AgreementSheet)value);
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Registration happens before the first load so that LoadAsync can report Loaded to the
        // source. Reloads come from the tracker rather than from a UI event, so the re-render goes
        // through InvokeAsync. Without a cascading tracker, no reloads happen.
        _freshnessSource = Freshness?.Register(async () =>
        {
            await LoadAsync();
            await InvokeAsync(StateHasChanged);
        });
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Clearing the error first lets a successful reload remove an earlier failure.
        _failure = null;
        try
        {
            var r = await Api.GetAgreementRecordAsync(AgreementId);
            _ink = await AgreementSheet.ReadInkAsync(Api, r, _ink);
            _letterhead ??= await AgreementSheet.ReadLetterheadAsync(Api);
            // The record is assigned only after all three reads succeed, so any failure leaves the
            // previous record in place.
            _r = r;
            _freshnessSource?.Loaded();
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
    }

    private string FooterLeft
        => AgreementSheet.FooterLeft(_r);

    /// <summary>
    /// Non-final documents carry "DRAFT" in the middle footer, and final ones carry no middle
    /// footer.
    /// </summary>
    private string? FooterMid => Final ? null : "DRAFT";

    /// <summary>
    /// The module is imported on first use and reused for later print, save and dispose calls.
    /// </summary>
    private async Task<IJSObjectReference> ModuleAsync()
        => _module ??= await Js.InvokeAsync<IJSObjectReference>(
            "import", "./_content/EvtaRel.UI/plan-export.js");

    private async Task PrintAsync()
    {
        var m = await ModuleAsync();
        await m.InvokeVoidAsync(
            "print",
            _sheet?.Element, FooterLeft, FooterMid);
    }

    private async Task SaveAsync()
    {
        if (_act == Act.Working) return;
        _act = Act.Working;
        // Renders at once so the working status and the disabled button appear before the JS and
        // export calls are awaited.
        StateHasChanged();

        var m = await ModuleAsync();
        try
        {
            // "prepare" runs before the save, and "finish" runs in finally whether the save
            // succeeded or failed. A JSException from finish is ignored so it cannot overwrite the
            // Done or Failed state.
            await m.InvokeVoidAsync(
                "prepare", _sheet?.Element, FooterLeft, FooterMid);
            _saved = await Export.SavePdfAsync(FileName, false);
            _act = Act.Done;
        }
        catch (Exception)
        {
            _act = Act.Failed;
        }
        finally
        {
            try { await m.InvokeVoidAsync("finish"); }
            catch (JSException) { }
        }
    }

    private string FileName
    {
        get
        {
            // Runs of spaces collapse because empty entries are dropped: a name "A  B" becomes
            // "A_B", giving "A_B_Service_agreement_<today>_DRAFT.pdf" for a non-final record. The
            // record is only non-null-asserted here because the save buttons exist only once a
            // record is loaded.
            var name = string.Join("_",
                _r!.ClientName.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            // Uses the local date in yyyy-MM-dd form.
            var date = DateTime.Today.ToString("yyyy-MM-dd");
            return name + "_Service_agreement_" + date + (Final ? "" : "_DRAFT") + ".pdf";
        }
    }

    private void OpenSaved()
    {
        if (_saved is not null) Export.Open(_saved);
    }

    public async ValueTask DisposeAsync()
    {
        // Unregisters from the tracker first so no reload callback runs after disposal.
        _freshnessSource?.Dispose();
        if (_module is null) return;
        try
        {
            // Calls finish once more before releasing the module, and ignores disconnect and JS
            // errors during teardown.
            await _module.InvokeVoidAsync("finish");
            await _module.DisposeAsync();
        }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
    }

    /// <summary>
    /// Progress of the PDF save; Idle holds only until the first save starts.
    /// </summary>
    private enum Act
    {
        Idle,
        Working,
        Done,
        Failed,
    }
}
