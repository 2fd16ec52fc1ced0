/*
 * Shows one direct credit, a payment record holding claims, and drives its three steps: open, bank
 * file made, and run. OnParametersSet decides how much local state survives when a new Record
 * arrives. The view state it keeps is the tab, the claim filter, the pending confirmations and the
 * bank file copy. RunStageAsync and UpdateAsync call Api, report through SaveStatus, and then
 * invoke OnMoved so the parent can reload the record. The bank file and the GST report CSV are
 * saved through Downloads, and claims can be narrowed to the ones a flag points at.
 */
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client;
using Raldalio.Client.Export;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using EvtaRel.UI.Components;
using EvtaRel.UI.Funding;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.SaveStatus;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Payments;

/// <summary>
/// A direct credit, opened. The record is what it <em>is</em>: the step it has got to, the file, and the
/// claims on it. Running it is behind a warning, generating the file is its own step, and opening one
/// changes nothing.
/// </summary>
public partial class DirectCreditRecordView : ComponentBase
{
    /// <summary>
    /// The direct credit itself is read from Record.Record. Record's other members supply figures
    /// derived from it, such as Claims, Flags, BankFileTotal, ProviderAccount, Waiting and
    /// PartiesPaid.
    /// </summary>
    [Parameter, EditorRequired] public DirectCreditRecordDto Record { get; set; } = null!;

    /// <summary>Whether the account can update the direct credit, make its file and run it.</summary>
    [Parameter] public bool CanRun { get; set; }
    [Parameter] public EventCallback OnBack { get; set; }
    /// <summary>
    /// Invoked only after a successful make-file, run or update. The parent is expected to pass a
    /// fresh Record, which OnParametersSet then takes in.
    /// </summary>
    [Parameter] public EventCallback OnMoved { get; set; }
    [Parameter] public EventCallback<string> OpenRecord { get; set; }
    [Parameter] public bool CanOpenPaymentInformation { get; set; }

    private View _view = View.Claims;
    private bool _flagsOpen;
    /// <summary>
    /// Null shows every claim. Otherwise only claims whose ids are in the set are shown, and What
    /// holds the name the filter was set by, so the same name pressed again can clear it.
    /// </summary>
    private (HashSet<int> Ids, string What)? _only;

    /// <summary>
    /// The Record instance last taken in by OnParametersSet.
    /// </summary>
    private DirectCreditRecordDto? _for;
    /// <summary>
    /// The status whose step is waiting for confirmation. Open means making the file, and any other
    /// value means running. Null when nothing is being asked.
    /// </summary>
    private DirectCreditStatus? _confirm;
    private bool _confirmUpdate;
    /// <summary>
    /// The bank file made during this component's life. It is not loaded from the record, so it is
    /// null until MakeBankFileAsync returns one.
    /// </summary>
    private BankFileDto? _file;
    private string? _saved;
    private string? _gstSaved;
    private string? _error;
    private bool _busy;

