/*
 * Loads claim-read reports from the API into grid rows, shows them in a data grid with tiles and
 * filters, and swaps the whole pane for a single report's record view when a row is clicked. Files
 * dropped by hand are read in the browser the way the claim form reads them, posted as new
 * reports, and the list is then reloaded. Three actions work over the loaded rows: re-reading open
 * reports, copying waiting ones to the clipboard, and saving open ones with their invoices in one
 * zip. Drops write their progress to _dropLines and the actions to _sweepLines, both rendered as
 * status lines. A cascaded freshness tracker, when present, can trigger reloads, and its
 * registration is disposed with the pane.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Funding;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Services;
using Raldalio.Core.Enums;
using Raldalio.Client;
using Raldalio.Client.Export;
using Raldalio.Client.Import;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Platform;

/// <summary>
/// Invoices the claim reader missed or misread, reported from a claim form or dropped here by
/// hand. A report holds the invoice, the right answers and what the reader made of it. Open
/// reports can be read again under this version, which marks them Fixed or not; the waiting ones
/// can be copied as plain text, and the open ones saved whole, invoices and all, in one zip.
/// </summary>
public class ClaimReadReportsPane : ComponentBase, IDisposable
{
    /// <summary>
    /// 20 × 1024 × 1024 = 20,971,520 bytes. It is both the size above which a picked file is
    /// skipped and the limit handed to OpenReadStream, so a file exactly at the cap is still read.
    /// </summary>
    private const long MaxFileBytes = 20L * 1024 * 1024;

    /// <summary>
    /// Picks beyond this count are cut. Picking 60 files reports the first 50 and adds a line
    /// asking for the other 10 in another go.
    /// </summary>
    private const int MaxFiles = 50;

    /// <summary>
    /// Replaced whole on each successful load and emptied on a failed one. OpenReports, Rereadable
    /// and Waiting are rebuilt from it every time they are read.
    /// </summary>
    private List<ClaimReadReportRow> _rows = new();

    /// <summary>
    /// Status lines for the latest file pick only; each pick clears it first.
    /// </summary>
    private readonly List<string> _dropLines = new();

    /// <summary>
    /// Shared by re-read, copy and save. Each of them clears it before writing, so only the latest
    /// action's notice shows.
    /// </summary>
    private readonly List<string> _sweepLines = new();

    /// <summary>
    /// Created on first use through Kept.
    /// </summary>
    private KeptLoad? _kept;

    /// <summary>
    /// The grid opens with the newest reports first.
    /// </summary>
    private static readonly GridSort _initialSort = new("reported", Descending: true);

    /// <summary>
    /// Tiles group the rows by Kind and the grid opens on "To fix"; Order sets the tile order and
    /// Subs adds a line of explanation to four of the six.
    /// </summary>
    private static readonly GridTiles<ClaimReadReportRow> _tiles = new()
    {
        Column = "kind",
        Value = r => r.Kind,
        Label = "Reports",
        Order =
        [
            "To fix",
            "Not an invoice",
            "Wrong client",
            "Cannot read",
            "Fixed",
            "Dismissed"
        ],
        Always =
        [
            "To fix",
            "Not an invoice",
            "Wrong client",
            "Cannot read"
        ],
        Attention = ["To fix"],
        Initial = "To fix",
        Subs = new Dictionary<string, string>
        {
            ["To fix"] = "Open, with text the reader can be taught",
            ["Not an invoice"] = "Read as text but not an invoice: payroll lists, receipts, photos that came out as noise",
            ["Wrong client"] = "Another client's invoice, refused by the claim form",
            ["Cannot read"] = "A scan with no text, or a file that would not open"
        }
    };

    /// <summary>
    /// Static because each column holds only lambdas over the row and no pane state.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<ClaimReadReportRow>> _columns =
    [
        new()
        {
            Key = "file",
            Label = "Invoice",
            Width = "240px",
            Value = r => r.File,
            Sub = r => r.FileSub,
            Noun = "file"
        },
        new()
        {
            Key = "outcome",
            FilterSection = "Who",
            Label = "Reader",
            Width = "170px",
            Value = r => r.Outcome,
            Filter = true,
            Groupable = true,
            Noun = "result",
            AllLabel = "Any result"
        },
        new()
        {
            Key = "wrong",
            Label = "What went wrong",
            Width = "320px",
            Value = r => r.Wrong,
            Noun = "summary"
        },
        new()
        {
            Key = "answers",
            FilterSection = "What",
            Label = "Right answers",
            Width = "170px",
            Value = r => r.Answers,
            Filter = true,
            Tone = "muted",
            Noun = "answers",
            AllLabel = "Any"
        },
        new()
        {
            Key = "status",
            FilterSection = "Status",
            Label = "Status",
            Width = "150px",
            Value = r => r.Status,
            Filter = true,
            Groupable = true,
            Noun = "status",
            AllLabel = "Any status",
            Render = row => (RenderFragment)(__b =>
            {
                // The status cell is an outer span carrying the row's tone, mapped through
                // FundingTones.Key, as data-tone, around an inner span with the status word.
                __b.OpenElement(0, "span");
                __b.AddAttribute(1, "class", "ds-status");
                __b.AddAttribute(2, "data-tone", FundingTones.Key(row.Tone));
                __b.OpenElement(3, "span");
                __b.AddAttribute(4, "class", "ds-status-word");
                __b.AddContent(5, row.Status);
                __b.CloseElement();
                __b.CloseElement();
            })
        },
        new()
        {
            Key = "checked",
            Label = "Last read",
            Width = "200px",
            Value = r => r.Checked,
            Sub = r => r.CheckedSub,
            Tone = "muted",
            Noun = "read",
            SortValue = r => (IComparable?)r.CheckedSort,
            SortLabels = ("oldest first", "newest first")
        },
        new()
        {
            Key = "reported",
            Label = "Reported",
            Width = "205px",
            Value = r => r.Reported,
            Sub = r => r.ReportedSub,
            Mono = true,
            Tone = "muted",
            Noun = "report date",
            SortValue = r => (IComparable?)r.ReportedSort,
            SortLabels = ("oldest first", "newest first")
        },
        GridColumn<ClaimReadReportRow>.RecordId(r => r.Id, "ID", true)
    ];

    /// <summary>
    /// Filled by the reference capture in BuildRenderTree; it stays null until the grid has
    /// rendered, and BuildExport then returns null.
    /// </summary>
    private DsDataGrid<ClaimReadReportRow>? _grid;

    /// <summary>
    /// While set, BuildRenderTree renders only the record view for this report.
    /// </summary>
    private ClaimReadReportDto? _record;

    /// <summary>
    /// Non-null while a load is in flight; passed to the grid as Loading.
    /// </summary>
    private GridLoading? _loading;

    /// <summary>
    /// The user message from the last failed load; FailureContent shows it with a retry button.
    /// </summary>
    private string? _failure;

    /// <summary>
    /// Set for the length of a re-read; it stops a second run and disables the button.
    /// </summary>
    private bool _sweeping;

    /// <summary>
    /// Set for the length of a save; it stops a second run and disables the button.
    /// </summary>
    private bool _saving;

    /// <summary>
    /// The registration returned by the tracker, kept so Dispose can end it.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    [Inject] private ExportLog ExportLog { get; set; } = null!;

    [Inject] private IDownloadSaver Downloads { get; set; } = null!;

    [Inject] private IJSRuntime Js { get; set; } = null!;

    /// <summary>The freshness tracker the pane registers its reload with.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// Called back by the freshness tracker. The re-render goes through InvokeAsync so that it is
    /// marshalled onto the component's dispatcher.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    protected override async Task OnInitializedAsync()
    {
        // ??= registers only once. With no cascaded tracker, Freshness is null and nothing is
        // registered.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        await LoadAsync();
    }

    [Inject] private AuthFlow Auth { get; set; } = null!;

    [Inject] private IDocumentTextReader TextReader { get; set; } = null!;

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    [Inject] private IServiceProvider Provider { get; set; } = null!;

    /// <summary>Raised with the count of open reports after each load, or nothing when the load failed.</summary>
    [Parameter]
    public EventCallback<(int? Count, int? Critical)> CountChanged { get; set; }

    /// <summary>
    /// Built from the service provider the first time it is needed.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    /// <summary>
    /// A fresh list on each read, so the button labels and the save loop see the rows as they stand
    /// at that moment.
    /// </summary>
    private List<ClaimReadReportDto> OpenReports =>
        _rows.Where(r => r.IsOpen).Select(r => r.Source).ToList();

    /// <summary>Every open report that still carries its invoice and its answers.</summary>
    private List<ClaimReadReportDto> Rereadable =>
        _rows.Where(r => r.IsOpen && r.Source.DocumentId != null && r.Source.Answers != null)
            .Select(r => r.Source).ToList();

    /// <summary>The grid as an export, or nothing while a report is open.</summary>
    public CsvExport? BuildExport() => _record != null ? null : _grid?.BuildExport("Unread claims");

    private async Task LoadAsync()
    {
        // Set the spinner, clear the previous failure and render before the fetch starts.
        _loading = new GridLoading("Loading the unread claims");
        _failure = null;
        StateHasChanged();

        try
        {
            // The first lambda fetches from the API under the key "platform.claim-reads". The
            // second turns the reports into rows, tells the tracker a load finished and reports
            // the open count. The third clears the loading state.
            await Kept.RunAsync("platform.claim-reads", () => Api.GetClaimReadReportsAsync(),
                reports =>
                {
                    _rows = reports.Select(r => new ClaimReadReportRow(r)).ToList();
                    _freshnessSource?.Loaded();
                    var open = _rows.Count(r => r.IsOpen);
                    // Both tuple slots get the open count: 3 open out of 10 rows sends (3, 3).
                    return CountChanged.InvokeAsync((open, open));
                },
                () =>
                {
                    _loading = null;
                    StateHasChanged();
                });
        }
        catch (Exception e)
        {
            // Emptying the rows lets the grid show the failure instead of stale rows, and the
            // parent is sent (null, null).
            _rows = new();
            _failure = e.ToUserMessage();
            await CountChanged.InvokeAsync((null, null));
        }
        finally
        {
            // Clears the spinner on either path and renders the outcome.
            _loading = null;
            StateHasChanged();
        }
    }

    private void Open(int id)
    {
        // If the id is not among the rows, _record stays null and the list remains on screen.
        _record = _rows.FirstOrDefault(r => r.Id == id)?.Source;
        StateHasChanged();
    }

    /// <summary>
    /// Also wired as the record view's OnBack.
    /// </summary>
    public void Close()
    {
        _record = null;
        StateHasChanged();
    }

    private async Task OnRecordSaved()
    {
        // The id is kept because LoadAsync replaces every row and its Source. The fresh copy is
        // reopened afterwards, or the pane falls back to the list if the report has gone.
        var id = _record?.Id;
        await LoadAsync();
        _record = id == null ? null : _rows.FirstOrDefault(r => r.Id == id)?.Source;
        StateHasChanged();
    }

    private async Task OnFilesPicked(InputFileChangeEventArgs e)
    {
        _dropLines.Clear();
        // Asks for as many files as were picked, and at least one, so every picked file is
        // returned before the MaxFiles cut.
        var dropped = e.GetMultipleFiles(Math.Max(e.FileCount, 1));
        var files = dropped.Take(MaxFiles).ToList();
        var reported = 0;

        foreach (var file in files)
        {
            // Oversized files get a line and are not posted; the loop moves on.
            if (file.Size > MaxFileBytes)
            {
                _dropLines.Add($"{file.Name} is over 20 MB and was not reported.");
                continue;
            }

            // A placeholder line, rewritten in place through _dropLines[^1] once this file
            // finishes. The render shows progress file by file.
            _dropLines.Add($"Reading {file.Name}…");
            StateHasChanged();

            try
            {
                // The file is buffered in memory so the same bytes feed both the local read and
                // the upload.
                await using var stream = file.OpenReadStream(MaxFileBytes);
                using var buffer = new MemoryStream();
                await stream.CopyToAsync(buffer);
                var bytes = buffer.ToArray();

                // The read the claim form does, so the report carries what the invoice actually
                // said; the outcome is what the read concluded of it.
                var read = await ClaimFileReading.ReadAsync(TextReader,
                    ClaimFileReading.OurNames(Auth.TenantName), file.Name, bytes);

                // The outcome is derived from the read result and posted with the report.
                var outcome = ClaimReadReportRules.OutcomeOf(read);

                // Posted as a Handed report with the file bytes. Read is filled only when the read
                // found an invoice, and PageText whenever the read returned anything.
                await Api.ReportClaimReadAsync(new CreateClaimReadReportRequest
                {
                    Source = ClaimReadReportSource.Handed,
                    Outcome = outcome,
                    FileName = file.Name,
                    Read = read is { IsInvoice: true } invoice ? ClaimReadReportRules.FromRead(invoice) : null,
                    PageText = read is { } textRead ? ClaimReadReportRules.PageText(textRead) : null,
                    AppVersion = ClaimInvoiceParser.VersionName
                }, bytes);
                // Counts only successful posts; a count of zero skips the reload below.
                reported++;
                _dropLines[^1] = $"{file.Name}: reported — {ClaimReadReportRules.OutcomeLabel(outcome).ToLowerInvariant()}.";
            }
            catch (Exception ex)
            {
                // A failure replaces the placeholder too, and the next file is still tried.
                _dropLines[^1] = $"{file.Name} was not reported. {ex.ToUserMessage()}";
            }

            StateHasChanged();
        }

        // Compares the full pick against the cap, after the taken files are done.
        if (dropped.Count > MaxFiles)
            _dropLines.Add($"Only the first {MaxFiles} files are taken at once. Drop the rest in another go.");

        // The list is reloaded only when at least one report was posted.
        if (reported > 0)
        {
            _dropLines.Add(reported == 1
                ? "Open it below to type what the invoice actually says. That is what the reader is taught from."
                : "Open each one below to type what the invoice actually says. That is what the reader is taught from.");
            await LoadAsync();
        }
    }

    /// <summary>
    /// Reads every open report again under this version and counts the ones the reader now gets
    /// right as fixed.
    /// </summary>
    private async Task RereadOpenAsync()
    {
        // Ignores clicks while a sweep is already running.
        if (_sweeping) return;
        // Taken once, before the loop. The loop works through this snapshot, not through rows that
        // change later.
        var reports = Rereadable;
        // Open reports with no answers cannot be re-read. They are only counted for the closing
        // sentence.
        var unanswered = _rows.Count(r => r.IsOpen && r.Source.Answers == null);
        _sweeping = true;
        _sweepLines.Clear();
        var done = 0;
        var fixedNow = 0;
        var wrong = 0;

        try
        {
            foreach (var report in reports)
            {
                // A progress line is added for each report and removed on success. Only failure
                // lines and the summary stay: with 5 reports and 1 failure, one failure line is
                // followed by the summary.
                _sweepLines.Add($"Reading {done + 1} of {reports.Count}: {report.FileName}…");
                StateHasChanged();

                try
                {
                    var (reread, _, _) = await ClaimReadAgain.RunAsync(Api, report, TextReader,
                        ClaimFileReading.OurNames(Auth.TenantName));

                    // Any status other than Fixed after the re-read counts as still wrong.
                    if (reread.Status == ClaimReadReportStatus.Fixed) fixedNow++; else wrong++;
                    _sweepLines.RemoveAt(_sweepLines.Count - 1);
                }
                catch (Exception ex)
                {
                    _sweepLines[^1] = $"{report.FileName} was not read again. {ex.ToUserMessage()}";
                }

                done++;
            }

            // Counts successful reads only. With 4 read and 1 fixed: "Read 4 open reports with …:
            // 1 now read right and is fixed, 3 still wrong."
            var sentence = $"Read {fixedNow + wrong} open {(fixedNow + wrong == 1 ? "report" : "reports")} with {ClaimReadAgain.Version}: {fixedNow} now read right and {(fixedNow == 1 ? "is" : "are")} fixed, {wrong} still wrong.";
            if (unanswered > 0)
                sentence += $" {unanswered} {(unanswered == 1 ? "has" : "have")} no answers yet.";
            _sweepLines.Add(sentence);
        }
        finally
        {
            // In finally, so the statuses set by the re-reads are loaded even when the sweep
            // throws partway.
            _sweeping = false;
            await LoadAsync();
        }
    }

    /// <summary>Copies every report waiting for a fix, as plain text, in one go.</summary>
    private async Task CopyWaitingAsync()
    {
        // Waiting means Stage is Waiting, which is a different selection from IsOpen.
        var waiting = Waiting;
        if (waiting.Count == 0) return;
        _sweepLines.Clear();

        try
        {
            // Writes through the browser's navigator.clipboard.writeText by JS interop. A
            // rejection from the browser lands in the catch below.
            await Js.InvokeVoidAsync("navigator.clipboard.writeText", ClaimReadReportRules.CopyAll(waiting));
            _sweepLines.Add($"Copied {waiting.Count} {(waiting.Count == 1 ? "report" : "reports")}.");
        }
        catch (Exception e)
        {
            _sweepLines.Add($"The reports could not be copied. {e.Message}");
        }

        StateHasChanged();
    }

    private List<ClaimReadReportDto> Waiting =>
        _rows.Where(r => r.Stage == ClaimReadStage.Waiting).Select(r => r.Source).ToList();

    /// <summary>
    /// Every open report with its invoice in one zip, saved where the screen saves. The invoices
    /// come from the documents the server filed them under, one call per report, and a report
    /// whose file will not fetch is kept with the reason rather than missed.
    /// </summary>
    private async Task SaveOpenAsync()
    {
        // Ignores clicks while a save is running.
        if (_saving) return;
        var reports = OpenReports;
        // With no open reports, nothing is saved and the notice stays as it was.
        if (reports.Count == 0) return;
        _saving = true;
        _sweepLines.Clear();

        try
        {
            var entries = new List<ClaimReadReportZip.Entry>();

            foreach (var report in reports)
            {
                // Cleared each time round, so there is a single progress line that counts up.
                _sweepLines.Clear();
                _sweepLines.Add($"Fetching {entries.Count + 1} of {reports.Count}: {report.FileName}…");
                StateHasChanged();

                // A report with no document id goes into the zip with a reason and without a
                // fetch.
                if (report.DocumentId is not { } docId)
                {
                    entries.Add(new(report, null, "No file was stored with this report."));
                    continue;
                }

                try
                {
                    // One download per report. A failure is kept as an entry carrying the message,
                    // so the report is not lost from the zip.
                    var (bytes, _, _) = await Api.DownloadDocumentAsync(docId);
                    entries.Add(new(report, bytes, null));
                }
                catch (Exception e)
                {
                    entries.Add(new(report, null, e.ToUserMessage()));
                }
            }

            // The zip name is built from local time.
            var name = ClaimReadReportZip.FileName(DateTime.Now);
            // SaveAsync may return an empty location, and the sentence then ends at the file name.
            var saved = await Downloads.SaveAsync([(name, ClaimReadReportZip.Build(entries))]);
            ExportLog.Record("Unread claims, open reports", "Zip", entries.Count);
            // Two reports without files add " 2 went without their files; each report.json says
            // why."
            var withoutFile = entries.Count(e => e.File == null);
            var noted = $"Saved {entries.Count} open {(entries.Count == 1 ? "report" : "reports")} to {name}"
                      + (string.IsNullOrEmpty(saved) ? "." : $" in {saved}.");
            if (withoutFile > 0)
                noted += $" {withoutFile} went without {(withoutFile == 1 ? "its file; its" : "their files; each")} report.json says why.";
            _sweepLines.Clear();
            _sweepLines.Add(noted);
            // The handling warning follows the count line in every successful save.
            _sweepLines.Add("It holds clients' names, NHIs and bank accounts. Hand it over on a USB stick or OneDrive, never by email, and delete it once it has been read.");
        }
        catch (SaveCancelledException)
        {
            // Cancelling out of the save picker is not a problem; the notice says nothing.
        }
        catch (Exception e)
        {
            // Any failure while fetching, zipping or saving replaces the progress line with one
            // reason.
            _sweepLines.Clear();
            _sweepLines.Add($"The open reports were not saved. {e.ToUserMessage()}");
        }
        finally
        {
            // Releases the guard and renders, whether the save succeeded, failed or was cancelled.
            _saving = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Shown by the grid as its note above the rows.
    /// </summary>
    private const string Note =
        "Contractor invoices the claim reader missed or misread, reported from Add claim, with the "
        + "right answers. Copy the waiting reports to hand them over; after the release that fixes "
        + "them, Re-read open reports marks fixed the ones the reader now gets right.";

    /// <summary>
    /// Passed to the grid as the text it shows when there are no rows.
    /// </summary>
    private const string EmptyNote =
        "Nothing has been reported. Finance reports an invoice from a client's Add claim with "
        + "Report this invoice, and it arrives here.";

    protected override void BuildRenderTree(RenderTreeBuilder __b)
    {
        // An open record takes over the whole pane and the method returns early, so the drop zone,
        // buttons and grid are not rendered.
        if (_record is { } record)
        {
            __b.OpenComponent<ClaimReadReportRecordView>(0);
            __b.AddComponentParameter(1, "Report", record);
            __b.AddComponentParameter(2, "OnBack", EventCallback.Factory.Create(this, Close));
            __b.AddComponentParameter(3, "OnSaved", EventCallback.Factory.Create(this, OnRecordSaved));
            __b.CloseComponent();
            return;
        }

        __b.OpenElement(4, "div");
        __b.AddAttribute(5, "class", "pr");
        __b.OpenElement(6, "div");
        __b.AddAttribute(7, "class", "pr-card");

        __b.OpenElement(8, "div");
        __b.AddAttribute(9, "class", "ur-dropwrap");
        // The drop zone wraps a labelled InputFile that accepts PDFs and images, several at a
        // time.
        __b.OpenComponent<DsFileDrop>(10);
        __b.AddComponentParameter(11, "Class", "idrop");
        __b.AddAttribute(12, "ChildContent", (RenderFragment)(__d =>
        {
            __d.AddMarkupContent(13, "<span class=\"idrop-t\">Drop invoices the reader got wrong</span>");
            __d.AddMarkupContent(14, "<span class=\"idrop-p\">For invoices that reached you another way, such as the backlog entered by hand. Any number of PDFs at once; each is read the way the claim form reads it. Reports made from a claim form arrive here on their own, with the saved claim's values as their answers.</span>");
            __d.OpenElement(15, "span");
            __d.AddAttribute(16, "class", "idrop-a");
            __d.OpenElement(17, "label");
            __d.AddAttribute(18, "class", "ibtn");
            __d.AddContent(19, "Choose files");
            __d.OpenComponent<InputFile>(20);
            __d.AddComponentParameter(21, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFilesPicked));
            __d.AddComponentParameter(22, "accept", ".pdf,image/*");
            __d.AddComponentParameter(23, "multiple", true);
            __d.CloseComponent();
            __d.CloseElement();
            __d.CloseElement();
        }));
        __b.CloseComponent();

        // One status line per drop message; the fixed sequence numbers repeat each time round, as
        // Blazor expects inside loops.
        foreach (var line in _dropLines)
        {
            __b.OpenElement(24, "span");
            __b.AddAttribute(25, "class", "ihint");
            __b.AddAttribute(26, "role", "status");
            __b.AddContent(27, line);
            __b.CloseElement();
        }

        __b.CloseElement();

        __b.OpenElement(29, "div");
        __b.AddAttribute(30, "class", "ur-actions");

        __b.OpenComponent<DsButtonControl>(31);
        __b.AddComponentParameter(32, "Label", _sweeping ? "Reading…" : "Re-read open reports");
        __b.AddComponentParameter(33, "Title", "Read every open report's file again with this version, and mark fixed the ones it now reads right");
        // Disabled while sweeping or when no open report has both a file and answers.
        __b.AddComponentParameter(34, "Disabled", _sweeping || Rereadable.Count == 0);
        __b.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create(this, RereadOpenAsync));
        __b.CloseComponent();

        __b.OpenComponent<DsButtonControl>(37);
        __b.AddComponentParameter(38, "Label", $"Copy waiting reports ({Waiting.Count})");
        __b.AddComponentParameter(39, "Title", "Copy every report waiting for a fix as plain text, to hand over in one go");
        // Waiting is recomputed here for both the label and the disabled state.
        __b.AddComponentParameter(40, "Disabled", Waiting.Count == 0);
        __b.AddComponentParameter(41, "OnClick", EventCallback.Factory.Create(this, CopyWaitingAsync));
        __b.CloseComponent();

        __b.OpenComponent<DsButtonControl>(43);
        __b.AddComponentParameter(44, "Label", _saving ? "Saving…" : $"Save open reports ({OpenReports.Count})");
        __b.AddComponentParameter(45, "Title", "Save every open report's invoice, with its answers and what the reader made of it, to one zip in Downloads");
        // Disabled while saving or when nothing is open.
        __b.AddComponentParameter(46, "Disabled", _saving || OpenReports.Count == 0);
        __b.AddComponentParameter(47, "OnClick", EventCallback.Factory.Create(this, SaveOpenAsync));
        __b.CloseComponent();

        __b.CloseElement();

        // The action notice area renders only when it holds lines.
        if (_sweepLines.Count > 0)
        {
            __b.OpenElement(48, "div");
            __b.AddAttribute(49, "class", "ur-dropwrap");
            foreach (var line in _sweepLines)
            {
                __b.OpenElement(50, "span");
                __b.AddAttribute(51, "class", "ihint");
                __b.AddAttribute(52, "role", "status");
                __b.AddContent(53, line);
                __b.CloseElement();
            }
            __b.CloseElement();
        }

        __b.OpenElement(54, "div");
        __b.AddAttribute(55, "class", "pr-mount");
        __b.OpenComponent<DsDataGrid<ClaimReadReportRow>>(56);
        // StateKey names the grid's kept state for this pane.
        __b.AddComponentParameter(57, "StateKey", "faults.unread");
        __b.AddComponentParameter(58, "Toolbar", GridToolbar.Full);
        __b.AddComponentParameter(59, "Columns", _columns);
        __b.AddComponentParameter(60, "Rows", (IReadOnlyList<ClaimReadReportRow>)_rows);
        // Rows are keyed by report id, so the grid matches rows across reloads by id.
        __b.AddComponentParameter(61, "RowKey", new Func<ClaimReadReportRow, object>(r => r.Id));
        __b.AddComponentParameter(62, "Tiles", _tiles);
        __b.AddComponentParameter(63, "SearchPlaceholder", "Search a file, a client or what went wrong");
        __b.AddComponentParameter(64, "InitialSort", _initialSort);
        // Rows that are not open are the ones flagged to the grid's SortLast.
        __b.AddComponentParameter(65, "SortLast", new Func<ClaimReadReportRow, bool>(r => !r.IsOpen));
        __b.AddComponentParameter(66, "OnRowClick", EventCallback.Factory.Create<ClaimReadReportRow>(this, r => Open(r.Id)));
        __b.AddComponentParameter(67, "Loading", _loading);
        // Passed from Kept so the grid can show a background update separately from the first
        // load.
        __b.AddComponentParameter(68, "Updating", Kept.Updating);
        __b.AddComponentParameter(69, "Failure", FailureContent);
        __b.AddComponentParameter(70, "Note", Note);
        __b.AddComponentParameter(71, "TotalNote", "reported invoices");
        __b.AddComponentParameter(72, "EmptyTitle", "Nothing reported yet");
        __b.AddComponentParameter(73, "EmptyNote", EmptyNote);
        // The captured grid is what BuildExport uses for the CSV.
        __b.AddComponentReferenceCapture(74, grid => _grid = (DsDataGrid<ClaimReadReportRow>)grid);
        __b.CloseComponent();
        __b.CloseElement();

        __b.CloseElement();
        __b.CloseElement();
    }

    /// <summary>
    /// Null when there is no failure. Otherwise an inline error with the message and a "Try again"
    /// button that calls LoadAsync again.
    /// </summary>
    private RenderFragment? FailureContent => _failure == null ? null : __b =>
    {
        __b.OpenComponent<DsStateInlineError>(75);
        __b.AddComponentParameter(76, "Title", "The unread claims did not load");
        __b.AddComponentParameter(77, "Message", _failure);
        __b.AddAttribute(78, "ChildContent", (RenderFragment)(__t =>
        {
            __t.OpenElement(79, "button");
            __t.AddAttribute(80, "class", "pctl");
            __t.AddAttribute(81, "type", "button");
            __t.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            __t.AddContent(83, "Try again");
            __t.CloseElement();
        }));
        __b.CloseComponent();
    };
}
