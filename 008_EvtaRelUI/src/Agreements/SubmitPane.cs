using Raldalio.Application.DTOs.Agreements;
using Raldalio.Application.DTOs.Comms;
using Raldalio.Client;
using Raldalio.Client.Export;
using Raldalio.Core;
using Raldalio.Core.Agreements;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile.Agreements;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Agreements;

/// <summary>
/// The sidebar's Submit pane: the agreements each of the organisation's clients has signed, and
/// whether each one reached its NASC.
///   <para>Sending a row does everything one press owed. It makes the agreement's own PDF and
///   attaches it to the mail, or does not send. A mail that cannot be handed over still records the
///   submission, and the result says exactly which of the three it was.</para>
///   <para>Reopen puts a sent agreement back to Not sent, against its own record; what it does not do
///   is pull a mail back out of an inbox.</para>
/// </summary>
public class SubmitPane : ComponentBase, IAsyncDisposable
{
    const string Note = "Every agreement your organisation has signed, and whether it has reached its NASC. Sending is one "
        + "press: it makes the agreement's PDF, opens the mail in your mail program with it attached, and records the "
        + "submission at the same time — there is no second button to remember afterwards. What the app cannot do is "
        + "watch the mail leave, so a date in Sent to NASC reads \"unverified\" and means somebody pressed send here, "
        + "not that the NASC has it. If a mail never went, put the agreement back from its own record and it reads Not "
        + "sent again. A superseded row names the version that replaced it, because that one is not on this screen.";

    /// <summary>
    /// Set in <c>OnParametersSetAsync</c> so a change of version reloads the list.
    /// </summary>
    int _appliedVersion = -1;

    /// <summary>
    /// The workspace's status pill reloads the list in place — a brand-new agreement arrives without
    /// anyone touching Save or Send, so this pane is the one that needs to know.
    /// </summary>
    EvtaRel.UI.Services.FreshnessSource? _freshnessSource;

    /// <summary>
    /// This is paired with _appliedVersion: a switch between all and unsent-only reloads the list
    /// just as a version change does.
    /// </summary>
    bool _appliedUnsentOnly;

    [Parameter] public EventCallback<(int? Loaded, int? Total)> CountChanged { get; set; }
    [Parameter] public int Version { get; set; }
    [Parameter] public bool CanSend { get; set; }
    [Parameter] public bool CanAuthor { get; set; }
    [Parameter] public bool UnsentOnly { get; set; }
    /// <summary>Raised after a successful send or reopen, so the sidebar drops its now-stale unsent count badge.</summary>
    [Parameter] public EventCallback OnSent { get; set; }

    [Inject] EvtaRel.UI.Services.SaveStatus.SaveStatusState SaveStatus { get; set; } = default!;
    [Inject] IJSRuntime Js { get; set; } = default!;
    [Inject] EvtaRel.UI.Services.IDocumentExport Export { get; set; } = default!;
    [Inject] EvtaRel.UI.Services.IMailDrafter Mail { get; set; } = default!;
    [Inject] Raldalio.Client.IRaldalioApiClient Api { get; set; } = default!;
    [Inject] IServiceProvider Provider { get; set; } = default!;

    EvtaRel.UI.Services.KeptLoad? _kept;
    /// <summary>
    /// KeptLoad is resolved lazily, on first use from the render or a load.
    /// </summary>
    EvtaRel.UI.Services.KeptLoad Kept => _kept ??= EvtaRel.UI.Services.KeptLoad.For(Provider);

    List<SubmitRow> _rows = [];
    DsDataGrid<SubmitRow>? _grid;
    static readonly GridSort _initialSort = new("signed", true);

