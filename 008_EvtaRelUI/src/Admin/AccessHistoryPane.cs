/*
 * Loads admin activity events, narrows them to a team scope and an area tile, and hands them to a
 * data grid, reporting the matching count to the parent. OnParametersSetAsync reloads when Version
 * changes and only re-filters when just Scope changes. LoadAsync fetches through Kept.RunAsync
 * and, if the activity call throws, builds rows from the user audit history instead; ApplyAsync
 * then rebuilds every derived list from _all. A freshness tracker, registered once, can trigger
 * reloads from outside the render cycle, and BuildExport turns the matching rows into a CSV.
 */
using Raldalio.Application.DTOs.Admin;
using Raldalio.Client.Admin;
using Raldalio.Client.Export;
using Raldalio.Client.Teams;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Client;

namespace EvtaRel.UI.Admin;

/// <summary>
/// One place for everything recorded about access and configuration, sorted and filtered here,
/// going back as far as the record is kept (seven years).
/// </summary>
/// <remarks>
/// Each centre keeps its own log: a person's own record changes in the People centre, team membership and structure
/// in the Teams centre, and forms and form designs in the Forms centre. Rows are narrowed to the team scope the pane
/// is given.
/// </remarks>
public class AccessHistoryPane : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;
    /// <summary>
    /// Compared with _loadedVersion: any change forces a full reload, while an unchanged value at
    /// most re-filters.
    /// </summary>
    [Parameter] public int Version { get; set; }
    /// <summary>
    /// Receives the count of rows matching scope and area after each apply, or null after a failed
    /// load.
    /// </summary>
    [Parameter] public EventCallback<int?> CountChanged { get; set; }
    [Parameter] public RenderFragment? TeamMenu { get; set; }
    [Parameter] public string? TeamLabel { get; set; }

    /// <summary>The team ids access and configuration activity is seen through.</summary>
    [Parameter] public IReadOnlyList<string> Scope { get; set; } = Array.Empty<string>();
    /// <summary>Events of the picked kind that fall outside the team scope.</summary>
    private List<AdminActivityDto> _outside = new();
    /// <summary>
    /// The scope last filtered with; OnParametersSetAsync compares it to Scope to tell whether a
    /// re-filter is needed.
    /// </summary>
    private IReadOnlyList<string> _appliedScope = Array.Empty<string>();
    /// <summary>
    /// Set only by PickedAsync from a tile pick; until then it holds the enum's default value.
    /// </summary>
    private AdminActivityKind _kind;
    /// <summary>
    /// Everything from the last successful load; _scoped and _rows are always recomputed from it by
    /// ApplyAsync.
    /// </summary>
    private List<AdminActivityDto> _all = new();
    /// <summary>
    /// In-scope rows of every area; this is what the grid receives as Rows.
    /// </summary>
    private List<AdminActivityDto> _scoped = new();
    /// <summary>
    /// In-scope rows that also match _kind; used for the reported count and the export.
    /// </summary>
    private List<AdminActivityDto> _rows = new();
    /// <summary>
    /// Starts at -1 so the first parameter set loads, unless Version is itself -1.
    /// </summary>
    private int _loadedVersion = -1;

    private GridLoading? _loading;
    private string? _failure;
    /// <summary>
    /// True when the rows came from the user audit fallback; it switches the grid note and the
    /// export header.
    /// </summary>
    private bool _fallback;
    private const string FallbackNote = "Accounts gained and lost, and positions changed. This server does not serve configuration changes yet, so only access is shown.";
    private const string LogNote = "Resets, keys, devices, sessions and accounts gained and lost; positions, bundles, record access, note tiers, reference lists and parts of Raldalio switched by ValraNix. Kept 7 years. Changes to a person's own record are logged in the People centre, team changes in Teams. Sign-ins are not recorded here yet.";

    /// <summary>
    /// Created from the service provider on first use and reused afterwards.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    private KeptLoad? _kept;

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// Registered once in OnParametersSetAsync and released in Dispose.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tm-admin");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tm-gridslot");
        builder.OpenComponent<DsDataGrid<AdminActivityDto>>(4);
        builder.AddComponentParameter(5, "Toolbar", GridToolbar.Full);
        builder.AddComponentParameter(6, "StateKey", "admin.accesshistory");
        builder.AddComponentParameter(7, "TeamMenu", TeamMenu);
        builder.AddComponentParameter(8, "OutsideTeam", (IReadOnlyList<AdminActivityDto>)_outside);
        builder.AddComponentParameter(9, "TeamLabel", TeamLabel);
        builder.AddComponentParameter(10, "Columns", _columns);
        builder.AddComponentParameter(11, "Rows", (IReadOnlyList<AdminActivityDto>)_scoped);
        builder.AddComponentParameter(12, "Title", AdminActivityRules.Title(_kind));
        builder.AddComponentParameter(13, "Tiles", _tiles);
        // Tile clicks pass the picked area name to PickedAsync.
        builder.AddComponentParameter(14, "OnTileChange", EventCallback.Factory.Create<string>(this, PickedAsync));
        builder.AddComponentParameter(15, "RowKey", (Func<AdminActivityDto, object>)(r => r.Id));
        builder.AddComponentParameter(16, "SearchPlaceholder", "Search admin activity");
        builder.AddComponentParameter(17, "InitialSort", _initialSort);
        builder.AddComponentParameter(18, "Loading", _loading);
        builder.AddComponentParameter(19, "Failure", FailureContent);
        builder.AddComponentParameter(20, "Note", _fallback ? FallbackNote : LogNote);
        builder.AddComponentParameter(21, "CountNoun", new GridCountNoun("event", "events"));
        builder.AddComponentParameter(22, "EmptyTitle", "Nothing recorded");
        builder.AddComponentParameter(23, "EmptyNote", "Events appear here as they happen. Nothing is written to this log by the system itself.");
        builder.AddComponentParameter(24, "Actions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<DsAbout>(25);
            actions.AddComponentParameter(26, "Title", "Scope");
            actions.AddComponentParameter(27, "Kicker", "Admin");
            actions.AddComponentParameter(28, "ChildContent", (RenderFragment)(about =>
            {
                about.AddMarkupContent(29, "<p>One log per centre, each naming what it covers: this one is access and configuration, the People centre holds changes to people, the Teams centre holds membership and structure, and the Forms centre holds forms and form designs.</p>");
            }));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Null while there is no failure, so the grid shows no error; otherwise an inline error with a
    /// retry button.
    /// </summary>
    private RenderFragment? FailureContent
    {
        get
        {
            if (_failure is null)
            {
                return null;
            }

            return builder =>
            {
                builder.OpenComponent<DsStateInlineError>(30);
                builder.AddComponentParameter(31, "Title", "The admin log did not load");
                builder.AddComponentParameter(32, "Message", _failure);
                builder.AddComponentParameter(33, "ChildContent", (RenderFragment)(retry =>
                {
                    retry.OpenElement(34, "button");
                    retry.AddAttribute(35, "class", "pctl");
                    retry.AddAttribute(36, "type", "button");
                    // The retry button reruns the whole load, which clears _failure before
                    // fetching.
                    retry.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                    retry.AddContent(38, "Try again");
                    retry.CloseElement();
                }));
                builder.CloseComponent();
            };
        }
    }

    /// <summary>
    /// Called by the freshness tracker rather than a Blazor event, so InvokeAsync moves the work
    /// onto the component's dispatcher and StateHasChanged is needed to redraw.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await InvokeAsync(async () =>
        {
            await LoadAsync();
            StateHasChanged();
        });
    }

    protected override async Task OnParametersSetAsync()
    {
        // ??= keeps later parameter sets from registering a second time.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        var scopeChanged = !TeamScopeRules.Same(_appliedScope, Scope);
        _appliedScope = Scope;

        if (_loadedVersion == Version)
        {
            // Re-filters only when loaded data exists and no load is running; a running load
            // applies the new _appliedScope itself when it finishes.
            if (scopeChanged && _failure is null && _loading is null)
            {
                await ApplyAsync();
            }

            return;
        }

        _loadedVersion = Version;
        await LoadAsync();
    }

    /// <summary>
    /// Tiles split rows by the area column, shown in this order.
    /// </summary>
    private readonly static GridTiles<AdminActivityDto> _tiles = new()
    {
        Column = "area",
        Order = ["Access", "Configuration"],
    };

    private static readonly GridSort _initialSort = new("when", Descending: true);

    private static readonly IReadOnlyList<GridColumn<AdminActivityDto>> _columns =
    [
        new() { Key = "when", Label = "When", Width = "145px", Value = When, Mono = true, Tone = "muted", Noun = "when it happened",
            SortValue = r => r.OccurredAt.Ticks, SortLabels = ("oldest first", "newest first") },
        new() { Key = "area", FilterSection = "What", Label = "Area", Width = "118px",
            Value = r => r.Area, Filter = true, Groupable = true, Tone = "muted", AllLabel = "Both", Noun = "area" },
        new() { Key = "event", FilterSection = "What", Label = "Event", Width = "minmax(178px,1.1fr)",
            Value = r => r.Event, Filter = true, Groupable = true, Noun = "event" },
        new() { Key = "subject", FilterSection = "What", Label = "Subject", Width = "minmax(150px,1fr)",
            Value = r => r.Subject, Filter = true, Groupable = true, AllLabel = "Anyone or anything", Noun = "subject" },
        new() { Key = "detail", Label = "What happened", Width = "minmax(200px,1.5fr)",
            Value = r => r.Detail, Tone = "muted", Noun = "what happened" },
        new() { Key = "by", FilterSection = "Who", Label = "By", Width = "136px",
            Value = r => r.By, Filter = true, Groupable = true, Tone = "muted", AllLabel = "Anyone", Noun = "who did it" },
        GridColumn<AdminActivityDto>.RecordId(r => EvtaRel.UI.Services.Diagnostics.OpenRecords.StoredId(r.Id), "ID", true),
    ];

    /// <summary>
    /// Fetches up to 300 audit entries and keeps only types with a name below, mapping each to an
    /// Access row. Detail prefers an old and new value pair, then the description, then the reason,
    /// then a placeholder: OldValue "Pharmacist" and NewValue "Manager" give "Pharmacist →
    /// Manager". The "user:" prefix on Id keeps these keys apart from other ids.
    /// </summary>
    private async Task<List<AdminActivityDto>> ReadUserAuditAsync()
    {
        var names = new Dictionary<Raldalio.Core.Enums.UserAuditType, string>
        {
            [Raldalio.Core.Enums.UserAuditType.Created] = "Account created",
            [Raldalio.Core.Enums.UserAuditType.Suspended] = "Access suspended",
            [Raldalio.Core.Enums.UserAuditType.Reinstated] = "Access restored",
            [Raldalio.Core.Enums.UserAuditType.Terminated] = "Terminated",
            [Raldalio.Core.Enums.UserAuditType.Rehired] = "Rehired",
            [Raldalio.Core.Enums.UserAuditType.Deactivated] = "Access ended",
            [Raldalio.Core.Enums.UserAuditType.PositionChanged] = "Position changed",
            [Raldalio.Core.Enums.UserAuditType.AdminExport] = "Exported",
        };

        var audit = await Api.GetUserAuditHistoryAsync(300);
        // ByAdministrator is true only when a performer name exists, is not the placeholder, and
        // differs from the subject's name ignoring case.
        return audit.Where(a => names.ContainsKey(a.AuditType)).Select(a => new AdminActivityDto
        {
            Id = $"user:{a.Id}",
            OccurredAt = a.OccurredAt,
            Area = "Access",
            Event = names[a.AuditType],
            Subject = a.UserName,
            Detail = a.OldValue is { Length: > 0 } && a.NewValue is { Length: > 0 }
                ? a.OldValue + " → " + a.NewValue
                : a.Description is { Length: > 0 } d ? d
                : a.Reason is { Length: > 0 } r ? r : "Nothing further recorded",
            By = a.PerformedByName is { Length: > 0 } n ? n : "Not recorded",
            ByAdministrator = a.PerformedByName is { Length: > 0 } p
                && p != "Not recorded"
                && !string.Equals(p, a.UserName, StringComparison.OrdinalIgnoreCase),
            TeamIds = a.TeamIds ?? [],
        }).ToList();
    }

    private static string When(AdminActivityDto r) => NzClock.ToNz(r.OccurredAt).ToString("d MMM yyyy HH:mm");

    /// <summary>
    /// "Access" and "Configuration" map to their kinds and any other text maps to All; picking the
    /// current kind returns early without re-filtering or reporting a count.
    /// </summary>
    private async Task PickedAsync(string area)
    {
        var next = area switch
        {
            nameof(AdminActivityKind.Access) => AdminActivityKind.Access,
            nameof(AdminActivityKind.Configuration) => AdminActivityKind.Configuration,
            _ => AdminActivityKind.All,
        };

        if (_kind == next)
        {
            return;
        }

        _kind = next;
        await ApplyAsync();
    }

    /// <summary>
    /// Scope is applied before kind, so _rows is always a subset of _scoped.
    /// </summary>
    private async Task ApplyAsync()
    {
        _scoped = _all.Where(r => TeamScopeRules.InScope(r.TeamIds, _appliedScope)).ToList();
        _rows = _scoped.Where(r => AdminActivityRules.Matches(r, _kind)).ToList();
        // With an empty scope nothing counts as outside, so the list is left empty rather than
        // filtered.
        _outside = _appliedScope.Count == 0
            ? new System.Collections.Generic.List<AdminActivityDto>()
            : _all.Where(r => !TeamScopeRules.InScope(r.TeamIds, _appliedScope) && AdminActivityRules.Matches(r, _kind)).ToList();
        await CountChanged.InvokeAsync(_rows.Count);
    }

    /// <summary>
    /// Marks the grid as loading and clears any earlier failure before fetching.
    /// </summary>
    private async Task LoadAsync()
    {
        _loading = new GridLoading("Loading the admin log");
        _failure = null;

        try
        {
            await Kept.RunAsync("admin.activity", async () =>
            {
                try
                {
                    // Asks for up to 500 events; any exception here falls through to the audit
                    // fallback.
                    var entries = await Api.GetAdminActivityAsync(500);
                    _fallback = false;
                    return entries;
                }
                catch (Exception)
                {
                    // If the fallback also throws, the exception reaches the outer catch below.
                    var entries = await ReadUserAuditAsync();
                    _fallback = true;
                    return entries;
                }
            }, async all =>
            {
                // Replaces the data, tells the freshness tracker a load finished, then re-filters
                // with the current scope and kind.
                _all = all;
                _freshnessSource?.Loaded();
                await ApplyAsync();
            }, () => { _loading = null; StateHasChanged(); });
        }
        catch (Exception ex)
        {
            // On failure the loaded and derived lists are emptied and the count is reported as
            // null rather than zero.
            _all = new List<AdminActivityDto>();
            _scoped = new List<AdminActivityDto>();
            _rows = new List<AdminActivityDto>();
            _failure = ex.ToUserMessage();
            await CountChanged.InvokeAsync(null);
        }
        finally
        {
            // Runs on success and failure alike, so the grid never stays in its loading state.
            _loading = null;
        }
    }

    /// <summary>
    /// Exports only _rows, the rows matching scope and area; the count uses N0, so 1234 rows read
    /// "1,234 events".
    /// </summary>
    public CsvExport BuildExport() => new(
        AdminActivityRules.Title(_kind),
        $"{_rows.Count:N0} events · {(_fallback ? FallbackNote : LogNote)}",
        ["When", "Area", "Event", "Subject", "What happened", "By"],
        _rows.Select(r => (IReadOnlyList<string?>)[When(r), r.Area, r.Event, r.Subject, r.Detail, r.By]).ToList());

    /// <summary>
    /// Unregisters from the freshness tracker so it no longer calls back into this component.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();
}
