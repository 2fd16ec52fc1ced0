using Raldalio.Application.DTOs.Management;
using Raldalio.Client;
using Raldalio.Client.AppFeedback;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Linq;
using System.Net;
using System.Text.Json;
namespace EvtaRel.UI.Platform;

/// <summary>
/// Send feedback's inbox: one row a report, each opened to its own page, answered from a
/// file, copied or saved in one go, and cleared from the list or put back.
/// </summary>
public class FeedbackPane : ComponentBase, IDisposable
{
    /// <summary>
    /// The feedback the last look at the server brought. Kept, so leaving feedback and
    /// coming back shows the list at once, and the fresh one is checked straight after.
    /// </summary>
    private KeptLoad? _kept;

    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    private List<FeedbackRow> _rows = [];
    private IReadOnlyDictionary<int, string> _alike = new Dictionary<int, string>();
    private DsDataGrid<FeedbackRow>? _grid;
    private FeedbackReportDto? _record;
    private int _refreshed;
    private readonly List<string> _lines = [];
    private GridLoading? _loading;
    private string? _failure;
    private bool _saving;
    private bool _askingClear, _askingPutBack;
    private int _askedStaying;
    private bool _clearing;

    /// <summary>
    /// Where the screen was left to, which is the filters and whatever the grid applied
    /// to them. It counts the same source the minutes before it was left count, so it is
    /// right to the reading rather than a filter behind.
    /// </summary>
    private List<FeedbackRow> _shown = [];
    private List<FeedbackRow> _asked = [];

    /// <summary>
    /// What the search and filters show, open and not cleared, for the counts on the
    /// buttons that copy and save them.
    /// </summary>
    private List<FeedbackReportDto> _openShown = [];

    /// <summary>A file the person picked, until they have looked at the answers in it against the reports.</summary>
    private (string Name, FeedbackAnswersRead File)? _import;

    /// <summary>
    /// An answers file, by hand. It is small, so the ceiling is there to refuse a mistake,
    /// not to be reached.
    /// </summary>
    private const long MaxAnswersBytes = 2 * 1024 * 1024;

    /// <summary>Whether the screen is open, so the source is registered once and let go once.</summary>
    private FreshnessSource? _freshnessSource;

    private const string Note = "Bugs and ideas sent from Send feedback, with the screen, the version and the steps before. The stage and the reply are what the sender sees in their own list.";
    private const string EmptyNote = "Nothing has been sent. Anybody signed in sends feedback from Help at the top of the window, or with Ctrl+Shift+F, and from the phone app's More, and it arrives here.";