    static readonly IReadOnlyList<GridColumn<SubmitRow>> _columns =
    [
        new()
        {
            Key = "client", FilterSection = "Who", Label = "Client", Width = "minmax(190px,1.3fr)",
            Value = r => r.Client, Sub = r => r.Reference,
            FilterKind = GridFilterKind.Picker, Groupable = true, Noun = "client",
            SubField = new GridSubField("ref", "Reference", "reference"),
        },
        new()
        {
            Key = "line", FilterSection = "What", Label = "Service line", Width = "minmax(150px,1fr)",
            Value = r => r.ServiceLine, Filter = true, Groupable = true, Noun = "service line",
            AllLabel = "Any service line",
        },
        new()
        {
            Key = "manager", FilterSection = "Who", Label = "Service manager", Width = "minmax(150px,1fr)",
            Value = r => r.ServiceManager, Filter = true, Groupable = true, Noun = "service manager",
            AllLabel = "Any service manager",
        },
        new()
        {
            Key = "nasc", FilterSection = "Who", Label = "NASC", Width = "minmax(140px,0.9fr)",
            Value = r => r.Nasc, Tone = "muted", Filter = true, Groupable = true, Noun = "NASC",
            AllLabel = "Any NASC",
        },
        new()
        {
            Key = "status", FilterSection = "Status", Label = "Status", Width = "180px",
            Value = r => r.Status, Filter = true, Groupable = true, Noun = "status", AllLabel = "Any status",
            PanelFirst = true,
            Render = row => builder =>
            {
                // A superseded row shows its status muted, with the replacing version beneath it,
                // because that version is not listed on this screen.
                if (row.IsSuperseded)
                {
                    builder.OpenElement(0, "span");
                    builder.AddAttribute(1, "class", "dsg-v sa-muted");
                    builder.AddAttribute(2, "title", row.Status);
                    builder.AddContent(3, row.Status);
                    builder.CloseElement();
                    if (!string.IsNullOrEmpty(row.SupersededBy))
                    {
                        builder.OpenElement(4, "span");
                        builder.AddAttribute(5, "class", "dsg-k");
                        builder.AddAttribute(6, "title", row.SupersededBy);
                        builder.AddContent(7, row.SupersededBy);
                        builder.CloseElement();
                    }
                }
                else
                {
                    builder.OpenElement(8, "span");
                    builder.AddAttribute(9, "class", "dsg-v sa-strong");
                    builder.AddAttribute(10, "title", row.StatusLine);
                    builder.AddContent(11, row.StatusLine);
                    builder.CloseElement();
                }
            },
        },
        new()
        {
            Key = "signed", FilterSection = "When", Label = "Signed", Width = "195px",
            Value = r => r.Signed, SortValue = r => (IComparable)r.SignedSort, Mono = true, Tone = "muted",
            Noun = "signing date", FilterKind = GridFilterKind.Range,
            RangeValue = r => r.SignedSort == 0 ? null : r.SignedSort,
        },
        new()
        {
            Key = "sent", FilterSection = "Status", Label = "Sent to NASC", Width = "195px",
            Value = r => r.Sent, SortValue = r => (IComparable)r.SentSort, Mono = true, Noun = "send date",
            FilterKind = GridFilterKind.Range,
            RangeValue = r => r.SentSort == 0 ? null : r.SentSort,
            Render = row => builder =>
            {
                // The whitespace markup is rendered before the span, as the first output of this
                // cell.
                builder.AddMarkupContent(0, "\r\n                ");
                builder.OpenElement(1, "span");
                // An unsent row gets the warning tone. A sent row keeps only "dsg-v ".
                builder.AddAttribute(2, "class", "dsg-v " + (row.IsSent ? null : "sa-warn"));
                builder.AddAttribute(3, "title", row.Sent);
                builder.AddContent(4, row.Sent);
                builder.CloseElement();
                if (!string.IsNullOrEmpty(row.SentSub))
                {
                    builder.OpenElement(5, "span");
                    builder.AddAttribute(6, "class", "dsg-k");
                    builder.AddAttribute(7, "title", row.SentSub);
                    builder.AddContent(8, row.SentSub);
                    builder.CloseElement();
                }
            },
        },
        GridColumn<SubmitRow>.RecordId(r => r.Id),
    ];
    GridLoading? _loading;
    string? _failure;
    string? _error;
    string? _note;
    string? _outcomeWord;
    string _outcomeTone = "ok";
    bool _wordingSaved;

    /// <summary>The agreement opened from the list, or null while the list is shown.</summary>
    SaSubmissionDetailDto? _record;

