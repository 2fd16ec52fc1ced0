/*
 * Shows a team's change history in one searchable grid by merging audit entries fetched from the
 * API with cover rows built from the Covers board. OnParametersSetAsync chooses between a full
 * reload, when Version moves, and a local re-merge, when only the Covers reference changes.
 * LoadAsync maps the audit rows and calls Merge, which rebuilds the single row list that the grid,
 * the failure block and the CSV export all read. A cascaded freshness tracker can trigger the same
 * reload, and its registration is released on Dispose.
 */
using Raldalio.Client;
using Raldalio.Client.Export;
using Raldalio.Client.Teams;
using Raldalio.Core.Time;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.Interfaces;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

namespace EvtaRel.UI.Teams;

/// <summary>
/// The team history — one searchable list of the team audit log plus the
/// leave cover history, carried on the cover dates. Every heading says who it is for —
/// <see cref="TeamCentreRules.HistoryTitle"/>.
/// </summary>
public partial class TeamHistoryPane : ComponentBase, IDisposable
{
    // Load state first-class — spinner, then retry.
    private List<TeamHistoryRow> _audit = [];
    /// <summary>
    /// _audit keeps the mapped audit rows on their own, so a new Covers board can be re-merged
    /// without fetching again; _rows is what the grid and the export show, audit rows first and
    /// then cover rows.
    /// </summary>
    private List<TeamHistoryRow> _rows = [];