    [Inject] private ExportLog ExportLog { get; set; } = null!;
    [Inject] private IDownloadSaver Downloads { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    [Parameter] public EventCallback<(int? Shown, int? Waiting)> CountChanged { get; set; }

    /// <summary>Changed by the parent to have the list read again.</summary>
    [Parameter] public int Refresh { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Only one page shows at a time, in this order: the import, then a single report, then the
        // list. The confirms are added after, whatever page is showing.
        if (_import is { } import)
        {
            builder.OpenComponent<FeedbackImportView>(0);
            builder.AddComponentParameter(1, "FileName", import.Name);
            builder.AddComponentParameter(2, "File", import.File);
            // The import view gets the reports as they were last read, so the import reload must
            // finish before this is built.
            builder.AddComponentParameter(3, "Reports", (IReadOnlyList<FeedbackReportDto>)_rows.Select(r => r.Source).ToList());
            builder.AddComponentParameter(4, "OnBack", EventCallback.Factory.Create(this, CloseImport));
            builder.AddComponentParameter(5, "OnApplied", EventCallback.Factory.Create<ImportFeedbackAnswersResult>(this, ImportedAsync));
            builder.CloseComponent();
        }
        else if (_record is { } record)
        {
            builder.OpenComponent<FeedbackRecordView>(10);
            builder.AddComponentParameter(11, "Report", record);
            builder.AddComponentParameter(12, "OnBack", EventCallback.Factory.Create(this, Close));
            builder.AddComponentParameter(13, "OnSaved", EventCallback.Factory.Create(this, OnRecordSaved));
            builder.AddComponentParameter(14, "OnClear", EventCallback.Factory.Create<bool>(this, ClearOneAsync));
            builder.AddComponentParameter(15, "Alike", FeedbackAlike.Others(_alike, record.Id));
            builder.AddComponentParameter(16, "OnOpenOther", EventCallback.Factory.Create<int>(this, Open));
            builder.CloseComponent();
        }
        else
        {
            RenderList(builder);
        }
        RenderConfirms(builder);
    }

    /// <summary>The actions above the grid, what they last did, and the grid itself.</summary>
    private void RenderList(RenderTreeBuilder builder)
    {
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "pr");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "pr-card");

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "fbk-actions");
        RenderButton(builder, 26,
            "Copy open reports (" + HandOverCount + ")",
            "Copy every open report the search and filters show as plain text, without the pictures, to hand over in one go",
            _openShown.Count == 0,
            EventCallback.Factory.Create(this, CopyOpenAsync));
        builder.AddMarkupContent(27, " ");
        RenderButton(builder, 28,
            _saving ? "Saving…" : "Save open reports (" + HandOverCount + ")",
            "Save every open report the search and filters show, with its picture, to one zip in Downloads",
            _saving || _openShown.Count == 0,
            EventCallback.Factory.Create(this, SaveOpenAsync));
        builder.AddMarkupContent(29, " ");
        builder.OpenElement(30, "label");
        builder.AddAttribute(31, "class", "ibtn");
        builder.AddAttribute(32, "title", "Read an answers file and show each answer against its report before anything is applied");
        builder.AddMarkupContent(33, "Import answers…");
        builder.OpenComponent<InputFile>(34);
        builder.AddComponentParameter(35, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnAnswersPicked));
        // The accept list only narrows the picker. The size check and the reader still decide what
        // is taken.
        builder.AddComponentParameter(36, "accept", ".json,application/json");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(37, " <span class=\"pgap\"></span> ");
        RenderButton(builder, 38,
            "Put back…",
            "Put every cleared report the search and filters show back where it was",
            _clearing || FeedbackClearing.ToPutBack(_shown).Count == 0,
            EventCallback.Factory.Create(this, AskPutBack));
        builder.AddMarkupContent(39, " ");
        RenderButton(builder, 40,
            "Clear the list…",
            "Take every report the search and filters show off this list. They are kept under Cleared, and can be put back.",
            _clearing || FeedbackClearing.ToClear(_shown).Count == 0,
            EventCallback.Factory.Create(this, AskClear));
        builder.CloseElement();

        if (_lines.Count > 0)
        {
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "fbk-lines");
            foreach (var line in _lines)
            {
                builder.OpenElement(43, "span");
                builder.AddAttribute(44, "class", "ihint");
                builder.AddAttribute(45, "role", "status");
                builder.AddContent(46, line);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "pr-mount");
        builder.OpenComponent<DsDataGrid<FeedbackRow>>(52);
        builder.AddComponentParameter(53, "StateKey", "faults.feedback");
        builder.AddComponentParameter(54, "Columns", _columns);
        builder.AddComponentParameter(55, "Rows", (IReadOnlyList<FeedbackRow>)_rows);
        // Rows are keyed by report id, so a reload keeps each row's identity even when its place
        // changes.
        builder.AddComponentParameter(56, "RowKey", (Func<FeedbackRow, object>)(r => r.Id));
        builder.AddComponentParameter(57, "Tiles", _tiles);
        builder.AddComponentParameter(58, "SearchPlaceholder", "Search what was said, a screen or a name");
        builder.AddComponentParameter(59, "InitialSort", _initialSort);
        // Closed reports sort to the end and ComesFirst rows to the top, whatever column is sorted
        // on.
        builder.AddComponentParameter(60, "SortLast", (Func<FeedbackRow, bool>)(r => !r.IsOpen));
        builder.AddComponentParameter(61, "SortFirst", (Func<FeedbackRow, bool>)(r => r.ComesFirst));
        builder.AddComponentParameter(62, "OnRowClick", EventCallback.Factory.Create<FeedbackRow>(this, r => Open(r.Id)));
        // The handler does nothing itself. Because it is an EventCallback on this component, a
        // filter change still renders it, and OnAfterRender then picks up the rows shown.
        builder.AddComponentParameter(63, "OnFiltersChange", EventCallback.Factory.Create<GridFilterSet>(this, _ => { }));
        builder.AddComponentParameter(64, "RowActions", (Func<FeedbackRow, IReadOnlyList<GridMenuItem>>)ActionsFor);
        builder.AddComponentParameter(65, "RowMenu", (Func<FeedbackRow, IReadOnlyList<GridMenuItem>>)ActionsFor);
        builder.AddComponentParameter(66, "Loading", _loading);
        builder.AddComponentParameter(67, "Updating", Kept.Updating);
        builder.AddComponentParameter(68, "Failure", FailureContent);
        builder.AddComponentParameter(69, "Note", Note);
        builder.AddComponentParameter(70, "TotalNote", "reports");
        builder.AddComponentParameter(71, "EmptyTitle", "Nothing sent yet");
        builder.AddComponentParameter(72, "EmptyNote", EmptyNote);
        builder.AddComponentReferenceCapture(73, grid => _grid = (DsDataGrid<FeedbackRow>)grid);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private static void RenderButton(RenderTreeBuilder builder, int sequence, string label, string title, bool disabled, EventCallback onClick)
    {
        // Each button gets its own region, so the fixed sequence numbers 0 to 4 inside it do not
        // clash between the several buttons.
        builder.OpenRegion(sequence);
        builder.OpenComponent<DsButtonControl>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Title", title);
        builder.AddComponentParameter(3, "Disabled", disabled);
        builder.AddComponentParameter(4, "OnClick", onClick);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>The two questions asked before a bulk clear or put-back.</summary>
    private void RenderConfirms(RenderTreeBuilder builder)
    {
        var answered = AskedAnswered;
        builder.OpenComponent<DsConfirm>(100);
        builder.AddComponentParameter(101, "Open", _askingClear);
        builder.AddComponentParameter(102, "Title", "Clear the list?");
        builder.AddComponentParameter(103, "Body", FeedbackClearing.ClearBody(_asked.Count, _asked.Count(r => r.IsOpen), _askedStaying));
        builder.AddComponentParameter(104, "ConfirmLabel", _clearing ? "Clearing…" : FeedbackClearing.ClearConfirm(_asked.Count, _askedStaying));
        builder.AddComponentParameter(105, "OnConfirm", EventCallback.Factory.Create(this, () => ClearAsync(_asked)));
        builder.AddComponentParameter(106, "AltLabel",
            answered.Count > 0 && answered.Count < _asked.Count ? $"Clear the {answered.Count:N0} answered only" : null);
        builder.AddComponentParameter(107, "OnAlt", EventCallback.Factory.Create(this, () => ClearAsync(AskedAnswered)));
        builder.AddComponentParameter(108, "OnCancel", EventCallback.Factory.Create(this, () => { _askingClear = false; }));
        builder.CloseComponent();

        builder.OpenComponent<DsConfirm>(110);
        builder.AddComponentParameter(111, "Open", _askingPutBack);
        builder.AddComponentParameter(112, "Title", "Put them back?");
        builder.AddComponentParameter(113, "Body", FeedbackClearing.PutBackBody(_asked.Count));
        builder.AddComponentParameter(114, "ConfirmLabel", _clearing ? "Putting back…" : $"Put back {_asked.Count:N0}");
        builder.AddComponentParameter(115, "OnConfirm", EventCallback.Factory.Create(this, () => ClearAsync(_asked, cleared: false)));
        builder.AddComponentParameter(116, "OnCancel", EventCallback.Factory.Create(this, () => { _askingPutBack = false; }));
        builder.CloseComponent();
    }

    /// <summary>Pass back what the screen shows right now, not what the reading first brought.</summary>
    private List<FeedbackRow> ShownNow() => (_grid?.ShownRows() ?? _rows).ToList();

    /// <summary>
    /// A row counts as changed for the screen when its id, its open state or its cleared state
    /// differs. Any other field changing alone does not refresh the counts or the bulk rows.
    /// </summary>
    private static (int, bool, bool) Mark(FeedbackRow row) => (row.Id, row.IsOpen, row.IsCleared);

    /// <summary>
    /// Only reports that are open and not cleared, in the order shown and then urgent first, are
    /// copied or saved.
    /// </summary>
    private List<FeedbackReportDto> OpenShownNow() => [..FeedbackText.UrgentFirst(ShownNow()
        .Where(r => r.IsOpen && !r.IsCleared).Select(r => r.Source))];

    private string HandOverCount
    {
        get
        {
            var open = _rows.Count(r => r.IsOpen && !r.IsCleared);
            // The count reads "7" when the filters show every open report, and "3 of 7" when they
            // hide some.
            return _openShown.Count == open ? $"{open}" : $"{_openShown.Count} of {open}";
        }
    }

    /// <summary>
    /// Where the screen was changed by itself. Its filter and search fire what the grid
    /// reports on each keystroke, with no call back in, so the counter and the rows in a
    /// bulk action are left behind unless they are kept in step with what it shows now.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        var shown = ShownNow();
        // StateHasChanged here renders again, which calls OnAfterRender again. The loop stops only
        // because a second pass finds the same marks and returns, so keep this comparison ahead of
        // any state change.
        if (shown.Select(Mark).SequenceEqual(_shown.Select(Mark))) return;
        _shown = shown;
        _openShown = OpenShownNow();
        StateHasChanged();
    }

    /// <summary>
    /// An answered report here is one that is no longer open.
    /// </summary>
    private List<FeedbackRow> AskedAnswered => _asked.Where(r => !r.IsOpen).ToList();

    private RenderFragment? FailureContent =>
        _failure is null ? null
        : (RenderFragment)(builder =>
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "The feedback did not load");
            builder.AddComponentParameter(2, "Message", _failure);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(inner =>
            {
                inner.OpenElement(0, "button");
                inner.AddAttribute(1, "class", "pctl");
                inner.AddAttribute(2, "type", "button");
                inner.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                inner.AddContent(4, "Try again");
                inner.CloseElement();
            }));
            builder.CloseComponent();
        });

    protected override async Task OnInitializedAsync()
    {
        // ??= means the tracker registration happens once even if initialisation runs again.
        // Dispose lets it go.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        await LoadAsync();
    }

    protected override async Task OnParametersSetAsync()
    {
        // _refreshed is set at the start of every load, so each change of Refresh causes one quiet
        // reload, and a render with the same value does not load again.
        if (_refreshed != Refresh) await LoadAsync(quiet: true);
    }

    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// The list read again when the freshness tracker asks for it, and the screen drawn
    /// again with what came back.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // The tracker calls this from outside a render, so the redraw is sent through InvokeAsync
        // to run on the component's own dispatcher.
        await InvokeAsync(StateHasChanged);
    }

    private IReadOnlyList<GridMenuItem> ActionsFor(FeedbackRow row) =>
    [
        new("Open", () => Open(row.Id)),
        new("Save report", () => InvokeAsync(() => SaveOneAsync(row))),
        row.IsCleared
            ? new GridMenuItem("Put back in the list", () => InvokeAsync(() => ClearAsync([row], cleared: false)))
            : new GridMenuItem("Clear from the list", () => InvokeAsync(() => ClearAsync([row]))),
    ];

    private void AskClear()
    {
        _asked = FeedbackClearing.ToClear(ShownNow());
        if (_asked.Count == 0) return;
        // Reports still in the list after this clear: for example, 40 not cleared with 15 asked
        // leaves 25 staying.
        _askedStaying = _rows.Count(r => !r.IsCleared) - _asked.Count;
        _askingClear = true;
    }

    private void AskPutBack()
    {
        _asked = FeedbackClearing.ToPutBack(ShownNow());
        if (_asked.Count == 0) return;
        _askingPutBack = true;
    }

    /// <summary>
    /// From the report's own page: there is nothing on screen then to count, only the
    /// one being read, which is all that is asked about.
    /// </summary>
    private async Task ClearOneAsync(bool cleared)
    {
        if (_record is null) return;
        var row = _rows.FirstOrDefault(r => r.Id == _record.Id);
        if (row is null) return;
        // The open report is closed first, so after the clear the list shows with its result line.
        _record = null;
        await ClearAsync([row], cleared);
    }

    private async Task ClearAsync(IReadOnlyList<FeedbackRow> rows, bool cleared = true)
    {
        // _clearing blocks a second bulk action while one is running. An empty request never
        // reaches the server.
        if (_clearing || rows.Count == 0) return;
        _clearing = true;
        _lines.Clear();
        StateHasChanged();
        int changed = 0;
        try
        {
            // Ids go to the server at most 1000 at a time. For example, 2,500 rows make three
            // calls of 1000, 1000 and 500, and changed adds up what each call reports.
            foreach (var chunk in rows.Select(r => r.Id).Chunk(1000))
            {
                changed += await Api.ClearFeedbackAsync(chunk, cleared);
            }
            var word = changed == 1 ? "report" : "reports";
            _lines.Add(cleared
                ? $"Cleared {changed:N0} {word} from the list. They are under Cleared, and each can be put back from its ⋯."
                : $"Put {changed:N0} {word} back.");
            await LoadAsync(quiet: true);
        }
        catch (ApiException e) when (e.StatusCode == HttpStatusCode.NotFound)
        {
            // A 404 is taken to mean the server has no clearing at all, so nothing is counted and
            // the list is not read again.
            _lines.Add("Nothing was cleared. Your organisation's Raldalio is not ready to " +
                       "clear feedback yet: it needs the update that brings it.");
        }
        catch (Exception e)
        {
            // Up to the batch, a part of it may have gone through; it is counted, and the
            // list is read again, so the screen does not carry on saying it was not.
            var done = changed == 0 ? "Nothing was" : $"Only {changed:N0} {(changed == 1 ? "was" : "were")}";
            _lines.Add($"{done} {(cleared ? "cleared" : "put back")}. {e.ToUserMessage()}");
            // The list is read again only if some batch went through. Otherwise nothing on the
            // server moved.
            if (changed > 0) await LoadAsync(quiet: true);
        }
        finally
        {
            // Both questions close whichever way the clear ends, including on failure.
            _askingClear = false;
            _askingPutBack = false;
            _clearing = false;
            StateHasChanged();
        }
    }

    private async Task LoadAsync() => await LoadAsync(quiet: false);

    private async Task LoadAsync(bool quiet)
    {
        // Recorded before the call, so a parameter set arriving during the load does not start a
        // second one.
        _refreshed = Refresh;
        if (!quiet) _loading = new GridLoading("Loading the feedback");
        _failure = null;
        StateHasChanged();
        try
        {
            // A quiet load drops the kept copy, so RunAsync fetches from the server rather than
            // answering with the stored list.
            if (quiet) Kept.Kept?.Invalidate("platform.feedback");
            // The last callback clears the loading state as soon as a kept list is shown, while
            // the fresh one is still on its way.
            await Kept.RunAsync("platform.feedback", () => Api.GetFeedbackReportsAsync(), async reports =>
            {
                _alike = FeedbackAlike.Groups(reports);
                _rows = reports.Select(r => new FeedbackRow(r, _alike.TryGetValue(r.Id, out var group) ? group : "On its own")).ToList();
                _freshnessSource?.Loaded();
                // The same waiting count is passed in both places of the pair.
                await CountChanged.InvokeAsync((FeedbackText.Waiting(reports), FeedbackText.Waiting(reports)));
            }, () => { _loading = null; StateHasChanged(); });
        }
        catch (Exception e)
        {
            // On failure the list is emptied and the counts are sent as nulls, so the parent shows
            // no number rather than a stale one.
            _rows = [];
            _failure = e.ToUserMessage();
            await CountChanged.InvokeAsync((null, null));
        }
        finally { _loading = null; StateHasChanged(); }
    }

    private async Task OnAnswersPicked(InputFileChangeEventArgs e)
    {
        _lines.Clear();
        var file = e.File;
        // Size is checked before opening, since OpenReadStream with the same limit throws once a
        // larger file is read.
        if (file.Size > MaxAnswersBytes)
        {
            _lines.Add($"{file.Name} is too large to be an answers file.");
            return;
        }
        try
        {
            using var reader = new StreamReader(file.OpenReadStream(MaxAnswersBytes));
            var read = FeedbackAnswersFile.Read(await reader.ReadToEndAsync());
            if (read.Answers.Count == 0)
            {
                // Either each problem the reader found becomes a line, or, with none, one line
                // says the file has no answers.
                _lines.AddRange(read.Problems.DefaultIfEmpty($"{file.Name} has no answers in it."));
                return;
            }
            // The answers are checked against the reports as they are now, not as the
            // screen was left, in case one was deleted since. A report that cannot be
            // found is said so there, rather than applied to another entirely.
            await LoadAsync(quiet: true);
            // The open report is dropped so the import page, which is drawn ahead of it, shows
            // right away.
            _record = null;
            _import = (file.Name, read);
        }
        catch (Exception ex)
        {
            // One file that will not take becomes a line, so the person is not shown a
            // bare gap, and is never left with nowhere to copy it from.
            _lines.Add($"{file.Name} could not be read. {ex.ToUserMessage()}");
        }
    }

    private void CloseImport() => _import = null;

    /// <summary>
    /// After the answers are applied: back to the list, read again, with a line for what
    /// was applied and one for each report that was skipped and why.
    /// </summary>
    private async Task ImportedAsync(ImportFeedbackAnswersResult result)
    {
        var applied = FeedbackText.ImportLine(result);
        _import = null;
        _lines.Clear();
        _lines.Add(applied);
        // One line for each skipped report, after the line for what was applied.
        foreach (var skipped in result.Skipped) _lines.Add($"Report {skipped.Id} was not answered: {skipped.Why}");
        await LoadAsync(quiet: true);
    }

    private void Open(int id)
    {
        _record = _rows.FirstOrDefault(r => r.Id == id)?.Source;
        StateHasChanged();
    }

    public void Close() { _record = null; StateHasChanged(); }

    private async Task OnRecordSaved()
    {
        // The id is kept before the reload, which replaces the rows. If the report is gone after
        // it, the list shows instead.
        var open = _record?.Id;
        await LoadAsync();
        _record = _rows.FirstOrDefault(r => r.Id == open)?.Source;
        StateHasChanged();
    }

    /// <summary>
    /// Every open report the search and filters show, urgent first, without any photo,
    /// put on the clipboard as plain text to hand over in one go.
    /// </summary>
    private async Task CopyOpenAsync()
    {
        var open = OpenShownNow();
        if (open.Count == 0) return;
        _lines.Clear();
        try
        {
            await Js.InvokeVoidAsync("navigator.clipboard.writeText", FeedbackText.Reports(open));
            _lines.Add($"Copied {open.Count} open {(open.Count == 1 ? "report" : "reports")}, without the pictures.");
        }
        catch (Exception e)
        {
            // The clipboard can refuse, for instance without permission, and that comes back here
            // as an exception.
            _lines.Add($"The reports could not be copied. {e.Message}");
        }
        StateHasChanged();
    }

    /// <summary>
    /// One report, with its picture, saved to a zip in Downloads and noted in the export log.
    /// </summary>
    private async Task SaveOneAsync(FeedbackRow row)
    {
        _lines.Clear();
        StateHasChanged();
        try
        {
            var entry = await FeedbackZip.OneEntryAsync(row.Source, Download, e => e.ToUserMessage());
            var file = FeedbackZip.FileName(row.Id, DateTime.Now);
            var folder = await Downloads.SaveAsync([(file, FeedbackZip.Build([entry]))]);
            ExportLog.Record($"feedback {row.Number} · {row.Heading}", "zip", 1);
            _lines.Add(FeedbackZip.SavedOneLine(entry, file, folder));
        }
        catch (Exception e)
        {
            _lines.Add("The report could not be saved. " + e.Message);
        }
        StateHasChanged();
    }

    /// <summary>
    /// Every open report the search and filters show, urgent first, with the picture it
    /// carries, in one zip.
    /// </summary>
    private async Task SaveOpenAsync()
    {
        var open = OpenShownNow();
        // _saving stops a second zip starting while one is being built.
        if (open.Count == 0 || _saving) return;
        _saving = true;
        _lines.Clear();
        StateHasChanged();
        try
        {
            var entries = new List<FeedbackZip.Entry>();
            foreach (var report in open)
                entries.Add(await FeedbackZip.OneEntryAsync(report, Download, e => e.ToUserMessage()));
            var file = FeedbackZip.FileName(DateTime.Now);
            await Downloads.SaveAsync([(file, FeedbackZip.Build(entries))]);
            var pictures = entries.Count(x => x.Picture is not null);
            ExportLog.Record($"{entries.Count} open {(entries.Count == 1 ? "report" : "reports")}", "zip", entries.Count);
            _lines.Add($"Saved {file}, {entries.Count} open {(entries.Count == 1 ? "report" : "reports")}, with {pictures} {(pictures == 1 ? "picture" : "pictures")}.");
            var lost = entries.Count(x => x.Picture is null && x.Report.PictureId is not null) + entries.Sum(x => x.Files?.Count(f => f.Bytes is null) ?? 0);
            if (lost > 0) _lines.Add($"{lost} {(lost == 1 ? "picture or file" : "pictures or files")} would not come back; report.json in the zip says why.");
        }
        catch (Exception e)
        {
            _lines.Add("The reports could not be saved. " + e.Message);
        }
        finally
        {
            _saving = false;
            StateHasChanged();
        }
    }

    /// <summary>A report's picture or a note's file, by its id, as the zip takes it.</summary>
    private async Task<(byte[] Bytes, string Name, string EvidenceType)> Download(Guid id) => await Api.DownloadDocumentAsync(id);

    private static readonly GridSort _initialSort = new("sent", Descending: true);

    /// <summary>
    /// Three tiles, in the list, closed and cleared, in that order, starting on the ones
    /// still in the list.
    /// </summary>
    private static readonly GridTiles<FeedbackRow> _tiles = new()
    {
        Column = "list",
        Value = r => r.List,
        Label = "Reports",
        Order = ["In the list", "Closed", "Cleared"],
        Initial = "In the list",
    };

    /// <summary>
    /// Everything to decide by is a column, so a report is filtered to who sent it, or to
    /// the ones with a picture. What they said is searched and filtered on, not shown.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<FeedbackRow>> _columns =
    [
        new()
        {
            // Sorting is by id, not by the shown number text, so 10 comes after 9.
            Key = "number", Label = "No.", Width = "56px", Mono = true,
            Value = r => r.Number, Tone = "muted", Noun = "number", SortValue = r => r.Id,
            SortLabels = ("lowest first", "highest first"),
        },
        new() { Key = "heading", Label = "Heading", Width = "minmax(260px,2fr)", Value = r => r.Heading, Noun = "report" },
        new()
        {
            Key = "urgent", FilterSection = "Status", Label = "Urgent", Width = "100px", Value = r => r.Urgent,
            Filter = true, Noun = "urgency", AllLabel = "Either", Sortable = false,
            // Urgent is shown in the bad tone, and nothing at all beside it when it is
            // not, so an urgent one jumps off a scan and an ordinary one takes no space.
            Render = row => row.IsUrgent
                ? (RenderFragment)(builder =>
                {
                    builder.OpenElement(0, "span");
                    builder.AddAttribute(1, "class", "ds-status");
                    builder.AddAttribute(2, "data-tone", "bad");
                    builder.OpenElement(3, "span");
                    builder.AddAttribute(4, "class", "ds-status-word");
                    builder.AddContent(5, "Urgent");
                    builder.CloseElement();
                    builder.CloseElement();
                })
                : builder => builder.AddMarkupContent(0, "<span></span>"),
        },
        new()
        {
            // Free words, searched and filtered on but not shown as a column, so one of
            // them cannot take the row.
            Key = "words", Label = "What they said", Value = r => r.Words,
            FilterOnly = true, Sortable = false, Groupable = false, Noun = "what they said",
        },
        new()
        {
            Key = "kind", FilterSection = "What", Label = "Kind", Width = "110px", Value = r => r.Kind,
            Filter = true, Groupable = true, Noun = "kind", AllLabel = "Any kind",
        },
        new()
        {
            Key = "app", FilterSection = "What", Label = "App", Width = "80px", Value = r => r.App,
            Filter = true, Groupable = true, Noun = "app", AllLabel = "Either app",
        },
        new()
        {
            Key = "alike", FilterSection = "What", Label = "Looks like", Width = "130px",
            Value = r => r.Alike, Filter = true, Groupable = true, Tone = "muted", Noun = "group", AllLabel = "Any group",
        },
        new()
        {
            // What the screen was called when the report was sent.
            Key = "screen", FilterSection = "What", Label = "Screen", Width = "170px",
            Value = r => r.Screen, Filter = true, Groupable = true, Noun = "screen", AllLabel = "Any screen",
        },
        new()
        {
            Key = "stage", FilterSection = "Status", Label = "Stage", Width = "170px",
            Value = r => r.StageWord, Filter = true, Groupable = true, Noun = "stage", AllLabel = "Any stage",
            Render = row => builder =>
            {
                builder.OpenElement(0, "span");
                builder.AddAttribute(1, "class", "ds-status");
                builder.AddAttribute(2, "data-tone", row.Tone);
                builder.OpenElement(3, "span");
                builder.AddAttribute(4, "class", "ds-status-word");
                builder.AddContent(5, row.Stage);
                builder.CloseElement();
                builder.CloseElement();
            },
        },
        new()
        {
            // Who the report is from, as the person and, beneath it, the site they
            // signed in to.
            Key = "from", FilterSection = "Who", Label = "From", Width = "180px",
            Value = r => r.From, Sub = r => r.FromSub, Filter = true, Groupable = true,
            Noun = "sender", AllLabel = "Anybody",
        },
        new()
        {
            Key = "picture", FilterSection = "What", Label = "Picture", Width = "90px",
            Value = r => r.Picture, Filter = true, Tone = "muted", Noun = "picture", AllLabel = "Either",
        },
        new()
        {
            Key = "sent", Label = "Sent", Width = "180px",
            Value = r => r.Sent, Mono = true, Tone = "muted", Noun = "send date",
            SortValue = r => r.SentSort, SortLabels = ("oldest first", "newest first"),
        },
    ];
}
