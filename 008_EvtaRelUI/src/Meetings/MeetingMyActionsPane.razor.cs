/*
 * Shows the signed-in person's meeting actions from every meeting in one grid and lets them open a
 * meeting's minutes or mark an action done or open again. Loading fills the row list or a failure
 * message, and rendering picks one of three states: error with retry, loading, or the grid.
 * Marking an action done or open again swaps the server's returned row into the list and sets a
 * status line above the grid. When a freshness tracker is cascaded in, the pane registers with it
 * so a refresh re-runs the same load.
 */
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Client;
using Raldalio.Client.Meetings;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Meetings;

/// <summary>
/// The cross-meeting Actions pane: every action given to the signed-in person, each one
/// open or done. The due-date chip carries the overdue rule
/// (<see cref="MeetingsCentreRules.ActionDue(MeetingActionDto, DateTime)"/>), anchored on
/// today.
/// </summary>
public class MeetingMyActionsPane : ComponentBase, IDisposable
{
    /// <summary>
    /// Null means not loaded yet, which renders the loading state. An empty list is different: it
    /// renders the grid with its empty title and note.
    /// </summary>
    private List<MeetingActionDto>? _rows;
    /// <summary>
    /// When set, the render shows only the inline error and its retry button, ahead of the loading
    /// and grid states.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Outcome of the last mark-done or open-again attempt, shown above the grid. It stays until
    /// the next attempt replaces it.
    /// </summary>
    private string? _action;
    /// <summary>
    /// Registration handle with the tracker. It is null when no tracker is cascaded, and it is
    /// released in Dispose.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    // ─── Rendering ─────────────────────────────────────────────────────────

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "Your actions did not load");
            builder.AddComponentParameter(2, "Message", failure);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(4, "button");
                retry.AddAttribute(5, "class", "pctl");
                retry.AddAttribute(6, "type", "button");
                // Retry runs the same load as first render. Creating the callback with this
                // component as receiver makes Blazor re-render the pane once the load finishes.
                retry.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                retry.AddContent(8, "Try again");
                retry.CloseElement();
            }));
            builder.CloseComponent();
            return;
        }

        // Reached only after a load has succeeded or while one is in flight, because a failure
        // returns above.
        if (_rows == null)
        {
            builder.OpenComponent<DsStateLoading>(9);
            builder.AddComponentParameter(10, "Label", "Loading your actions");
            builder.CloseComponent();
            return;
        }

        if (_action is { } action)
        {
            builder.OpenElement(11, "p");
            builder.AddAttribute(12, "class", "mt-action");
            builder.AddAttribute(13, "role", "status");
            builder.AddContent(14, action);
            builder.CloseElement();
        }

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "mt-gridslot");
        builder.OpenComponent<DsDataGrid<MeetingActionDto>>(17);
        builder.AddComponentParameter(18, "StateKey", "meetings.actions");
        builder.AddComponentParameter(19, "Toolbar", GridToolbar.Full);
        builder.AddComponentParameter(20, "Columns", Columns);
        // Ordered is rebuilt on every render, so rows replaced by CloseAsync move to their new
        // place. State is ordered by its enum value.
        builder.AddComponentParameter(21, "Rows", Ordered);
        // Rows are keyed by Id, so a row swapped in after closing keeps its identity in the grid.
        builder.AddComponentParameter(22, "RowKey", (Func<MeetingActionDto, object>)(r => r.Id));
        builder.AddComponentParameter(23, "SearchPlaceholder", "Search an action or a meeting");
        builder.AddComponentParameter(24, "OnRowClick", EventCallback.Factory.Create<MeetingActionDto>(this, Open));
        builder.AddComponentParameter(25, "RowActions", (Func<MeetingActionDto, IReadOnlyList<GridMenuItem>>)Actions);
        builder.AddComponentParameter(26, "CountNoun", new GridCountNoun("action", "actions"));
        builder.AddComponentParameter(27, "EmptyTitle", "No action has been given to you");
        builder.AddComponentParameter(28, "EmptyNote", "An action given to you in a meeting shows here, and in your To do list, once its minutes are sent.");
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>Rows with open ones first, then by due date, then by number.</summary>
    private IReadOnlyList<MeetingActionDto> Ordered =>
        _rows?.OrderBy(a => a.State).ThenBy(a => a.DueOn).ThenBy(a => a.Number).ToList()
        ?? new List<MeetingActionDto>();

    // ─── The table wiring ──────────────────────────────────────────────────

    private IReadOnlyList<GridColumn<MeetingActionDto>> Columns => new[]
    {
        new GridColumn<MeetingActionDto>
            { Key = "ref", Label = "Action", Width = "minmax(80px,max-content)", Value = r => r.Ref, Mono = true },
        new GridColumn<MeetingActionDto>
            { Key = "what", Label = "What", Width = "minmax(240px,2fr)", Value = r => r.What, Sub = r => r.ItemWords },
        new GridColumn<MeetingActionDto>
        {
            Key = "meeting", Label = "Meeting", Width = "minmax(180px,1fr)", Value = r => r.MeetingTitle,
            Sub = r => MeetingsCentreRules.When(r.MeetingStartsAt, null), Filter = true
        },
        new GridColumn<MeetingActionDto>
            { Key = "with", Label = "With", Width = "minmax(140px,1fr)", Value = r => string.Join(", ", r.People.Select(p => p.Name)), Tone = "muted" },
        new GridColumn<MeetingActionDto>
        {
            Key = "due", Label = "Due", Width = "minmax(170px,max-content)", Value = r => MeetingsCentreRules.ActionDue(r, DateTime.Today),
            SortValue = r => r.DueOn.ToString("s"),
            Render = r => builder =>
            {
                // The chip's label and tone both use today's date, the same anchor as the column's
                // text value. Sorting instead uses DueOn in the "s" pattern (yyyy-MM-ddTHH:mm:ss),
                // so string order follows date order.
                builder.OpenComponent<DsChip>(0);
                builder.AddComponentParameter(1, "Label", MeetingsCentreRules.ActionDue(r, DateTime.Today));
                builder.AddComponentParameter(2, "Tone", MeetingsCentreRules.ActionTone(r, DateTime.Today));
                builder.CloseComponent();
                builder.AddContent(3, " ");
            }
        },
        new GridColumn<MeetingActionDto>
            { Key = "given", Label = "Given by", Width = "minmax(120px,max-content)", Value = r => r.GivenBy, Tone = "muted", Filter = true }
    };

    /// <summary>
    /// Always returns two items: opening the minutes, then a toggle. Any state other than Open gets
    /// the open-again verb, which calls CloseAsync with done false.
    /// </summary>
    private IReadOnlyList<GridMenuItem> Actions(MeetingActionDto row)
    {
        return new[]
        {
            new GridMenuItem("Open the minutes", () => Open(row), false, null),
            // The server holds any other person to their own — read the reason off the row
            // rather than hiding the verb, so the gap is explained rather than silent.
            row.State == MeetingActionState.Open
                ? new GridMenuItem("Mark done", () => CloseAsync(row, true), false,
                    row.MayClose ? null : "Only someone it was given to may mark it done")
                : new GridMenuItem("Open it again", () => CloseAsync(row, false), false,
                    row.MayClose ? null : "Only someone it was given to may open it again")
        };
    }

    // ─── Loading ───────────────────────────────────────────────────────────

    /// <summary>
    /// The freshness tracker cascaded to this pane, if any; null when the pane renders on its own.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// The refresh callback calls InvokeAsync(StateHasChanged) itself because the tracker's call
    /// does not come through an event callback on this component.
    /// </summary>
    protected override Task OnInitializedAsync()
    {
        // Register once.
        _freshnessSource ??= Freshness?.Register(async () => { await LoadAsync(); await InvokeAsync(StateHasChanged); });
        return LoadAsync();
    }

    /// <summary>
    /// Does nothing when no tracker was cascaded, since no source was registered.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// Re-read the worklist. Also run by the freshness tracker on a refresh.
    /// </summary>
    private async Task LoadAsync()
    {
        // Cleared before the attempt so that a successful retry leaves the error state. If the
        // error came from the first load, the pane shows the loading state during the retry
        // because rows are still null.
        _failure = null;
        // Loaded is reported to the tracker only on success. A failed reload keeps the earlier
        // rows but shows the error state instead of them.
        try { _rows = await MeetingsProperApi.GetMyMeetingActionsAsync(Api); _freshnessSource?.Loaded(); }
        catch (Exception e) { _failure = e.ToUserMessage(); }
    }

    // ─── Doing it ──────────────────────────────────────────────────────────

    private void Open(MeetingActionDto row) =>
        Nav.NavigateTo(MeetingsCentreRules.MeetingRoute(row.MeetingId, "minutes"));

    private async Task CloseAsync(MeetingActionDto row, bool done)
    {
        try
        {
            // The server returns the updated action, which becomes the source for the row's state,
            // due chip and verbs.
            var closed = await MeetingsProperApi.CloseMeetingActionAsync(Api, row.Id, done);
            // Rows are non-null here because the grid, and so its row menu, renders only after a
            // successful load. A row missing from the list, such as one dropped by a reload, gives
            // -1 and is skipped.
            var at = _rows!.FindIndex(a => a.Id == row.Id);
            if (at >= 0) _rows[at] = closed;
            // For example, a row whose Ref is A-7 and done true gives "A-7 is done."
            _action = done ? $"{row.Ref} is done." : $"{row.Ref} is open again.";
        }
        catch (Exception e) { _action = (done ? "Not marked done: " : "Not opened again: ") + e.ToClause(); }
        // Renders explicitly after both success and failure so the replaced row and the status
        // line appear.
        StateHasChanged();
    }
}
