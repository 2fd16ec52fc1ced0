/*
 * A Blazor meetings page that signs the viewer out to the home route when there is no account,
 * reads their permissions and shows a message instead of the list when they are not staff. It then
 * loads either every meeting or only their own, plus the meetings their teams are on for roster
 * workers. A strip key chosen from the link or the tab bar filters which rows show and which tab
 * counts appear. Deleting goes through a confirmation held in `_deleting` and can take later
 * repeats with it. The freshness tracker's callback reloads the lists, and `Dispose` drops that
 * registration.
 */
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Client;
using Raldalio.Client.Meetings;
using Raldalio.Client.Modules;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;

namespace EvtaRel.UI.Meetings;

/// <summary>
/// The centre opens knowing whether the viewer may run or work rosters, so what it shows up front is what they came for.
/// </summary>
public partial class MeetingsCentre
{
    /// <summary>
    /// Read from the `tab` query value, but only honoured in `OnInitializedAsync` after permissions
    /// show the viewer may see that strip; an absent value matches none of the checks.
    /// </summary>
    [SupplyParameterFromQuery(Name = "tab")] public string TabQuery { get; set; } = null!;
    /// <summary>
    /// Used with `?.` at registration, so without a tracker no refresh callback is ever set up.
    /// </summary>
    [CascadingParameter] public FreshnessTracker Freshness { get; set; } = null!;

    /// <summary>
    /// Set at most once thanks to `??=`, so running initialisation again does not register a second
    /// callback.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// Stands until permissions are read; if that read throws it stays as it is, but `_failure` is
    /// set and nothing loads.
    /// </summary>
    private MeetingsViewer _viewer = new(true, false);
    /// <summary>
    /// Null means no list has been read yet, which is how `LoadAsync` tells a first failure from a
    /// failed refresh.
    /// </summary>
    private List<MeetingRowDto>? _rows;
    /// <summary>
    /// Only filled when the viewer works rosters.
    /// </summary>
    private List<MeetingForManagerDto>? _affecting;
    /// <summary>
    /// When set, the page shows this message instead of the centre; `LoadAsync` clears it each
    /// time.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// A one-line outcome message, cleared whenever the strip changes.
    /// </summary>
    private string? _action;
    private bool _adding;
    private bool _newBank;
    /// <summary>
    /// The fallback when the link names no strip, or one this viewer may not see.
    /// </summary>
    private string _strip = "coming";
    /// <summary>
    /// The viewer's user id, matched against `HostUserId` for the Yours count and passed to strip
    /// filtering.
    /// </summary>
    private int _me;
    /// <summary>
    /// The row awaiting delete confirmation, set by the Delete menu item.
    /// </summary>
    private MeetingRowDto? _deleting;

    // There are two sources here, this centre's own rows and the meetings people on this manager's teams are on, so there are two grids.
    private static readonly IReadOnlyList<GridColumn<MeetingForManagerDto>> AffectingColumns =
    [
        new GridColumn<MeetingForManagerDto> { Key = "when", Label = "When", Width = "minmax(170px,max-content)", Value = r => MeetingsCentreRules.When(r.StartsAt), SortValue = r => r.StartsAt.ToString("s") },
        new GridColumn<MeetingForManagerDto> { Key = "title", Label = "Meeting", Width = "minmax(220px,2fr)", Value = r => r.Title, Sub = r => r.Place },
        new GridColumn<MeetingForManagerDto> { Key = "host", Label = "Host", Width = "minmax(120px,1fr)", Value = r => r.HostName, Filter = true },
        new GridColumn<MeetingForManagerDto> { Key = "progress", Label = "Your people", Width = "minmax(220px,1.5fr)", Value = MeetingRosterRules.ManagerProgress, Render = r => b => { b.OpenElement(88, "span"); b.AddAttribute(89, "class", "mt-cl"); b.AddContent(90, MeetingRosterRules.ManagerProgress(r)); if (r.ToCall > 0) { b.OpenComponent<DsChip>(91); b.AddComponentParameter(92, nameof(DsChip.Label), $"{r.ToCall} to call"); b.AddComponentParameter(93, nameof(DsChip.Tone), "warn"); b.CloseComponent(); } b.CloseElement(); b.AddContent(94, " "); } },
    ];

    /// <summary>
    /// Empty before the first load, otherwise the rows the current strip selects for this user as
    /// of today.
    /// </summary>
    private IReadOnlyList<MeetingRowDto> Shown => _rows is null ? [] : MeetingsCentreRules.InStrip(_rows, _strip, _me, DateTime.Today);

    /// <summary>
    /// With five rows, three coming up and one running, this reads "3 coming up · 1 open now".
    /// </summary>
    private string MetaLine => _rows is null ? "Staff meetings run through Raldalio"
        : $"{_rows.Count(r => MeetingsCentreRules.IsComingUp(r, DateTime.Today))} coming up · {_rows.Count(r => r.Status == MeetingStatus.Running)} open now";

