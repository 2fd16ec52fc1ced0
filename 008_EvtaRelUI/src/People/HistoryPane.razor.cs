using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.Interfaces;
using Raldalio.Client;
using Raldalio.Client.Teams;
using Raldalio.Core.Audit;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.People;

/// <summary>
/// The History pane. It is the recent log of what was recorded about the people in this
/// manager's view: attempts on a profile, and the changes among them.
///
/// It is built on <c>DsDataGrid&lt;TRow&gt;</c>. The scope control sits in the grid's
/// actions slot, and one summary sentence reads under the grid. <c>AuditLogRules</c>
/// supplies the wording. Clicking a row opens the person's profile through
/// <see cref="OpenPersonRequested"/>.
/// </summary>
public class HistoryPane : ComponentBase, System.IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>The freshness tracker that this pane registers its refresh with.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>The team scope. Rows outside it are shown as "outside this view".</summary>
    [Parameter] public IReadOnlyList<string> Scope { get; set; } = [];

    /// <summary>Open the person's profile (the folder's OpenPerson).</summary>
    [Parameter] public EventCallback<AuditEntryRow> OpenPersonRequested { get; set; }

    /// <summary>The team menu, passed on to the grid.</summary>
    [Parameter] public RenderFragment? TeamMenu { get; set; }

    /// <summary>The team scope in words, used by the grid's outside note.</summary>
    [Parameter] public string? TeamLabel { get; set; }

    /// <summary>
    /// The kept load resumes what the manager last saw while the log is fetched again.
    /// </summary>
    private KeptLoad? _kept;
    private FreshnessSource? _freshnessSource;

    /// <summary>The keep is built from the service provider on first use.</summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    [Inject] private IServiceProvider Provider { get; set; } = null!;

    /// <summary>
    /// The pill calls this from outside the render cycle, so the repaint is marshalled through
    /// InvokeAsync.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    // The rows that the team scope hides. Empty when the pane is unscoped.
    private List<AuditEntryRow> _outside = [];
    private IReadOnlyList<string> _appliedScope = [];

    private List<AuditEntryRow> _all = [];     // what the API returned
    private List<AuditEntryRow> _rows = [];    // in scope, what the grid shows
    private int _hidden, _changes, _attempts;
    private bool _reachedLimit;
    private int _limit;

    /// <summary>The segmented scope control over the grid.</summary>
    private List<DsSegmentScope.Segment> _scopes = [];

    /// <summary>Newest first, the order the log reads in.</summary>
    private static readonly GridSort _initialSort = new("when", true);

    private List<GridColumn<AuditEntryRow>> _columns = [];
    private GridLoading? _loading;
    private string? _loadFailure;
    private AuditScope _scope = AuditScope.Changes;

    /// <summary>The scope control's key for the current scope.</summary>
    private string ScopeKey => _scope switch
    {
        AuditScope.Attempts => "attempts",
        AuditScope.Both => "both",
        _ => "changes"
    };

    /// <summary>What the grid counts: the noun for the current scope.</summary>
    private GridCountNoun CountNoun => _scope switch
    {
        AuditScope.Attempts => new GridCountNoun("attempt", "attempts"),
        AuditScope.Both => new GridCountNoun("entry", "entries"),
        _ => new GridCountNoun("change", "changes")
    };

    /// <summary>
    /// A load that failed is named in the Failure panel ("did not load"). It is not shown
    /// as an empty log. The value is null when there is no failure.
    /// </summary>
    private RenderFragment? FailureContent => _loadFailure is null
        ? null
        : builder =>
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "The History log did not load");
            builder.AddComponentParameter(2, "Message", _loadFailure);
            builder.CloseComponent();
        };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The actions slot is built again on every render, so the segment counts and the selected
        // key always follow the latest Apply.
        RenderFragment actions = inner =>
        {
            inner.OpenComponent<DsSegmentScope>(0);
            inner.AddComponentParameter(1, "AriaLabel", "Which entries");
            inner.AddComponentParameter(2, "Segments", (IReadOnlyList<DsSegmentScope.Segment>)_scopes);
            inner.AddComponentParameter(3, "Value", ScopeKey);
            inner.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, SetScope));
            inner.CloseComponent();
        };

        builder.OpenComponent<DsDataGrid<AuditEntryRow>>(0);
        builder.AddComponentParameter(1, "StateKey", "people.history");
        builder.AddComponentParameter(2, "TeamMenu", TeamMenu);
        builder.AddComponentParameter(3, "OutsideTeam", (IReadOnlyList<AuditEntryRow>)_outside);
        builder.AddComponentParameter(4, "TeamLabel", TeamLabel);
        builder.AddComponentParameter(5, "Columns", (IReadOnlyList<GridColumn<AuditEntryRow>>)_columns);
        builder.AddComponentParameter(6, "Rows", (IReadOnlyList<AuditEntryRow>)_rows);
        builder.AddComponentParameter(7, "Title", "History");
        builder.AddComponentParameter(8, "SearchPlaceholder", "Search person, field, or who did it");
        builder.AddComponentParameter(9, "InitialSort", _initialSort);
        // Rows are keyed by Id, so the grid keeps its row identity across reloads and scope
        // changes.
        builder.AddComponentParameter(10, "RowKey", new Func<AuditEntryRow, object>(r => r.Id));
        builder.AddComponentParameter(11, "PopOut", false);
        builder.AddComponentParameter(12, "OnRowClick", EventCallback.Factory.Create<AuditEntryRow>(this, OpenRow));
        builder.AddComponentParameter(13, "Loading", _loading);
        builder.AddComponentParameter(14, "CountNoun", CountNoun);
        builder.AddComponentParameter(15, "EmptyTitle", AuditLogRules.EmptyTitle(_scope));
        builder.AddComponentParameter(16, "EmptyNote",
            _reachedLimit ? AuditLogRules.LimitNote(_reachedLimit, _limit) : AuditLogRules.EmptyNote(_scope));
        builder.AddComponentParameter(17, "Note", FooterNote);
        builder.AddComponentParameter(18, "Failure", FailureContent);
        builder.AddComponentParameter(19, "Actions", actions);
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // The pill tracks this pane and refreshes it; register once.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        BuildColumns();
        await LoadAsync();
    }

    protected override void OnParametersSet()
    {
        // The team menu scopes the grid: a changed scope re-applies over the loaded rows.
        if (TeamScopeRules.Same(_appliedScope, Scope)) return;
        _appliedScope = Scope;
        // While a load is running or after one failed, the new scope is only recorded here. The
        // next successful load applies it through Apply, so no rows from an old load are scoped
        // and shown.
        if (_loadFailure is not null || _loading is not null) return;   // honest during load
        Apply();
    }

    private async Task LoadAsync()
    {
        _loadFailure = null;
        _loading = new GridLoading("Loading the log");
        // The loading state has to paint before the first await. Otherwise the grid could show an
        // empty log while the fetch is still running.
        StateHasChanged();   // paint the honest one from frame zero
        try
        {
            // The kept load runs the fetch under the same key as the grid. The first callback
            // takes the fetched log, and the second one clears the loading state when it ends. The
            // cap of 500 comes back as ReachedLimit and Limit, and the notes report it.
            await Kept.RunAsync("people.history", () => Api.GetPeopleLogAsync(500),
                log =>
                {
                    _freshnessSource?.Loaded();
                    // The log is not scoped by team, so this pane applies the folder's
                    // team scope on top.
                    _all = log.Entries.Select(e => new AuditEntryRow(e)).ToList();
                    _hidden = log.HiddenByPermission;
                    (_reachedLimit, _limit) = (log.ReachedLimit, log.Limit);
                    Apply();
                }, () => { _loading = null; StateHasChanged(); });
        }
        catch (System.Exception ex)
        {
            // A failed load is named, not shown as "no audit entries". Showing both
            // would mislead.
            _loadFailure = ex.ToUserMessage();
            // All three lists are cleared so that no rows or counts from an earlier load stay next
            // to the failure panel.
            _all = [];
            _rows = [];
            _scopes = [];
        }
        finally
        {
            // This runs on both success and failure. The grid then shows either the rows or the
            // failure panel, and never the loading state as well.
            _loading = null;   // the new state paints — the old one must be gone
        }
    }

    private void Apply()
    {
        // The counts come from the team-scoped rows before the outcome filter is applied. Each
        // segment therefore shows how many rows it would list, whichever segment is selected now.
        var inScope = _all
            .Where(r => TeamScopeRules.InScope(r.TeamIds, _appliedScope))
            .ToList();
        _changes = inScope.Count(r => r.IsChange);
        // Any row that is not a change counts as an attempt, so Both is always the sum of the two.
        // For example, 12 in-scope rows with 9 changes give 3 attempts and 12 for Both.
        _attempts = inScope.Count - _changes;

        // The scope control shows the count of each scope next to its label.
        _scopes =
        [
            new DsSegmentScope.Segment("changes", "Changes", _changes),
            new DsSegmentScope.Segment("attempts", "Attempts", _attempts),
            new DsSegmentScope.Segment("both", "Both", _changes + _attempts)
        ];

        _rows = inScope
            .Where(r => AuditLogRules.InScope(_scope, r.Outcome))
            .ToList();

        // With no team scope nothing is hidden, so the outside list stays empty. Otherwise it
        // holds the rows outside the team under the same outcome filter as the grid, and the
        // outside note then counts like with like.
        _outside = _appliedScope.Count == 0
            ? []
            : _all.Where(r => !TeamScopeRules.InScope(r.TeamIds, _appliedScope)
                           && AuditLogRules.InScope(_scope, r.Outcome))
                  .ToList();
    }

    /// <summary>One summary sentence under the grid. It says what was found and what
    /// the cap did.</summary>
    private string FooterNote => string.Join(" ",
        new[]
        {
            AuditLogRules.CompactNote(_scope, _attempts, _changes, _hidden),
            AuditLogRules.LimitNote(_reachedLimit, _limit)
        }.Where(s => s.Length > 0));

    private void SetScope(string key)
    {
        // The scope control sends one of three keys. Any other key reads as Changes.
        var scope = key switch
        {
            "attempts" => AuditScope.Attempts,
            "both" => AuditScope.Both,
            _ => AuditScope.Changes
        };
        // A reselect does nothing, so the grid's lists are not rebuilt when the scope has not
        // changed.
        if (scope == _scope) return;   // no re-apply on a reselect
        _scope = scope;
        Apply();
    }

    /// <summary>Open a person's profile from the log.</summary>
    private Task OpenRow(AuditEntryRow row)
    {
        return OpenPersonRequested.InvokeAsync(row);
    }

    private void BuildColumns() => _columns =
    [
        // When, the person, where, what happened and who did it, then the record id.
        new() { Key = "when", Label = "When", Width = "142px",
                Value = r => r.Stamp,
                Sub = r => r.Ago,
                SortValue = r => r.OccurredAt,
                Mono = true, Tone = "muted", Noun = "entry" },
        new() { Key = "person", FilterSection = "Who", Label = "Person", Width = "minmax(148px,1fr)",
                Value = r => r.Person, Sub = r => r.PersonRef, Filter = true, Groupable = true,
                AllLabel = "Anyone", Noun = "person" },
        new() { Key = "field", FilterSection = "Where", Label = "Where", Width = "158px",
                Value = r => r.Field, Sub = r => r.Area, Tone = "muted", Filter = true,
                Groupable = true, Noun = "field" },
        new() { Key = "what", Label = "What happened", Width = "minmax(230px,1.8fr)",
                Value = r => r.What, Groupable = true, Noun = "entry",
                Render = row => builder =>
                {
                    builder.OpenElement(0, "span");
                    builder.AddAttribute(1, "class", "hist-what");
                    builder.AddAttribute(2, "title", row.Sentence);
                    builder.OpenElement(3, "span");
                    builder.AddAttribute(4, "class", "hist-line");
                    builder.OpenElement(5, "span");
                    builder.AddAttribute(6, "class", "dsg-v");
                    builder.AddContent(7, row.What);
                    builder.CloseElement();
                    if (row.HasOutcomeWord)
                    {
                        builder.OpenElement(8, "span");
                        builder.AddAttribute(9, "class", "hist-outcome");
                        builder.AddAttribute(10, "data-outcome", row.OutcomeKey);
                        builder.AddContent(11, row.OutcomeWord);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    // A verbatim sub-line (an id, a filing reference) is marked so that
                    // it renders as written.
                    if (row.HasSubLine)
                    {
                        builder.OpenElement(12, "span");
                        builder.AddAttribute(13, "class", "dsg-k");
                        builder.AddAttribute(14, "data-verbatim", row.SubLineIsVerbatim ? "1" : null);
                        builder.AddContent(15, row.SubLine);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            },
        new() { Key = "by", FilterSection = "Who", Label = "By", Width = "146px",
                Value = r => r.By, Sub = r => r.ByRole, Tone = "muted", Filter = true, Groupable = true,
                AllLabel = "Anyone", Noun = "person" },
        GridColumn<AuditEntryRow>.RecordId(r => r.Id)
    ];

    /// <summary>Frees the freshness tracker registration at teardown.</summary>
    public void Dispose() => _freshnessSource?.Dispose();
}