    private KeptLoad? _kept;
    /// <summary>
    /// Built on first use from the injected provider, so nothing is created until a load runs.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "tm-admin");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "tm-gridslot");
        __builder.OpenComponent<EvtaRel.UI.Components.DsDataGrid<TeamHistoryPane.TeamHistoryRow>>(4);
        __builder.AddComponentParameter(5, "StateKey", (object)"teams.history");
        __builder.AddComponentParameter(6, "Columns", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<EvtaRel.UI.Components.GridColumn<TeamHistoryPane.TeamHistoryRow>>>(_columns));
        __builder.AddComponentParameter(7, "Rows", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<TeamHistoryPane.TeamHistoryRow>>((System.Collections.Generic.IReadOnlyList<TeamHistoryPane.TeamHistoryRow>)_rows));
        // Title, note and empty note all come from TeamCentreRules keyed on the viewer's rank, so
        // Model must be set before the first render.
        __builder.AddComponentParameter(8, "Title", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(global::Raldalio.Client.Teams.TeamCentreRules.HistoryTitle(this.Model.Rank)));
        __builder.AddComponentParameter(9, "RowKey", (object)new System.Func<TeamHistoryPane.TeamHistoryRow, object>((TeamHistoryPane.TeamHistoryRow r) => {
            return (object)r.Id;
        }));
        __builder.AddComponentParameter(10, "SearchPlaceholder", (object)"Search the history");
        __builder.AddComponentParameter(11, "InitialSort", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridSort>(_initialSort));
        __builder.AddComponentParameter(12, "Loading", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridLoading>(_loading));
        // FailureContent is null while no error is held, so the grid only gets an error block
        // after a failed load.
        __builder.AddComponentParameter(13, "Failure", (object)this.FailureContent);
        __builder.AddComponentParameter(14, "Note", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(global::Raldalio.Client.Teams.TeamCentreRules.HistoryNote(this.Model.Rank)));
        __builder.AddComponentParameter(15, "CountNoun", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridCountNoun>(new EvtaRel.UI.Components.GridCountNoun("change", "changes")));
        __builder.AddComponentParameter(16, "EmptyTitle", (object)"No history recorded");
        __builder.AddComponentParameter(17, "EmptyNote", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(global::Raldalio.Client.Teams.TeamCentreRules.HistoryEmptyNote(this.Model.Rank)));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    private Microsoft.AspNetCore.Components.RenderFragment? FailureContent
    {
        get
        {
            // The fragment is rebuilt on each render; Try again reruns LoadAsync, which clears the
            // failure before fetching.
            if (this._failure is { } failure) {
                return new Microsoft.AspNetCore.Components.RenderFragment(__builder2 => {
                    __builder2.OpenComponent<EvtaRel.UI.Components.DsStateInlineError>(18);
                    __builder2.AddComponentParameter(19, "Title", (object)"The history did not load");
                    __builder2.AddComponentParameter(20, "Message", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>(failure));
                    __builder2.AddAttribute(21, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)(__builder3 => {
                        __builder3.OpenElement(22, "button");
                        __builder3.AddAttribute(23, "class", "pctl");
                        __builder3.AddAttribute(24, "type", "button");
                        __builder3.AddAttribute(25, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object) this, new System.Func<System.Threading.Tasks.Task>(this.LoadAsync)));
                        __builder3.AddContent(26, "Try again");
                        __builder3.CloseElement();
                    }));
                    __builder2.CloseComponent();
                });
            }
            return null;
        }
    }

    // ── Exports ───────────────────────────────────────────────────────
    /// <summary>The view as composed — the history list.</summary>
    public CsvExport BuildExport() =>
            new(TeamCentreRules.HistoryTitle(Model!.Rank),
                $"{_rows.Count:N0} changes · {TeamCentreRules.HistoryNote(Model!.Rank)}",
                ["When", "Action", "What changed", "Team", "By"],
                [.. _rows.Select(r => (IReadOnlyList<string>)
                    [r.When, r.Action, r.WhatChanged, r.Team, r.By])]);

    /// <summary>
    /// Optional: without a cascaded tracker no refresh registration is made, and Dispose then has
    /// nothing to release.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    private FreshnessSource? _freshnessSource;

    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// The freshness tracker calls this outside the normal parameter cycle, so after reloading it
    /// requests a render through InvokeAsync, which runs StateHasChanged on the component's
    /// dispatcher.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    // ── Parameters ────────────────────────────────────────────────────
    [Parameter, EditorRequired] public TeamsModel? Model { get; set; }

    /// <summary>A change re-fetches the history.</summary>
    [Parameter] public int Version { get; set; }

    /// <summary>The leave and cover board whose history is merged into the list.</summary>
    [Parameter] public Raldalio.Application.DTOs.Teams.LeaveCoverBoardDto? Covers { get; set; }
    private Raldalio.Application.DTOs.Teams.LeaveCoverBoardDto? _mergedCovers;
    /// <summary>
    /// Starts at -1, so the default Version of 0 counts as new and the first parameter set triggers
    /// a load.
    /// </summary>
    private int _loadedVersion = -1;
    /// <summary>
    /// Non-null while a load is under way; the grid shows its text in place of rows.
    /// </summary>
    private GridLoading? _loading;
    private string? _failure;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;

    protected override async Task OnParametersSetAsync()
    {
        // Register freshness before the fast return, so it is registered on the first call.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // When the version is unchanged, nothing is fetched. A different Covers object, compared
        // by reference rather than by content, only rebuilds the rows from the kept audit list.
        if (_loadedVersion == Version)
        {
            if (!ReferenceEquals(_mergedCovers, Covers))
                Merge();
            return;
        }
        _loadedVersion = Version;
        await LoadAsync();
    }

    /// <summary>Audit rows plus the cover history from <see cref="Covers"/>; unless the
    /// person can manage, only the teams they lead.</summary>
    private void Merge()
    {
        // Stored first so the reference check in OnParametersSetAsync treats this board as already
        // merged.
        _mergedCovers = Covers;
        // Cover ids are negated, so cover 7 becomes row -7 and stays apart from audit row 7 under
        // the grid's RowKey. Each day is shown without a time, and its ticks sort alongside the
        // audit ticks.
        IEnumerable<TeamHistoryRow> covers = Covers is null
            ? []
            : LeaveCoverBoard.HistoryRows(Covers,
                  Model!.CanManage ? null : Model.LedTeamIds)
              .Select(r => new TeamHistoryRow(
                  -r.CoverId, r.Day.ToString("d MMM yyyy"), r.Day.Ticks,
                  r.Action, r.Detail, r.Team, "From the dates"));
        _rows = [.. _audit, .. covers];
    }

    private async Task LoadAsync()
    {
        // Set before the await so the grid can show the loading text at once; any failure from an
        // earlier try is cleared at the same time.
        _loading = new GridLoading("Loading the history");
        _failure = null;
        try
        {
            // Requests the audit history with 200 as its argument under the key teams.history. The
            // second delegate maps the results and merges them; the third clears the loading state
            // and re-renders.
            await Kept.RunAsync("teams.history", () => Api.GetTeamAuditHistoryAsync(200),
                audit =>
                {
                    _freshnessSource?.Loaded();
                    // The display time goes through NzClock, while the sort key uses the ticks of
                    // OccurredAt as given. A null description becomes empty, and a null or empty
                    // performer reads Not recorded.
                    _audit = [.. audit.Select(a => new TeamHistoryRow(
                        a.Id, NzClock.ToNz(a.OccurredAt).ToString("d MMM yyyy HH:mm"),
                        a.OccurredAt.Ticks,
                        TeamCentreRules.SpaceOutCategory(a.Category), a.Description ?? string.Empty,
                        a.TeamName, a.PerformedByName is { Length: > 0 } n ? a.PerformedByName : "Not recorded"))];
                    Merge();
                },
                () => { _loading = null; StateHasChanged(); });
        }
        catch (Exception ex)
        {
            // On any exception both lists are emptied so no stale rows sit beside the error, and
            // the shown message comes from ToUserMessage.
            _audit = [];
            _rows = [];
            _failure = ex.ToUserMessage();
        }
        finally { _loading = null; }
    }

    /// <summary>
    /// The initial sort is on the when column, whose SortValue is WhenSort, so rows order by ticks
    /// rather than by the formatted date text.
    /// </summary>
    private static readonly GridSort _initialSort = new("when", true);

    /// <summary>One history row; <see cref="WhenSort"/> holds the ticks to sort by.</summary>
    public sealed record TeamHistoryRow(int Id, string When, long WhenSort,
        string Action, string WhatChanged, string Team, string By);

    /// <summary>
    /// Action, Team and By can be filtered and grouped, with their filters placed under the What or
    /// Who section. When and What changed are searchable text only, and the final column is built
    /// by RecordId from the row Id.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<TeamHistoryRow>> _columns =
    [
        new() { Key = "when", Label = "When", Width = "145px", Value = r => r.When, Mono = true, Tone = "muted",
            Noun = "when it happened", SortValue = r => r.WhenSort, SortLabels = ("oldest first", "newest first") },
        new() { Key = "what", FilterSection = "What", Label = "Action", Width = "170px", Value = r => r.Action,
            Filter = true, Groupable = true },
        new() { Key = "detail", Label = "What changed", Width = "minmax(190px,1.6fr)", Value = r => r.WhatChanged,
            Noun = "what changed" },
        new() { Key = "team", FilterSection = "Who", Label = "Team", Width = "minmax(150px,1fr)", Value = r => r.Team,
            Filter = true, Groupable = true, Tone = "muted" },
        new() { Key = "by", FilterSection = "Who", Label = "By", Width = "150px", Value = r => r.By,
            Filter = true, Groupable = true, Tone = "muted", AllLabel = "Anyone", Noun = "who made the change" },
        GridColumn<TeamHistoryRow>.RecordId(r => r.Id),
    ];
}