    /// <summary>
    /// The `yours` case is only reachable by viewers who can run meetings, since only they get that
    /// strip.
    /// </summary>
    private string EmptyTitle => _strip switch { "held" => "No meeting has been held yet", "yours" => "You are not hosting a meeting", _ => _viewer.CanRun ? "Nothing is coming up" : "You are not invited to a meeting coming up" };

    private string EmptyNote => _strip switch
    {
        "held" => "A meeting moves here once it has ended, or its day has passed.",
        _ => _viewer.CanRun ? "New meeting sets one up: its programme, teams and the room code people join with." : "A meeting shows here once its host has put you on it."
    };

    // Question banks sit at the end: they belong to running a meeting rather than to any one of them.
    private IReadOnlyList<DsTabBar.Tab> StripTabs => [
        new("coming", "Coming up", _rows?.Count(r => MeetingsCentreRules.IsComingUp(r, DateTime.Today)).ToString("N0")),
        new("held", "Held", _rows?.Count(r => !MeetingsCentreRules.IsComingUp(r, DateTime.Today)).ToString("N0")),
        .. _viewer.CanRun ? new[] { new DsTabBar.Tab("yours", "Yours", _rows?.Count(r => r.HostUserId == _me).ToString("N0")) } : [],
        new("notes", "My notes"),
        new("actions", "My actions"),
        .. _viewer.WorksRosters ? new[] { new DsTabBar.Tab("affecting", "Affecting your team", _affecting?.Count.ToString("N0")) } : [],
        .. _viewer.CanRun ? new[] { new DsTabBar.Tab("banks", "Question banks") } : []
    ];

    // ID last and off by default.
    private IReadOnlyList<GridColumn<MeetingRowDto>> Columns =>
    [
        new GridColumn<MeetingRowDto> { Key = "when", Label = "When", Width = "minmax(170px,max-content)", Value = r => MeetingsCentreRules.When(r.StartsAt, r.EndsAt), SortValue = r => r.StartsAt.ToString("s"), Mono = false },
        new GridColumn<MeetingRowDto> { Key = "title", Label = "Meeting", Width = "minmax(220px,2fr)", Value = r => r.Title, Sub = r => r.Kind ?? Raldalio.Core.Meetings.MeetingProperRules.TypeWord(r.Type) },
        new GridColumn<MeetingRowDto> { Key = "place", Label = "Where", Width = "minmax(120px,1fr)", Value = r => r.Place ?? "", Filter = true },
        new GridColumn<MeetingRowDto> { Key = "host", Label = "Host", Width = "minmax(120px,1fr)", Value = r => r.HostName, Filter = true },
        new GridColumn<MeetingRowDto> { Key = "programme", Label = "Programme", Width = "minmax(140px,1fr)", Value = r => r.Programme, Tone = "muted" },
        new GridColumn<MeetingRowDto> { Key = "people", Label = "People", Width = "minmax(110px,max-content)", Value = MeetingsCentreRules.Invited, Tone = "muted" },
        new GridColumn<MeetingRowDto> { Key = "status", Label = "Status", Width = "minmax(120px,max-content)", Value = r => MeetingsCentreRules.StatusWord(r, DateTime.Today), Filter = true, Render = r => b => { b.OpenElement(95, "span"); b.AddAttribute(96, "class", "mt-cl"); b.OpenElement(97, "span"); b.AddAttribute(98, "class", "mt-status"); b.AddAttribute(99, "data-tone", MeetingsCentreRules.StatusTone(r)); b.AddContent(100, MeetingsCentreRules.StatusWord(r, DateTime.Today)); b.CloseElement(); if (r.ProposalsWaiting > 0 && r.CanRun) { b.OpenComponent<DsChip>(101); b.AddComponentParameter(102, nameof(DsChip.Label), (string)$"{r.ProposalsWaiting} proposed"); b.AddComponentParameter(103, nameof(DsChip.Tone), "info"); b.CloseComponent(); } if (r.SentApologies) { b.OpenComponent<DsChip>(104); b.AddComponentParameter(105, nameof(DsChip.Label), "Apologies sent"); b.AddComponentParameter(106, nameof(DsChip.Tone), "muted"); b.CloseComponent(); } b.CloseElement(); b.AddContent(107, " "); } },
        new GridColumn<MeetingRowDto> { Key = "code", Label = "Room code", Width = "minmax(100px,max-content)", Value = r => MeetingsCentreRules.ShowCode(r.RoomCode), Mono = true, Tone = "muted" },
        GridColumn<MeetingRowDto>.RecordId(r => r.Id),
    ];

    /// <summary>
    /// Non-runners get only Open. Runners see Presenter and Delete on every row, with the last
    /// argument null where the row's own `CanRun` allows it and otherwise holding the explanation.
    /// </summary>
    private IReadOnlyList<GridMenuItem> Actions(MeetingRowDto row) => _viewer.CanRun
        ? [
            new("Open", () => Open(row), false, null),
            new("Presenter", () => Nav.NavigateTo(MeetingsCentreRules.MeetingRoute(row.Id, "presenter")), false, row.CanRun ? null : "Only the host, a co-host or an administrator may run it"),
            new("Delete", () => { _deleting = row; StateHasChanged(); }, true, row.CanRun ? null : "Only the host, a co-host or an administrator may delete it"),
          ]
        : [new("Open", () => Open(row), false, null)];