    /// <summary>
    /// There are three cases. The same instance changes nothing, so a re-render keeps an open
    /// confirmation. A new instance of the same record, as after OnMoved, keeps the tab, filter and
    /// file but drops confirmations and the error. A different record id resets everything.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Reference equality, not id equality: a reloaded DTO for the same record still passes
        // this check and clears confirmations below.
        if (ReferenceEquals(_for, Record)) { return; }
        if (_for is null || _for.Record.Id != Record.Record.Id)
        {
            _view = View.Claims; _flagsOpen = false; _only = null;
            _file = null; _saved = null; _gstSaved = null;
        }
        _for = Record;
        _confirm = null; _confirmUpdate = false; _error = null;
    }

    /// <summary>True once the bank file has been made.</summary>
    private bool FileMade => Record.Record.Status != DirectCreditStatus.Open;

    /// <summary>
    /// Run maps to Attention and FileMade to Active. Open and any other status fall through to
    /// Neutral.
    /// </summary>
    private FundingTone StatusTone => Record.Record.Status switch
    {
        DirectCreditStatus.Run => FundingTone.Attention,
        DirectCreditStatus.FileMade => FundingTone.Active,
        _ => FundingTone.Neutral,
    };

    /// <summary>
    /// A null Reference is taken to mean it has not run yet. After a run, OpenedOn stands in when
    /// RanOn is missing.
    /// </summary>
    private string Subline => Record.Record.Reference is null
        ? $"Direct credit · opened {FundingText.Stamp(Record.Record.OpenedOn)} by {FundingText.Or(Record.Record.OpenedByName)}"
        : $"Direct credit · run {FundingText.Stamp(Record.Record.RanOn ?? Record.Record.OpenedOn)} by {FundingText.Or(Record.Record.RanByName)} · closed";

    /// <summary>The service period the direct credit is for — the claims on it leave one, the same one the bank file carries.</summary>
    private string PeriodLine => Record.Record.ClaimsFrom is DateTime from && Record.Record.ClaimsTo is DateTime to
        ? $"Claims for service {FundingText.Range(from, to)}"
        : "Nothing on it yet";

    /// <summary>
    /// Exactly three rungs. The first is always done, the second is done for any status other than
    /// Open, and the third only for Run. For example, a FileMade record shows rungs 1 and 2 done
    /// and rung 3 as "Nothing is paid until it is run".
    /// </summary>
    private IReadOnlyList<Rung> Rungs
    {
        get
        {
            var d = Record.Record; var claims = d.Claims;
            return
            [
                new("1", PaymentsText.BankPaymentStatus(DirectCreditStatus.Open),
                    d.Status == DirectCreditStatus.Run
                        ? $"Held {FundingText.Plural(claims, "claim", "claims")} when it ran"
                        : d.Status == DirectCreditStatus.FileMade
                            ? $"{FundingText.Plural(claims, "claim", "claims")} on it when the file was made"
                            : $"{FundingText.Plural(claims, "claim", "claims")} on it, opened {FundingText.Stamp(d.OpenedOn)} by {FundingText.Or(d.OpenedByName)}",
                    true),
                new("2", PaymentsText.BankPaymentStatus(DirectCreditStatus.FileMade),
                    d.FileMadeOn is DateTime made ? FundingText.Stamp(made) + " · " + FundingText.Or(d.FileMadeByName)
                        + (DirectCreditRules.FileWords(d.FileName) is { } what ? " · " + what : string.Empty) : "The bank file has not been made",
                    d.Status != DirectCreditStatus.Open),
                new("3", PaymentsText.BankPaymentStatus(DirectCreditStatus.Run),
                    d.RanOn is DateTime ran ? FundingText.Stamp(ran) + " · " + FundingText.Or(d.RanByName) : "Nothing is paid until it is run",
                    d.Status == DirectCreditStatus.Run),
            ];
        }
    }

    /// <summary>
    /// The argument is the status the record is at, not the one it moves to. Open asks about making
    /// the file, with "not recorded" when there is no provider account. Every other status asks
    /// about running it.
    /// </summary>
    private string ConfirmLine(DirectCreditStatus stage) => stage switch
    {
        DirectCreditStatus.Open => PaymentsText.MakeFileLine(Record.Record.BankRows, Record.BankFileTotal,
            Record.ProviderAccount ?? "not recorded", Record.Flags.Count),
        _ => PaymentsText.RunLine(Record.Record.Claims, Record.Record.Lines),
    };

    private string ConfirmGate(DirectCreditStatus stage) => stage switch
    {
        DirectCreditStatus.Open => "Kept with this direct credit, with who made it and when",
        _ => "Final. A correction is a credit against the claim.",
    };

    /// <summary>
    /// Open makes the file, keeps it in _file, clears any earlier save message and switches to the
    /// File tab. Any other stage runs the direct credit, passing the file held here, which may be
    /// null. On failure _confirm is left set, so the confirmation stays up with the error beside
    /// it.
    /// </summary>
    private async Task RunStageAsync(DirectCreditStatus stage)
    {
        _busy = true; _error = null;
        // The using ends the status when the method returns, on both the success path and the
        // failure path.
        using var status = SaveStatus.Begin(stage == DirectCreditStatus.Open ? "The bank file" : "Run the direct credit");
        try
        {
            if (stage == DirectCreditStatus.Open)
            { _file = await Api.MakeBankFileAsync(Record.Record.Id); _saved = null; _view = View.File; }
            else
            { await Api.RunDirectCreditAsync(Record.Record.Id, PaymentsText.RunBase(_file, Record)); }
            // The confirmation is closed only after the status reports success. OnMoved comes
            // last, so the parent's reload sees the finished step.
            await status.SucceededAsync(); _confirm = null; await OnMoved.InvokeAsync();
        }
        catch (Exception ex) { _error = ex.ToUserMessage(); await status.FailedAsync(_error); }
        finally { _busy = false; }
    }

    /// <summary>Update: once the file is made it asks first, since the claims are re-derived and the file dropped.</summary>
    private async Task UpdatePressedAsync()
    {
        // Only a record whose file is made is asked about first. Open and Run records go straight
        // to UpdateAsync.
        if (Record.Record.Status == DirectCreditStatus.FileMade)
        { _confirmUpdate = true; return; }
        await UpdateAsync();
    }

    /// <summary>
    /// Re-derives the claims on an open (or a made-and-not-yet-run) direct credit, and drops its bank
    /// file if one was made: the file is the thing it replaces, and it must not still be holding the
    /// claims the record no longer has on it.
    /// </summary>
    private async Task UpdateAsync()
    {
        _busy = true; _error = null;
        using var status = SaveStatus.Begin("Update the direct credit");
        try
        {
            await Api.UpdateDirectCreditAsync(Record.Record.Id);
            await status.SucceededAsync();
            // The local file copy and save message are cleared, so a file made before the update
            // cannot be saved afterwards. The Claims tab is shown because the claims are what
            // changed.
            _confirmUpdate = false; _file = null; _saved = null; _view = View.Claims;
            await OnMoved.InvokeAsync();
        }
        catch (Exception ex) { _error = ex.ToUserMessage(); await status.FailedAsync(_error); }
        finally { _busy = false; }
    }

    /// <summary>
    /// Text for the update confirmation. The earlier file's name is added in brackets only when
    /// DirectCreditRules.FileWords returns a value for it.
    /// </summary>
    private string UpdateLine =>
        "This adds the " + Record.Waiting + " claims confirmed since it was opened, " + FundingText.Cents(Record.WaitingTotal) +
        " including GST. Its bank file was already made" + (DirectCreditRules.FileWords(Record.Record.FileName) is { } was ? " (" + was + ")" : string.Empty) +
        ", so it goes back to Open and the file has to be made again. Do not send the earlier file to the bank — it does not have these claims.";

    private async Task SaveFileAsync()
    {
        // Nothing happens unless a file was made in this component. A record that arrives with its
        // file already made has no bytes here to save.
        if (_file is not { } file) { return; }
        _error = null;
        try
        {
            var path = await Downloads.SaveAsync([(file.FileName, file.Content)]);
            // An empty path leaves no message. A cancelled save is ignored, so the previous _saved
            // line stays as it was.
            _saved = path.Length > 0 ? "Saved to " + path + ": " + file.FileName : null;
        }
        catch (SaveCancelledException) { }
        catch (Exception ex) { _error = ex.ToUserMessage(); }
    }

    private IReadOnlyList<PanelField> FileFields => new[]
    {
        new PanelField("Bank rows", Record.Record.BankRows.ToString("N0"), Mono: true),
        new PanelField("File total", FundingText.Cents(Record.BankFileTotal), Mono: true),
        new PanelField("Processing date", Record.Record.ProcessingDate is DateTime day ? FundingText.Day(day) : "The day it is made",
            Mono: true, IsAnswer: Record.Record.ProcessingDate is null),
        PanelField.Of("Debited from", Record.ProviderAccount, mono: true),
        PanelField.Of("On our statement", Record.StatementNarration, mono: true),
        new PanelField("Layout", "The bank's bulk payment import"),
        new PanelField("File", DirectCreditRules.FileWords(Record.Record.FileName) ?? "Not made yet",
            Mono: true, IsAnswer: Record.Record.FileName is null),
        Record.Record.FileMadeOn is DateTime file
            ? new PanelField("Made by", FundingText.Or(Record.Record.FileMadeByName), When: FundingText.Stamp(file))
            : new PanelField("Made by", "Nobody has made it", IsAnswer: true),
    };

    /// <summary>
    /// The opening sentence about the rows the file was made from appears only while the status is
    /// FileMade. The rest of the text is always shown.
    /// </summary>
    private string FileFoot =>
        (Record.Record.Status == DirectCreditStatus.FileMade
            ? "Made from the " + FundingText.Plural(Record.Record.BankRows, "bank row", "bank rows") + " on it, which is what is on it now. "
            : string.Empty) +
        "The account the file debits is the provider's, held in configuration — not typed in here, and the file cannot be made until it is recorded there. The file belongs to this direct credit: making it again makes the same rows from whatever is on it at the time, and changes nothing about the record.";

    /// <summary>
    /// The remittance line depends on how many parties were paid, how many have no email, whether
    /// it has run and whether remittances were sent.
    /// </summary>
    private string AdviceLine => PaymentsText.AdviceLine(Record.PartiesPaid.Count, Record.PartiesWithoutEmail.Count,
        Record.Record.Status == DirectCreditStatus.Run, Record.Record.RemittancesSent);

    private const int PartiesShown = 12;

    /// <summary>The claims a flag is about: by its payment information, or else by its client.</summary>
    private List<int> FlagClaims(DirectCreditFlagDto flag) =>
        Record.Claims.Where(c => flag.PaymentInformationId is int p ? c.PaymentInformationId == p
            : c.ServiceClientId == flag.ServiceClientId).Select(c => c.ClaimId).ToList();

    /// <summary>
    /// The same name a second time clears the filter. A different name replaces it with that flag's
    /// claim ids. Either way the Claims tab is shown, so the effect is visible.
    /// </summary>
    private void ToggleOnly(string name, List<int> ids)
    {
        // The ids are copied into a new HashSet, so later changes to the list passed in do not
        // alter the filter.
        _only = _only is { } o && o.What == name ? null : (new HashSet<int>(ids), name);
        _view = View.Claims;
    }

    private string LogFoot =>
        "Opening this record, making its file and running it are in this direct credit's own log. What happened to each CLAIM — its review, its confirmation, any hold and its payment — is in the People centre's log against that client.";

    // ----- the GST report ---------------------------------------------------------------------------

    /// <summary>The GST report's lines, read over the claims on it.</summary>
    private IReadOnlyList<GstReport.Line> GstLines => GstReport.For(Record.Claims);

    /// <summary>The GST report's columns.</summary>
    private static readonly IReadOnlyList<GridColumn<GstReportRow>> GstColumns =
    [
        new() { Key = "category", Label = "Category", Width = "minmax(200px,1.4fr)",
            Value = r => r.Category, Sortable = false, Noun = "category" },
        new() { Key = "claims", Label = "Claims", Width = "100px", Value = r => r.Claims, Align = "end",
            Mono = true, Sortable = false, Noun = "claims", Sum = true, SumValue = r => r.ClaimsSort,
            SumFormat = n => n.ToString("N0") },
        new() { Key = "amount", Label = "Amount", Width = "160px", Value = r => r.Amount, Align = "end",
            Mono = true, Sortable = false, Noun = "amount", Sum = true, SumValue = r => r.AmountSort,
            SumFormat = n => FundingText.Cents(n) },
        new() { Key = "excl", Label = "Excl. GST", Width = "160px", Value = r => r.ExcludingGst,
            Align = "end", Mono = true, Sortable = false, Noun = "amount excluding GST", Sum = true,
            SumValue = r => r.ExcludingGstSort, SumFormat = n => FundingText.Cents(n) },
        new() { Key = "gst", Label = "GST", Width = "140px", Value = r => r.Gst, Align = "end",
            Mono = true, Sortable = false, Noun = "GST", Sum = true, SumValue = r => r.GstSort,
            SumFormat = n => FundingText.Cents(n) },
    ];

    /// <summary>The GST report's lines as the grid's rows.</summary>
    private List<GstReportRow> GstRows => [.. GstLines.Select(l => new GstReportRow(l))];

    /// <summary>
    /// The report covers QUAVAVAN, VHN and EGL. A count of zero or less leaves out the sentence about
    /// claims of other services.
    /// </summary>
    private string GstNote
    {
        get
        {
            // The number of claims on the record that GstReport leaves out of the report.
            var left = GstReport.LeftOut(Record.Claims);
            // For example, a count of 1 reads "1 claim of other services is not in it", and 3
            // reads "3 claims … are".
            return left <= 0 ? "QUAVAVAN, VHN and EGL claims, with and without GST."
                : $"QUAVAVAN, VHN and EGL claims, with and without GST. {left} {(left == 1 ? "claim" : "claims")} of other services {(left == 1 ? "is" : "are")} not in it.";
        }
    }

    /// <summary>
    /// Builds the CSV from the record's Reference and the same lines the GST tab shows. It then
    /// names the file with the current local time and saves the bytes. Cancellation and errors are
    /// handled the same way as in SaveFileAsync.
    /// </summary>
    private async Task SaveGstReportAsync()
    {
        _error = null;
        try
        {
            var csv = GstReport.Export(Record.Record.Reference, GstLines);
            var name = CsvWriter.FileName(csv, DateTime.Now);
            var path = await Downloads.SaveAsync([(name, CsvWriter.ToBytes(csv))]);
            _gstSaved = path.Length > 0 ? "Saved to " + path + ": " + name : null;
        }
        catch (SaveCancelledException) { }
        catch (Exception ex) { _error = ex.ToUserMessage(); }
    }

    // ----- the claims on it -------------------------------------------------------------------------

    /// <summary>The claims on this direct credit, read over the page's own copy — no second call for a set that is there.</summary>
    private List<DirectCreditClaimRow> ClaimRows =>
        [.. Record.Claims.Where(c => _only is not { } o || o.Ids.Contains(c.ClaimId)).Select(c => new DirectCreditClaimRow(c))];

    /// <summary>
    /// The claims grid starts sorted on the amount column. SortValue sorts that column by
    /// AmountSort, not by its display text.
    /// </summary>
    private static readonly GridSort _claimSort = new("amount", true);

    /// <summary>The claims on a direct credit — what makes it a payment one can defend. The run's totals sit in the footer whatever row is in view.</summary>
    private static readonly IReadOnlyList<GridColumn<DirectCreditClaimRow>> ClaimColumns =
    [
        new() { Key = "bankRow", FilterSection = "Money", Label = "Bank row", Width = "minmax(180px,1.2fr)", Value = r => r.BankRow,
            Sub = r => r.RouteWord, Filter = true, Groupable = true, Noun = "bank row", AllLabel = "Any row" },
        new() { Key = "client", FilterSection = "Who", Label = "Client", Width = "minmax(140px,1fr)", Value = r => r.Client, Sub = r => r.ClientSub,
            FilterKind = GridFilterKind.Picker, Groupable = true, Noun = "client" },
        new() { Key = "invoice", Label = "Invoice", Width = "minmax(130px,0.9fr)", Value = r => r.Invoice, Sub = r => r.Period,
            Mono = true, Tone = "muted", Noun = "invoice" },
        new() { Key = "into", Label = "Into", Width = "minmax(170px,1fr)", Value = r => r.Account, Sub = r => r.AccountSub,
            Mono = true, Tone = "muted", Sortable = false, Noun = "account" },
        new() { Key = "amount", FilterSection = "Money", Label = "Amount", Width = "180px", Value = r => r.Amount, Sub = r => r.AmountSub,
            Align = "end", Mono = true, SortValue = r => r.AmountSort, SortLabels = ("smallest first", "largest first"),
            Noun = "amount", FilterKind = GridFilterKind.Range, RangeKind = GridRangeKind.Number, RangeValue = r => r.AmountSort,
            Sum = true, SumLabel = "with GST", SumValue = r => r.AmountSort, SumFormat = n => FundingText.Cents(n) },
        GridColumn<DirectCreditClaimRow>.RecordId(r => r.Id),
    ];

    /// <summary>
    /// Maps a flag tone to a style key. Any tone other than Bad or Warn becomes "plain".
    /// </summary>
    private static string ToneKey(DirectCreditFlagTone tone) => tone switch
    {
        DirectCreditFlagTone.Bad => "bad",
        DirectCreditFlagTone.Warn => "warn",
        _ => "plain",
    };

    /// <summary>
    /// The mark shown beside a flag, chosen by the same three-way split as ToneKey.
    /// </summary>
    private static string Glyph(DirectCreditFlagTone tone) => tone switch
    {
        DirectCreditFlagTone.Bad => "▲",
        DirectCreditFlagTone.Warn => "◆",
        _ => "●",
    };

    /// <summary>
    /// The three tabs. Claims is the default and the one that filter changes and updates return to.
    /// </summary>
    private enum View { Claims, File, Gst }

    /// <summary>
    /// One step of the progress ladder. Done decides whether the step shows as reached.
    /// </summary>
    private sealed record Rung(string Number, string Label, string Meta, bool Done);
}