    /// <summary>
    /// The signed document (ink included), so the PDF written for this send can be made from the same
    /// sheet a user would print. Fetched when a row is opened — the list query deliberately does not
    /// carry the document — and cleared with Close.
    /// </summary>
    AgreementRecordDto? _printable;
    Dictionary<int, string> _ink = [];
    CommsPrintLetterheadDto? _letterhead;
    /// <summary>
    /// The reference is captured from the hidden AgreementSheet rendered for the open record.
    /// MakePdfAsync passes its Element to the export module.
    /// </summary>
    AgreementSheet? _sheet;
    /// <summary>
    /// Why the printable version could not be read, kept apart from Send's own error; it is the reason
    /// given when Send cannot make the PDF.
    /// </summary>
    string? _printableFailure;
    string? _savedPdf;
    IJSObjectReference? _module;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_wording is { } wording)
        {
            builder.OpenComponent<SubmitWordingView>(0);
            builder.AddComponentParameter(1, "Wording", wording);
            builder.AddComponentParameter(2, "CanEdit", CanAuthor);
            builder.AddComponentParameter(3, "Busy", _busy);
            builder.AddComponentParameter(4, "JustSaved", _wordingSaved);
            builder.AddComponentParameter(5, "OnBack", EventCallback.Factory.Create(this, Close));
            builder.AddComponentParameter(6, "OnSave",
                EventCallback.Factory.Create<SaMailWordingRequest>(this, SaveWordingAsync));
            builder.CloseComponent();
            if (!string.IsNullOrEmpty(_error))
            {
                builder.OpenComponent<DsStateInlineError>(7);
                builder.AddComponentParameter(8, "Title", "That did not go through");
                builder.AddComponentParameter(9, "Message", _error);
                builder.CloseComponent();
            }
        }
        else if (_record is { } detail)
        {
            builder.OpenComponent<SubmitRecordView>(10);
            builder.AddComponentParameter(11, "Record", detail);
            builder.AddComponentParameter(12, "CanSend", CanSend);
            builder.AddComponentParameter(13, "Busy", _busy);
            builder.AddComponentParameter(14, "Note", _note);
            builder.AddComponentParameter(15, "OutcomeWord", _outcomeWord);
            builder.AddComponentParameter(16, "OutcomeTone", _outcomeTone);
            builder.AddComponentParameter(17, "SavedPdf", _savedPdf);
            builder.AddComponentParameter(18, "OnShowPdf", EventCallback.Factory.Create(this, ShowPdf));
            builder.AddComponentParameter(19, "OnBack", EventCallback.Factory.Create(this, Close));
            builder.AddComponentParameter(20, "OnSend", EventCallback.Factory.Create<SaSendRequest>(this, SendAsync));
            builder.AddComponentParameter(21, "OnReopen", EventCallback.Factory.Create(this, ReopenAsync));
            builder.CloseComponent();
            if (!string.IsNullOrEmpty(_error))
            {
                builder.OpenComponent<DsStateInlineError>(22);
                builder.AddComponentParameter(23, "Title", "That did not go through");
                builder.AddComponentParameter(24, "Message", _error);
                builder.CloseComponent();
            }

            // The agreement rendered by the same view the print output uses, kept off screen; it is
            // the sheet the PDF is made from.
            if (_printable is { } printable && printable.Id == detail.Id)
            {
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "hidden");
                builder.OpenComponent<AgreementSheet>(27);
                builder.AddComponentParameter(28, "Record", printable);
                builder.AddComponentParameter(29, "Ink", (IReadOnlyDictionary<int, string>)_ink);
                builder.AddComponentParameter(30, "Letterhead", _letterhead);
                builder.AddComponentParameter(31, "Final", true);
                builder.AddComponentReferenceCapture(32, value => _sheet = (AgreementSheet)value);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "sa-pane");
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "sa-card");
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "sa-mount");
            builder.OpenComponent<DsDataGrid<SubmitRow>>(39);
            builder.AddComponentParameter(40, "StateKey", "agreements.submit");
            builder.AddComponentParameter(41, "Updating", Kept.Updating);
            builder.AddComponentParameter(42, "Columns", _columns);
            builder.AddComponentParameter(43, "Rows", (IReadOnlyList<SubmitRow>)_rows);
            builder.AddComponentParameter(44, "RowKey", new Func<SubmitRow, object>(r => r.Id));
            builder.AddComponentParameter(45, "SearchPlaceholder", "Search agreements — client, reference, service line, NASC");
            builder.AddComponentParameter(46, "InitialSort", _initialSort);
            builder.AddComponentParameter(47, "OnRowClick",
                EventCallback.Factory.Create<SubmitRow>(this, new Func<SubmitRow, Task>(r => OpenAsync(r.Id))));
            builder.AddComponentParameter(48, "Loading", _loading);
            builder.AddComponentParameter(49, "Failure", FailureContent);
            builder.AddComponentParameter(50, "Note", Note);
            builder.AddComponentParameter(51, "TotalNote", "signed agreements");
            builder.AddComponentParameter(52, "EmptyTitle", "Nothing is waiting to go");
            builder.AddComponentParameter(53, "EmptyNote", "No signed agreements are listed for the clients you can see.");
            builder.AddComponentReferenceCapture(54, value => _grid = (DsDataGrid<SubmitRow>)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            if (!string.IsNullOrEmpty(_error))
            {
                builder.OpenComponent<DsStateInlineError>(55);
                builder.AddComponentParameter(56, "Title", "That did not go through");
                builder.AddComponentParameter(57, "Message", _error);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
    }

    RenderFragment? FailureContent => _failure == null ? null : builder =>
    {
        builder.OpenComponent<DsStateInlineError>(0);
        builder.AddComponentParameter(1, "Title", "The signed agreements did not load");
        builder.AddComponentParameter(2, "Message", _failure);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenElement(0, "button");
            b2.AddAttribute(1, "class", "sa-ctl");
            b2.AddAttribute(2, "type", "button");
            b2.AddAttribute(3, "onclick", EventCallback.Factory.Create(this, LoadAsync));
            b2.AddContent(4, "Try again");
            b2.CloseElement();
        }));
        builder.CloseComponent();
    };

    public CsvExport? BuildExport()
    {
        // With an agreement open this pane is no longer a list of anything — export is the list's job.
        if (_record != null) return null;
        // _grid is null until the grid has rendered once, so export returns null before that.
        return _grid?.BuildExport("Signed agreements");
    }

    [CascadingParameter] public EvtaRel.UI.Services.FreshnessTracker? Freshness { get; set; }

    public async ValueTask DisposeAsync()
    {
        _freshnessSource?.Dispose();
        if (_module is null) return;
        try
        {
            // finish is called before the module is disposed. Disconnect and JS errors are
            // ignored, because the circuit may already be gone when the component is disposed.
            await _module.InvokeVoidAsync("finish");
            await _module.DisposeAsync();
        }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
    }

    /// <summary>
    /// The status pill's refresh entry point: reloads the list in place.
    /// </summary>
    async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    protected override async Task OnParametersSetAsync()
    {
        // The pill is registered only once, because ??= skips this after the first parameter set,
        // and the registration is disposed in DisposeAsync.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // Nothing reloads unless Version or UnsentOnly actually changed, so a parent re-render
        // that passes the same values keeps the loaded list.
        if (_appliedVersion == Version && _appliedUnsentOnly == UnsentOnly) return;
        _appliedVersion = Version;
        _appliedUnsentOnly = UnsentOnly;
        await LoadAsync();
    }

    async Task LoadAsync()
    {
        _loading = new GridLoading("Loading the signed agreements");
        _failure = null;
        StateHasChanged();
        try
        {
            await Kept.RunAsync(EvtaRel.UI.Services.KeptScreens.Key("agreements.submit", UnsentOnly),
                () => Api.GetAgreementSubmissionsAsync(UnsentOnly),
                async rows =>
                {
                    _rows = rows.Select(r => new SubmitRow(r)).ToList();
                    _freshnessSource?.Loaded();
                    // Loaded and Total are both the row count, since this pane has no paging.
                    await CountChanged.InvokeAsync((_rows.Count, _rows.Count));
                },
                () => { _loading = null; StateHasChanged(); });
        }
        catch (Exception ex)
        {
            _rows = [];
            _failure = ex.ToUserMessage();
            // Null is not zero: a list that did not load counts for nothing, not for "no agreements".
            await CountChanged.InvokeAsync((null, null));
        }
        finally
        {
            // _loading is cleared here as well as in the Kept callback, so a failed load never
            // leaves the grid showing as loading.
            _loading = null;
            StateHasChanged();
        }
    }

    /// <summary>Opens one of the visible rows, found by the id the grid carries it by.</summary>
    public async Task OpenAsync(int id)
    {
        _error = null;
        _note = null;
        _savedPdf = null;
        _wording = null;
        try
        {
            _record = await Api.GetAgreementSubmissionAsync(id);
            if (_record is null) _error = "That agreement could not be opened.";
        }
        catch (Exception ex) { _error = ex.ToUserMessage(); }
        StateHasChanged();
        // The record is rendered first, and the printable is read afterwards. Send reports "still
        // being read" until it arrives.
        if (_record is { } r) await LoadPrintableAsync(r.Id);
    }

    // ---- viewing an agreement ---------------------------------------------------------

    /// <summary>
    /// Reads the agreement into print form so Send can make a faithful PDF. Best effort: when it
    /// fails, the reason is kept and given by Send instead of the PDF.
    /// </summary>
    async Task LoadPrintableAsync(int id)
    {
        // The previous printable and ink are cleared before the fetch, so a failure never leaves
        // another agreement's sheet ready for Send.
        _printable = null;
        _ink = [];
        _printableFailure = null;
        try
        {
            var printable = await Api.GetAgreementRecordAsync(id);
            _ink = await AgreementSheet.ReadInkAsync(Api, printable);
            // The letterhead is fetched once per component and reused for every agreement opened
            // afterwards.
            _letterhead ??= await AgreementSheet.ReadLetterheadAsync(Api);
            // _printable is set last, only after ink and letterhead succeeded, so MakePdfAsync
            // never sees a half-read agreement.
            _printable = printable;
        }
        catch (Exception ex) { _printableFailure = ex.ToUserMessage(); }
        StateHasChanged();
    }

    /// <summary>
    /// Back to the list, clearing the open agreement or wording.
    /// </summary>
    public void Close()
    {
        _record = null;
        _wording = null;
        _printable = null;
        _ink = [];
        _note = null;
        _outcomeWord = null;
        _error = null;
        _savedPdf = null;
        _wordingSaved = false;
        StateHasChanged();
    }

    // ---- editing the wording ----------------------------------------------------------

    SaMailWordingDto? _wording;
    bool _busy;

    /// <summary>
    /// Opens the submission mail wording for editing. Opening an agreement closes this and the other
    /// way round, so one editor owns the pane at a time.
    /// </summary>
    public async Task OpenWordingAsync()
    {
        _error = null;
        _note = null;
        // Opening the wording drops the open agreement. BuildRenderTree checks _wording first in
        // any case.
        _record = null;
        _wordingSaved = false;
        try { _wording = await Api.GetAgreementMailWordingAsync(); }
        catch (Exception ex) { _error = ex.ToUserMessage(); }
        StateHasChanged();
    }

    async Task SaveWordingAsync(SaMailWordingRequest request)
    {
        _error = null;
        _wordingSaved = false;
        _busy = true;
        StateHasChanged();
        using var status = SaveStatus.Begin("Email wording");
        try
        {
            _wording = await Api.SaveAgreementMailWordingAsync(request);
            await status.SucceededAsync();
            _wordingSaved = true;
        }
        catch (Exception ex)
        {
            _error = ex.ToUserMessage();
            // ToUserMessage may return null, so a fixed message stands in for the status.
            await status.FailedAsync(_error ?? "It did not save.");
        }
        finally { _busy = false; StateHasChanged(); }
    }

    // ---- Send -------------------------------------------------------------------------

    async Task SendAsync(SaSendRequest request)
    {
        if (_record is not { } open) return;
        _error = null;
        _note = null;
        _outcomeWord = null;
        _savedPdf = null;
        _busy = true;
        StateHasChanged();
        using var status = SaveStatus.Begin("Send the agreement");
        try
        {
            // The PDF is decided before the agreement is stamped: a failed PDF must not record a send
            // that never went anywhere.
            string? pdf = null;
            // When PDFs cannot be saved at all, pdf stays null and the send goes ahead without an
            // attachment. MailNote then asks the user to attach it by hand.
            if (Export.CanSavePdf)
            {
                try { pdf = await MakePdfAsync(open); }
                catch (PdfNotMade ex)
                {
                    _outcomeWord = "Not sent";
                    _outcomeTone = "err";
                    _note = "The agreement could not be made into a PDF, so nothing was sent or stamped. "
                        + ex.Message;
                    // Returning inside the try still runs the finally, which clears _busy. The
                    // status was never marked succeeded, and it is disposed by using.
                    return;
                }
            }

            // The send is recorded before any mail is opened. From this point the agreement counts
            // as stamped, even if no draft appears.
            var result = await Api.SendAgreementToNascAsync(open.Id, request);
            await status.SucceededAsync();

            // The draft is handed over with the PDF on it when there is one. Failing that, the draft
            // still goes without it, with the message below saying which.
            bool opened = pdf != null && await Mail.OpenDraftWithFileAsync(request.To, request.Subject,
                request.Body, request.Cc, pdf);
            // attached is captured before the fallback, so a plain draft opened below still
            // reports that there was no attachment.
            bool attached = opened;
            if (!opened)
                opened = await Mail.OpenDraftAsync(request.To, request.Subject, request.Body, request.Cc);

            // Whether a mail was ever handed over is a fact about this machine, not about the NASC, so
            // it is the one thing the result gets to say.
            _savedPdf = pdf;
            (_outcomeWord, _outcomeTone, _note) = MailNote(opened, attached, pdf, request, result);

            var refreshed = await Api.GetAgreementSubmissionAsync(open.Id);
            _record = refreshed ?? _record;   // new Sent to NASC and the client's mail on file
            // The list is reloaded while the record stays open, so the view after Close is already
            // current.
            await LoadAsync();                // drops a send that was on the Not sent list
            await OnSent.InvokeAsync();
        }
        catch (Exception ex)
        {
            _error = ex.ToUserMessage();
            await status.FailedAsync(_error ?? "It did not save.");
        }
        finally { _busy = false; StateHasChanged(); }
    }

    /// <summary>
    /// Puts a sent agreement back to Not sent, against its own record.
    /// </summary>
    async Task ReopenAsync()
    {
        if (_record is not { } open) return;
        _error = null;
        _note = null;
        _outcomeWord = null;
        _savedPdf = null;
        _busy = true;
        StateHasChanged();
        try
        {
            await Api.ReopenAgreementSubmissionAsync(open.Id);
            var refreshed = await Api.GetAgreementSubmissionAsync(open.Id);
            _record = refreshed ?? _record;
            await LoadAsync();
            await OnSent.InvokeAsync();
        }
        catch (Exception ex) { _error = ex.ToUserMessage(); }
        finally { _busy = false; StateHasChanged(); }
    }

    void ShowPdf()
    {
        // The button does nothing unless a PDF was saved by the most recent send. Open, Close and
        // Reopen all clear _savedPdf.
        if (_savedPdf != null) Export.ShowInFolder(_savedPdf);
    }

    /// <summary>A PDF that was not made, and why — surfaced exactly like any other send failure.</summary>
    sealed class PdfNotMade(string reason, Exception? inner = null) : Exception(reason, inner);

    /// <summary>
    /// Makes the agreement into its own PDF — the same sheet a user prints — and saves it where it
    /// can be found afterwards.
    /// </summary>
    async Task<string> MakePdfAsync(SaSubmissionDetailDto open)
    {
        var printable = _printable;
        // The hidden sheet must belong to the agreement being sent. If the printable is missing or
        // still holds another agreement's id, sending stops, so a PDF of the wrong agreement is
        // never attached.
        if (printable is null || printable.Id != open.Id || _sheet is null)
            throw new PdfNotMade(_printableFailure
                ?? "The agreement is still being read for the PDF. Try again in a moment.");

        // The check for withheld fields runs before any JS call, so a copy with title-page fields
        // missing is never written.
        if (WithheldOnTitlePage(printable) is { } withheld)
        {
            // Plural is taken from the " and " that WithheldOnTitlePage puts before the last
            // field. For example, "client's name and address" reads "are", and "client's address"
            // reads "is".
            bool plural = withheld.Contains(" and ", StringComparison.Ordinal);
            throw new PdfNotMade(
                $"The {withheld} on its title page {(plural ? "are" : "is")} not open to you, so the copy for the NASC "
                + $"would leave {(plural ? "them" : "it")} out. Someone who can see {(plural ? "them" : "it")} sends it.");
        }

        // The module is imported on the first PDF and then reused. DisposeAsync calls finish on it
        // and disposes it.
        var module = _module ??= await Js.InvokeAsync<IJSObjectReference>("import",
            "./_content/EvtaRel.UI/plan-export.js");

        try
        {
            try
            {
                // prepare is given the rendered sheet element, so the saved PDF is made from the
                // same markup the print view produces.
                await module.InvokeVoidAsync("prepare", _sheet.Element, AgreementSheet.FooterLeft(printable), null);
                return await Export.SavePdfAsync(open.Mail.AttachmentName, false);
            }
            catch (Exception ex) when (ex is not PdfNotMade)
            {
                throw new PdfNotMade(
                    "The PDF could not be written to your Downloads folder. Try again, or use Preview the PDF.", ex);
            }
        }
        finally
        {
            // finish runs whether the save worked or not, to undo prepare. A JSException here is
            // swallowed so it cannot replace the save's own result or error.
            try { await module.InvokeVoidAsync("finish"); }
            catch (JSException) { }
        }
    }

    /// <summary>
    /// States exactly which of the three happened; the agreement is stamped in all three.
    /// </summary>
    static (string Word, string Tone, string Note) MailNote(bool opened, bool attached,
        string? pdf, SaSendRequest request, SaSendResultDto result)
    {
        // Only the file name is shown in the note. The text points the user to the Downloads
        // folder for the full path.
        string? file = pdf is null ? null : Path.GetFileName(pdf);
        string stamp = $"Stamped {NzStamp.ToStamp(result.SentOn, "d MMM yy")} by {result.SentBy}.";

        if (!opened)
        {
            // A blank To falls back to "the NASC", so the instruction still reads as a sentence.
            string to = string.IsNullOrWhiteSpace(request.To) ? "the NASC" : request.To.Trim();
            return ("No draft", "warn", "The agreement is stamped, but nothing on this machine opened a draft. The "
                + "message above is the mail: copy it into a new mail to " + to
                + (file == null ? "." : " and attach " + file + " from your Downloads folder.") + " " + stamp);
        }

        if (attached)
            return ("Handed over", "ok", "Your mail program was handed the draft with the agreement attached, and "
                + "usually shows it within a few seconds. Check it and press send there. If no draft appears, "
                + "attach " + file + " from your Downloads folder to a new mail yourself. " + stamp);

        // file is null when no PDF was made. The note then asks for the attachment without naming
        // a file.
        return ("No attachment", "warn", file is null
            ? "Your mail program has the draft. Attach the agreement yourself before you send it. " + stamp
            : $"Your mail program has the draft, but it could not take the attachment. Attach {file} from your "
                + $"Downloads folder before you send it. {stamp}");
    }

    /// <summary>
    /// The label with its first letter lowered, unless its second letter is a capital, so it reads
    /// inside a sentence.
    /// </summary>
    internal static string LowerInitial(string label)
    {
        // A second capital keeps acronyms as they are. For example, "Date of birth" becomes "date
        // of birth", while "NHI number" stays unchanged. A label of one character is returned as
        // it is.
        if (label.Length >= 2 && !char.IsUpper(label[1]))
        {
            ReadOnlySpan<char> first = [char.ToLower(label[0], NzCulture.Nz)];
            return string.Concat(first, label.AsSpan(1));
        }
        return label;
    }

    /// <summary>
    /// The title-page fields withheld from the current user, named for a sentence — or null when
    /// nothing is withheld.
    /// </summary>
    public static string? WithheldOnTitlePage(AgreementRecordDto printable)
    {
        var withheld = printable.Document.Title
            .Where(f => f.Withheld)
            .Select(f => LowerInitial(f.Label))
            .Distinct()
            .ToList();
        // Fields are joined by commas with " and " before the last. For example, name, address and
        // date of birth give "client's name, address and date of birth".
        return withheld.Count switch { 0 => null, 1 => "client's " + withheld[0],
            _ => "client's " + string.Join(", ", withheld.Take(withheld.Count - 1)) + " and " + withheld[^1] };
    }
}
