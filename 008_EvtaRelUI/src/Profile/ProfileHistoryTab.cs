/*
 * Loads up to 500 audit entries about one person through a kept load, wraps each as a row, and
 * shows them in the shared data grid with a segment control that slices them into changes,
 * attempts or both. Parameters trigger a load once per UserId, and registration with the freshness
 * tracker lets a refresh reload and re-render. A load fills _all and rebuilds the columns, then
 * Apply recounts the segments, filters _rows by the current scope and reports the shown rows to
 * the profile context. Switching scope reruns only Apply, and a failed load clears every list and
 * reports an empty slice.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Diagnostics;
using Raldalio.Application.Interfaces;
using Raldalio.Client;
using Raldalio.Core.Audit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Profile;

/// <summary>
/// The person's history: the audit entries about them, each saying what happened and what came of
/// it, shown as changes, attempts or both.
/// </summary>
public class ProfileHistoryTab : ComponentBase, IDisposable
{
    /// <summary>
    /// The grid starts newest first, sorted on the When column's OccurredAt, descending.
    /// </summary>
    private static readonly GridSort _initialSort = new("when", Descending: true);

    /// <summary>
    /// _all holds every loaded row; _rows is the slice of it that passes the current scope, and it
    /// is what the grid and the export receive.
    /// </summary>
    private List<PersonHistoryRow> _all = new();
    private List<PersonHistoryRow> _rows = new();
    private List<GridColumn<PersonHistoryRow>> _columns = new();
    private List<DsSegmentScope.Segment> _scopes = new();
    private List<HistorySource> _withheld = new();

    private KeptLoad _kept;
    private int _hidden;
    private bool _self;
    private int _changes;
    private int _attempts;
    private string _loadFailure;
    private GridLoading _loading;
    /// <summary>
    /// The UserId last loaded; it starts at 0, so a UserId of 0 matches it and never loads.
    /// </summary>
    private int _loadedFor;
    private AuditScope _scope = AuditScope.ChangesOnly;
    private FreshnessSource _freshnessSource;

    [Parameter, EditorRequired] public int UserId { get; set; }

    /// <summary>
    /// Read-freshness: the tab registers once, and a refresh reloads its history and re-renders.
    /// </summary>
    [CascadingParameter] public FreshnessTracker Freshness { get; set; }

    [Inject] private IRaldalioApiClient Api { get; set; }
    [Inject] private IServiceProvider Provider { get; set; }
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    /// <summary>
    /// The columns are built up front; a load rebuilds them once it knows whether the history is
    /// the signed-in person's own.
    /// </summary>
    protected override void OnInitialized() => BuildColumns();

    protected override async Task OnParametersSetAsync()
    {
        // The ??= registers only once across repeated parameter sets; while Freshness is null it
        // stays null and is tried again next time.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // Same person as last time: re-renders with unchanged parameters do not refetch.
        if (_loadedFor == UserId)
            return;
        // Recorded before awaiting, so a parameter set for the same person that arrives during the
        // load returns early.
        _loadedFor = UserId;
        await LoadAsync();
    }

    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // The tracker calls this outside the component's own lifecycle, so the render goes through
        // InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose() => _freshnessSource?.Dispose();

    private async Task LoadAsync()
    {
        _loadFailure = null;
        _loading = new GridLoading("Loading this person's history", "Every centre's entries about them, with what came of each.");
        // Renders the loading placeholder at once, before the awaited fetch.
        StateHasChanged();
        try
        {
            // The key ties the kept result to this person and to history; the first callback
            // applies a result, the second clears the loading state and re-renders.
            await Kept.RunAsync(KeptKeys.Person(UserId) + "history", () => Api.GetPersonHistoryAsync(UserId, 500), history =>
            {
                _freshnessSource?.Loaded();
                _self = history.IsSelf;
                // Rows get UserId only when the history is the signed-in person's own, otherwise
                // null.
                _all = history.Entries.Select(e => new PersonHistoryRow(e, _self ? UserId : null)).ToList();
                _hidden = history.HiddenByPermission;
                // Rebuilt after _self is set, so the About column appears or goes to match this
                // load.
                BuildColumns();
                _withheld = history.WithheldSources;
                // Apply runs last, once _all is filled, because it counts and filters _all.
                Apply();
            }, () => { _loading = null; StateHasChanged(); });
        }
        catch (Exception ex)
        {
            // The lists are emptied so the grid shows the failure rather than the last person's
            // rows, and ReportShown then sends that empty slice to the context.
            _loadFailure = ex.ToUserMessage();
            _all = new List<PersonHistoryRow>();
            _rows = new List<PersonHistoryRow>();
            _scopes = new();
            _withheld = new();
            ReportShown();
        }
        finally { _loading = null; }
    }

    /// <summary>
    /// The grid's columns. About only shows when the history is the signed-in person's own.
    /// </summary>
    private void BuildColumns()
    {
        // Column order: When, Log, then About when present, Where, What happened, By, and the
        // record id.
        _columns = new List<GridColumn<PersonHistoryRow>>
        {
            new()
            {
                // The instant first, with how long ago it was.
                Key = "when", Label = "When", Width = "150px",
                Value = r => r.Stamp, Sub = r => r.Ago, SortValue = r => (IComparable)r.OccurredAt, Mono = true, Tone = "muted", Noun = "entry",
            },
            new()
            {
                Key = "log", FilterSection = "What", Label = "Log", Width = "100px",
                Value = r => r.Log, SortValue = r => (IComparable)(int)r.Source, Tone = "muted", Filter = true,
                Groupable = true, Noun = "log", AllLabel = "Every log",
            },
        };
        // About is inserted between Log and Where only for the signed-in person's own history.
        if (_self)
        {
            _columns.Add(new()
            {
                Key = "about", FilterSection = "Who", Label = "About", Width = "minmax(130px,1fr)",
                Value = r => r.About, Tone = "muted", Filter = true, Groupable = true, AllLabel = "Anyone", Noun = "person",
            });
        }
        _columns.AddRange(new GridColumn<PersonHistoryRow>[]
        {
            new()
            {
                Key = "where", FilterSection = "Where", Label = "Where", Width = "170px",
                Value = r => r.Where, Sub = r => r.WhereNote, Tone = "muted", Filter = true, Groupable = true, Noun = "place",
            },
            new()
            {
                // What happened and what came of it, together: the sentence first, then the outcome
                // word, then the sub line, marked when it holds stored words verbatim.
                Key = "what", Label = "What happened", Width = "minmax(300px,2fr)",
                Value = r => r.What, Groupable = true, Noun = "entry",
                Render = row => b =>
                {
                    // Sequence numbers are fixed per call site, including those inside the
                    // conditional blocks, so Blazor's diffing matches elements whether or not the
                    // optional spans render.
                    b.OpenElement(0, "span");
                    b.AddAttribute(1, "class", "hist-what");
                    // The full sentence rides as a tooltip on the whole cell.
                    b.AddAttribute(2, "title", row.Sentence);
                    b.OpenElement(3, "span");
                    b.AddAttribute(4, "class", "hist-line");
                    b.OpenElement(5, "span"); b.AddAttribute(6, "class", "dsg-v"); b.AddContent(7, row.What); b.CloseElement();
                    // The outcome word is shown only when the row has one; data-outcome carries
                    // its key.
                    if (row.HasOutcomeWord)
                    {
                        b.OpenElement(8, "span");
                        b.AddAttribute(9, "class", "hist-outcome");
                        b.AddAttribute(10, "data-outcome", row.OutcomeKey);
                        b.AddContent(11, row.OutcomeWord);
                        b.CloseElement();
                    }
                    // Closes the main line; the sub line follows as a sibling inside the cell's
                    // outer span.
                    b.CloseElement();
                    if (row.HasSubLine)
                    {
                        b.OpenElement(12, "span");
                        b.AddAttribute(13, "class", "dsg-k");
                        // A null value leaves the attribute off, so only verbatim sub lines carry
                        // data-verbatim="1".
                        b.AddAttribute(14, "data-verbatim", row.SubLineIsVerbatim ? "1" : null);
                        b.AddContent(15, row.SubLine);
                        b.CloseElement();
                    }
                    b.CloseElement();
                },
            },
            new()
            {
                Key = "by", FilterSection = "Who", Label = "By", Width = "minmax(150px,1fr)",
                Value = r => r.By, Sub = r => r.ByRole, Tone = "muted", Filter = true, Groupable = true, AllLabel = "Anyone", Noun = "person",
            },
            GridColumn<PersonHistoryRow>.RecordId(r => OpenRecords.StoredId(r.Id)),
        });
    }

    private void Apply()
    {
        // Counts come from _all, not _rows, so the segment counts stay the same whichever segment
        // is selected; anything not a change counts as an attempt. Example: 12 entries with 9
        // changes give Changes 9, Attempts 3, Both 12.
        _changes = _all.Count(r => r.IsChange);
        _attempts = _all.Count - _changes;
        _scopes = new List<DsSegmentScope.Segment>
        {
            new("changes", "Changes", _changes),
            new("attempts", "Attempts", _attempts),
            new("both", "Both", _changes + _attempts),
        };
        // The slice shown is the entries whose outcome AuditLogRules.InScope accepts for the
        // current scope.
        _rows = _all.Where(r => AuditLogRules.InScope(_scope, r.Outcome)).ToList();
        ReportShown();
    }

    [CascadingParameter] public ProfileContext Ctx { get; set; }

    /// <summary>
    /// Sends the current slice and the scope as applied; nothing is sent while the context or its
    /// Shown callback is null.
    /// </summary>
    private void ReportShown() => Ctx?.Shown?.Invoke(new(RecordExportKind.History) { History = _rows, Applied = RecordExportRules.HistoryApplied(_scope) });

    private void SetScope(string key)
    {
        // Any key other than attempts or both falls back to ChangesOnly.
        var scope = key switch { "attempts" => AuditScope.AttemptsOnly, "both" => AuditScope.ChangesAndAttempts, _ => AuditScope.ChangesOnly };
        // Picking the selected segment again does no recount and no report.
        if (scope == _scope)
            return;
        _scope = scope;
        Apply();
    }

    /// <summary>
    /// The history in the shared grid; the scope filter rides the grid's Actions slot, each
    /// segment showing its count.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "prof-hist");
        __builder.OpenComponent<DsDataGrid<PersonHistoryRow>>(2);
        __builder.AddComponentParameter(3, "Columns", (object)_columns);
        __builder.AddComponentParameter(4, "Rows", (object)_rows);
        __builder.AddComponentParameter(5, "SearchPlaceholder", (object)(_self ? "Search your history" : "Search this person's history"));
        __builder.AddComponentParameter(6, "InitialSort", (object)_initialSort);
        // Rows are keyed by their Id.
        __builder.AddComponentParameter(7, "RowKey", (Func<PersonHistoryRow, object>)(r => r.Id));
        __builder.AddComponentParameter(8, "Loading", (object)_loading);
        __builder.AddComponentParameter(9, "CountNoun", (object)CountNoun);
        __builder.AddComponentParameter(10, "EmptyTitle", (object)PersonHistoryRules.EmptyTitle(_scope));
        __builder.AddComponentParameter(11, "EmptyNote", (object)PersonHistoryRules.EmptyNote(_scope, _self));
        // The compact note takes both counts plus the entries hidden by permission and the
        // withheld sources.
        __builder.AddComponentParameter(12, "Note", (object)PersonHistoryRules.CompactNote(_scope, _attempts, _changes, _hidden, _withheld));
        __builder.AddComponentParameter(13, "Failure", FailureContent);
        __builder.AddAttribute(14, "Actions", (RenderFragment)(b =>
        {
            // A presentation filter only: switching never reloads the data, just the slice shown.
            b.OpenComponent<DsSegmentScope>(15);
            b.AddComponentParameter(16, "AriaLabel", (object)"Which entries");
            b.AddComponentParameter(17, "Segments", (object)_scopes);
            b.AddComponentParameter(18, "Value", (object)ScopeKey);
            // The callback is bound to this component, so after SetScope the tab re-renders with
            // the new slice.
            b.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<string>(this, SetScope));
            b.CloseComponent();
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    /// <summary>
    /// The inverse of SetScope's mapping; its keys must match the segment keys built in Apply.
    /// </summary>
    private string ScopeKey => _scope switch { AuditScope.AttemptsOnly => "attempts", AuditScope.ChangesAndAttempts => "both", _ => "changes" };

    private GridCountNoun CountNoun => _scope switch
    {
        // The noun follows the selected segment, so the grid's count agrees with the segment's own.
        AuditScope.AttemptsOnly => new("attempt", "attempts"),
        // Both is every entry, so the noun is neither side.
        AuditScope.ChangesAndAttempts => new("entry", "entries"),
        _ => new("change", "changes"),
    };

    /// <summary>
    /// Null while there is no load failure, so the grid gets no failure content.
    /// </summary>
    private RenderFragment FailureContent => _loadFailure != null
        ? b => { b.OpenComponent<DsStateInlineError>(0); b.AddComponentParameter(1, "Title", (object)"This person's history did not load"); b.AddComponentParameter(2, "Message", (object)_loadFailure); b.CloseComponent(); }
        : null;
}
