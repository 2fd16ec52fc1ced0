/*
 * Shows archived teams in a data grid, with a Restore button on each row. A load runs through
 * KeptLoad whenever the Version parameter changes, and again when the cascaded freshness tracker
 * asks for a refresh. Each load turns the DTOs into ArchivedRow records that carry display strings
 * plus separate sort keys, then reports the row count to the parent. Restoring only hands the
 * row's source DTO to OnRestore, and the parent does the rest. A failed load swaps in an inline
 * error with a retry button, and BuildExport writes out whatever rows were last loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Client;
using Raldalio.Client.Export;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Teams;

/// <summary>
/// The Archived tab. An archived team is out of the hierarchy but keeps its history
/// readable and restorable from here. Nothing is deleted.
/// </summary>
public class ArchivedPane : ComponentBase, IDisposable
{
    [Inject] IRaldalioApiClient Api { get; set; } = null!;
    [Inject] IServiceProvider Provider { get; set; } = null!;

    [Parameter, EditorRequired] public TeamsModel Model { get; set; } = null!;
    /// <summary>
    /// Changing this value triggers a fresh load. An unchanged value on a later parameter set does
    /// nothing.
    /// </summary>
    [Parameter] public int Version { get; set; }
    /// <summary>
    /// Receives the row count after each successful load.
    /// </summary>
    [Parameter] public EventCallback<int> CountChanged { get; set; }
    /// <summary>
    /// Receives the original TeamListDto of the row whose Restore button was clicked.
    /// </summary>
    [Parameter] public EventCallback<TeamListDto> OnRestore { get; set; }

    List<ArchivedRow> _rows = [];
    /// <summary>
    /// Starts at -1, so the first parameter set loads unless the parent happens to pass -1 as its
    /// Version.
    /// </summary>
    int _loadedVersion = -1;
    IReadOnlyList<GridColumn<ArchivedRow>> _columns = [];

    /// <summary>
    /// The "when" key must match the Key of the Archived column built in OnInitialized, so the grid
    /// opens with the newest archives first.
    /// </summary>
    static readonly GridSort _initialSort = new("when", Descending: true);

    /// <summary>
    /// Created on first use from the service provider and then reused for every later load.
    /// </summary>
    KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    KeptLoad? _kept;

    GridLoading? _loading;
    string? _failure;

    /// <summary>
    /// Stays null while there is no failure, so the grid shows no error block. Once LoadAsync
    /// records a message, this builds the inline error, and its Try again button calls LoadAsync
    /// directly.
    /// </summary>
    RenderFragment? FailureContent => _failure is null ? null : builder =>
    {
        builder.OpenComponent<DsStateInlineError>(0);
        builder.AddComponentParameter(1, nameof(DsStateInlineError.Title), "The archived teams did not load");
        builder.AddComponentParameter(2, nameof(DsStateInlineError.Message), _failure);
        builder.AddAttribute(3, nameof(DsStateInlineError.ChildContent), (RenderFragment)(b =>
        {
            b.OpenElement(0, "button"); b.AddAttribute(1, "class", "pctl"); b.AddAttribute(2, "type", "button");
            b.AddAttribute(3, "onclick", EventCallback.Factory.Create(this, LoadAsync)); b.AddContent(4, "Try again"); b.CloseElement();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can diff the tree between renders. The
    /// grid gets the rows, columns, loading state and failure content from the fields that
    /// LoadAsync updates.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var rows = _rows; var noun = new GridCountNoun("team", "teams"); var note = "Out of the hierarchy, history kept";

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tm-admin");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tm-gridslot");
        builder.OpenComponent<DsDataGrid<ArchivedRow>>(4);
        builder.AddComponentParameter(5, "StateKey", "teams.archived");
        builder.AddComponentParameter(6, "Columns", _columns);
        builder.AddComponentParameter(7, "Rows", (IReadOnlyList<ArchivedRow>)rows);
        builder.AddComponentParameter(8, "Title", "Archived teams");
        builder.AddComponentParameter(9, "RowKey", (Func<ArchivedRow, object>)(r => r.Id));
        builder.AddComponentParameter(10, "SearchPlaceholder", "Search archived teams");
        builder.AddComponentParameter(11, "InitialSort", _initialSort);
        builder.AddComponentParameter(12, "Loading", _loading);
        // Takes its busy flag from the shared KeptLoad rather than from _loading, so this pane
        // does not track that state itself.
        builder.AddComponentParameter(13, "Updating", Kept.Updating);
        builder.AddComponentParameter(14, "Failure", FailureContent);
        builder.AddComponentParameter(15, "Note", note);
        builder.AddComponentParameter(16, "CountNoun", noun);
        builder.AddComponentParameter(17, "EmptyTitle", "Nothing is archived");
        builder.AddComponentParameter(18, "EmptyNote", "Archiving a team puts it here. Its history stays readable and it can be restored.");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(19, "\r\n    ");
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "tm-foot");
        builder.OpenComponent<DsChip>(22);
        builder.AddComponentParameter(23, "Label", "Note");
        builder.CloseComponent();
        builder.AddMarkupContent(24, "\r\n        ");
        builder.AddMarkupContent(25, "<span>Archiving is done from a team, not from here — open the team and use Archive team at the bottom of its panel. This tab is for putting one back.</span>");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Releases the freshness registration if one was made. If Freshness was never cascaded, there
    /// is nothing to release.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    FreshnessSource? _freshnessSource;

    /// <summary>
    /// Runs when the freshness tracker asks for a refresh. InvokeAsync puts the re-render on the
    /// renderer's dispatcher, because this call does not come through the component's own event
    /// handling.
    /// </summary>
    async Task RefreshForPillAsync() { await LoadAsync(); await InvokeAsync(StateHasChanged); }

    protected override async Task OnParametersSetAsync()
    {
        // The ??= registers only once across parameter sets. If no tracker has cascaded yet, the
        // field stays null and registration is tried again on the next parameter set.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        if (_loadedVersion == Version)
            return;
        // The version is recorded before the await. A parameter set that arrives during the load
        // therefore sees the same version and does not start a second load.
        _loadedVersion = Version;
        await LoadAsync();
    }

    /// <summary>An archived team on its way into the grid.</summary>
    public sealed record ArchivedRow(
        int Id,
        string Team,
        string? Reason,
        string Type,
        string Archived,
        string? ArchivedBy,
        long ArchivedSort,
        string MembersAtTheTime,
        int MembersSort,
        TeamListDto Source);

    /// <summary>
    /// Shows the loading banner and clears any earlier failure, then runs the keyed fetch. On
    /// success the rows are replaced and the count is reported. If an exception escapes, the rows
    /// are emptied and a user message is stored for FailureContent. The finally block always clears
    /// the banner.
    /// </summary>
    async Task LoadAsync()
    {
        _loading = new GridLoading("Loading the archived teams");
        _failure = null;
        try
        {
            await Kept.RunAsync(
                "teams.archived",
                fetch: () => Api.GetArchivedTeamsAsync(),
                onLoaded: async archived =>
                {
                    // Tells the freshness tracker that fresh data arrived.
                    _freshnessSource?.Loaded();
                    // Each DTO becomes a row with readable text and a numeric sort key. A
                    // MemberCount of 1 gives "1 member" and 3 gives "3 members", with the raw
                    // count kept for sorting. A null ArchivedAt shows "Not recorded" and sorts as
                    // 0, which places it oldest. Any team type other than Coordination shows as
                    // "Reporting".
                    _rows = archived.Select(t => new ArchivedRow(
                        t.Id,
                        t.Name,
                        t.ArchiveReason,
                        t.TeamType == TeamType.Coordination ? "Coordination" : "Reporting",
                        t.ArchivedAt is { } archivedAt ? archivedAt.ToNz().ToStamp("d MMM yyyy") : "Not recorded",
                        string.IsNullOrEmpty(t.ArchivedByName) ? null : $"by {t.ArchivedByName}",
                        t.ArchivedAt?.Ticks ?? 0,
                        t.MemberCount == 1 ? "1 member" : $"{t.MemberCount} members",
                        t.MemberCount,
                        t)).ToList();
                    // Runs after _rows is replaced, so the parent receives the new count.
                    await CountChanged.InvokeAsync(_rows.Count);
                },
                onFail: () => { _loading = null; StateHasChanged(); });
        }
        catch (Exception ex) { _rows = []; _failure = ex.ToUserMessage(); }
        finally { _loading = null; }
    }

    /// <summary>
    /// Reads _rows as they stand, so the export matches the last load. Null reason and archiver
    /// cells get placeholder text, and the N0 format prints a count such as 1234 as "1,234".
    /// </summary>
    public CsvExport BuildExport() => new(
        "Archived teams",
        $"{_rows.Count:N0} archived teams · each keeps its history and can be restored",
        ["Team", "Reason", "Type", "Archived", "Archived by", "Members at the time"],
        _rows.Select(r => (IReadOnlyList<string>)new[] { r.Team, r.Reason ?? "No reason recorded", r.Type, r.Archived, r.ArchivedBy ?? "Not recorded", r.MembersAtTheTime }).ToList());

    /// <summary>
    /// Runs once, so the column definitions and their render lambdas are built a single time and
    /// reused on every render.
    /// </summary>
    protected override void OnInitialized()
    {
        _columns =
        [
            // The team, and the reason it went — the reason reads as its own line.
            new GridColumn<ArchivedRow>
            {
                // The reason shows as a second line beneath the team name.
                Key = "name", Label = "Team", Width = "minmax(210px,1.7fr)",
                Value = r => r.Team, Sub = r => r.Reason,
                Noun = "team",
            },

            new GridColumn<ArchivedRow>
            {
                Key = "type", FilterSection = "What", Label = "Type", Width = "140px",
                Value = r => r.Type, Filter = true, Groupable = true,
                Render = r => builder => { builder.OpenComponent<DsChip>(0); builder.AddComponentParameter(1, nameof(DsChip.Label), r.Type); builder.CloseComponent(); builder.AddContent(2, " "); },
            },

            // When it was let go, and by whom — the stamp is readable here, not a number.
            new GridColumn<ArchivedRow>
            {
                Key = "when", Label = "Archived", Width = "180px",
                Value = r => r.Archived, Sub = r => r.ArchivedBy,
                Mono = true, Tone = "muted", Noun = "when it was archived",
                SortValue = r => r.ArchivedSort, SortLabels = ("oldest first", "newest first"),
            },

            new GridColumn<ArchivedRow>
            {
                Key = "members", Label = "Members at the time", Width = "minmax(150px,1fr)",
                Value = r => r.MembersAtTheTime, Tone = "muted",
                SortValue = r => r.MembersSort, Noun = "members at the time",
            },

            // Restore — the one action offered. Nothing is deleted, so there is nothing
            // else to do to an archived team from a pane.
            new GridColumn<ArchivedRow>
            {
                Key = "act", Label = "", Width = "110px", Align = "end", Sortable = false,
                Value = _ => string.Empty,
                Render = r => builder =>
                {
                    builder.OpenElement(0, "span");
                    builder.AddAttribute(1, "class", "tm-rowacts");
                    builder.OpenElement(2, "button");
                    builder.AddAttribute(3, "type", "button");
                    builder.AddAttribute(4, "class", "tm-rowbtn");
                    builder.AddAttribute(5, "data-t", "accent");
                    // The click hands the row's source DTO to OnRestore and changes nothing here.
                    // The list only changes on a later reload, for example after the parent bumps
                    // Version.
                    builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnRestore.InvokeAsync(r.Source)));
                    builder.AddContent(7, "Restore");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddContent(8, " ");
                },
            },

            GridColumn<ArchivedRow>.RecordId(r => r.Id),
        ];
    }
}