    /// <summary>
    /// The order is sign-in check, refresh registration, permissions and gate, strip choice, then
    /// load; a failure at the gate or the permission read skips the load.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // An unsigned-in visit leaves here before anything is asked.
        if (Auth.UserAccountId is null) { Nav.NavigateTo("/"); return; }
        // Registered before permissions are read, so it is in place even when the gate later
        // refuses the viewer.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        try
        {
            var permissions = await Api.GetCurrentUserPermissionsAsync();
            var modules = ModuleSurfaces.SetOf(permissions);
            // The viewer is built before the gate check, so the strip and tab rules already
            // reflect these permissions.
            _viewer = MeetingsViewer.For(permissions.IsAdministrator, permissions.HasPermission, modules);
            // A refused viewer gets the staff-only message, `_me` stays 0 and nothing is loaded.
            if (!MeetingsCentreRules.Reveals(permissions.IsAdministrator, permissions.HasPermission, modules))
            { _failure = "The Meetings centre is for staff."; return; }
            _me = permissions.UserId;
        }
        catch (Exception ex)
        {
            // A failed permission read ends initialisation here with its message; `_strip` stays
            // "coming".
            _failure = ex.ToUserMessage();
            return;
        }
        // The strip named in the link is only taken when this viewer may see it.
        _strip = TabQuery is "held" or "notes" or "actions" ? TabQuery
            : TabQuery is "yours" or "banks" && _viewer.CanRun ? TabQuery
            : TabQuery == "affecting" && _viewer.WorksRosters ? TabQuery
            : _strip;
        await LoadAsync();
    }

    /// <summary>
    /// The tracker's callback; it reloads and then re-renders through `InvokeAsync`, since the call
    /// may not arrive on the renderer's context.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadAsync()
    {
        _failure = null;
        try
        {
            // Those who may run meetings read the whole list; everybody else reads their own.
            _rows = _viewer.CanRun ? await MeetingsApi.GetMeetingsAsync(Api) : await MeetingsProperApi.GetMyMeetingsAsync(Api);
            // What somebody manages is read after the list, so a failed request for it does not sit against the centre's own data.
            if (_viewer.WorksRosters) _affecting = await MeetingsApi.GetMeetingsForManagerAsync(Api);
            // Reached only when every read in the block succeeded, so a failed read does not count
            // as fresh.
            _freshnessSource?.Loaded();
        }
        catch (Exception ex)
        {
            // A failed first load replaces the page with the error; a failed refresh keeps the old
            // rows and reports in the action line. A failed roster read after the list was read
            // also lands here.
            if (_rows is null) _failure = ex.ToUserMessage();
            else _action = "The list was not read again: " + ex.ToClause();
        }
    }

    /// <summary>
    /// The tab change is recorded with both the old and new keys before `_strip` is overwritten.
    /// </summary>
    private void SetStrip(string key)
    { NavigationTracker.TabShown(Provider, "/meetings", _strip, key); _strip = key; _action = null; }

    private void Open(MeetingRowDto row) => Nav.NavigateTo(MeetingsCentreRules.MeetingRoute(row.Id));

    /// <summary>
    /// Closes the add panel and sends the viewer to the new meeting's programme page; the awaited
    /// task is already complete, so it finishes synchronously.
    /// </summary>
    private async Task AddedAsync(MeetingDetailDto made)
    {
        _adding = false;
        Nav.NavigateTo(MeetingsCentreRules.MeetingRoute(made.Id, "programme"));
        await Task.CompletedTask;
    }

    private async Task DeleteAsync(bool andLater = false)
    {
        if (_deleting is not { } row) return;
        // Taken before `_deleting` is cleared, since `DeletingAfter` reads it and would give 0
        // afterwards.
        var after = DeletingAfter;
        // Cleared before the request, so the confirmation closes whether or not the delete
        // succeeds.
        _deleting = null;
        try
        {
            // Later repeats go only when asked and some exist: `andLater` true with `after` 0
            // still sends false.
            await MeetingsApi.DeleteMeetingAsync(Api, row.Id, andLater && after > 0);
            _action = andLater && after > 0 ? $"{row.Title} and {MeetingsCentreRules.LaterWords(after)} after it were deleted." : $"{row.Title} was deleted.";
            // Reloads only after a successful delete; on failure the old list stays with the "Not
            // deleted" message.
            await LoadAsync();
        }
        catch (Exception ex) { _action = "Not deleted: " + ex.ToClause(); }
    }

    /// <summary>How many later times of the meeting being deleted this one repeats, so the confirmation offers to take the run in question as well.</summary>
    private int DeletingAfter => _deleting is { RepeatId: { } repeat } && _rows is { } rows
        ? rows.Count(r => r.RepeatId == repeat && r.Id != _deleting.Id && r.StartsAt > _deleting.StartsAt && r.Status is not MeetingStatus.Complete)
        : 0;

    /// <summary>
    /// Drops the freshness registration so the tracker stops calling a disposed page.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();
}
