/*
 * Shows the reminders currently firing, read from the shared injected `ReminderList`, inside a
 * `DsPopUp`, and renders nothing while none fire. Each render builds three fragments for the
 * popup's slots: rows, a "more"/failure block, and a foot. The rows fragment tallies how many rows
 * it drew in a local that the more fragment then reads. Rows are either a flat list capped at
 * `Room`, or groups from `ReminderWords.BatchGroups` whose open state combines each group's
 * `Folded` default with `_turned`. Actions (done, snooze one, snooze a set) go through
 * `ReminderList` with `_busy` raised around them and keep any returned failure text. A 30-second
 * timer and the list's `Changed` event trigger re-renders.
 */
using Raldalio.Application.DTOs.Manager;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The bell's batch of firing reminders, shown in one `DsPopUp`: the rows (flat, or
/// in groups that fold), a "more" line and any failure, and a foot that snoozes
/// them all. Each row can be marked done, opened, or snoozed on its own.
/// </summary>
public class ReminderToast : ComponentBase, IDisposable
{
    /// How many rows the panel shows at most.
    private const int Room = 6;

    /// Groups the caller toggled away from their default. Not persisted.
    private readonly HashSet<string> _turned = [];

    /// <summary>
    /// The timer callback runs on a thread-pool thread, so it hands work to the renderer through
    /// `InvokeAsync`.
    /// </summary>
    private Timer? _clock;
    /// <summary>
    /// True while a list call is awaited. It disables the done and snooze buttons, is passed to
    /// each row's snoozer, and suppresses the periodic reload.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Each action overwrites this with whatever its list call returns. It is shown in the more
    /// block as an alert.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Counts timer ticks so that `TickAsync` can reload on every tenth.
    /// </summary>
    private int _ticks;

    /// When set, the "more" line becomes a button that opens the full panel.
    [Parameter]
    public string? Rail { get; set; }

    [Inject]
    private NavigationManager Nav { get; set; } = default!;

    /// The shared list of reminders. The 30-second tick keeps relative times current.
    [Inject]
    private ReminderList List { get; set; } = default!;

    /// <summary>
    /// The client is passed into each `ReminderList` call rather than stored by the list.
    /// </summary>
    [Inject]
    private Raldalio.Client.IRaldalioApiClient Api { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // `firing` is recomputed from the clock on every render. The pattern on the next line also
        // treats a null result as empty.
        var firing = List.Firing(Raldalio.Core.Time.NzClock.Now);
        // Returning before opening any element renders nothing at all, so the popup disappears
        // once nothing fires.
        if (firing is not { Count: > 0 }) return;

        var today = Raldalio.Core.Time.NzClock.Today;
        // A null result selects the flat layout below.
        var groups = ReminderWords.BatchGroups(firing, today);
        // The rows closure increments this and the more closure reads it. The "more" count is
        // right only if the popup renders `Rows` before `ChildContent`.
        var shown = 0;

        RenderFragment rows = b =>
        {
            if (groups is null)
            {
                // Example: with 9 firing and `Room` at 6, six rows render, `shown` ends at 6, and
                // the more line reports 3.
                foreach (var r in firing.Take(Room))
                {
                    b.AddContent(7, Row(r, today));
                    shown++;
                }
                return;
            }

            foreach (var g in groups)
            {
                var open = IsOpen(g);

                b.OpenElement(8, "li");
                b.AddAttribute(9, "class", "rmbg");
                // Keying by group key keeps each header's diff and state tied to its group as
                // groups appear or vanish.
                b.SetKey(g.Key);

                b.OpenElement(10, "span");
                b.AddAttribute(11, "class", "rmbgn");
                b.AddContent(12, g.Label);
                b.AddContent(13, " ");
                b.OpenElement(14, "span");
                b.AddAttribute(15, "class", "rmbgc");
                b.AddMarkupContent(16, "· ");
                b.AddContent(17, g.Items.Count);
                b.CloseElement();
                b.CloseElement();

                b.AddMarkupContent(18, "\r\n                        ");

                b.OpenElement(19, "button");
                b.AddAttribute(20, "type", "button");
                b.AddAttribute(21, "class", "rmbtn");
                b.AddAttribute(22, "aria-expanded", open ? "true" : "false");
                // `Toggle` only flips set membership. This component's own event callback triggers
                // the re-render that shows the change.
                b.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(g)));
                b.AddContent(24, open ? "Hide" : "Show");
                b.CloseElement();

                b.AddMarkupContent(25, "\r\n                        ");

                b.OpenElement(26, "button");
                b.AddAttribute(27, "type", "button");
                b.AddAttribute(28, "class", "rmbtn");
                b.AddAttribute(29, "disabled", _busy);
                b.AddAttribute(30, "aria-label", $"Snooze these: {g.Label}, {g.Items.Count}");
                // Snoozes only this group's items, not the whole batch.
                b.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SnoozeAllAsync(g.Items)));
                b.AddContent(32, "Snooze these");
                b.CloseElement();

                b.CloseElement();

                // A closed group shows just its header. Its items count neither toward `shown` nor
                // toward "more".
                if (!open) continue;
                // The `Room` budget is shared across open groups. With groups of 4 and 5, all 4
                // show, then 2, then none for later groups. `Math.Max` keeps `Take` from receiving
                // a negative count.
                foreach (var r in g.Items.Take(Math.Max(0, Room - shown)))
                {
                    b.AddContent(33, Row(r, today));
                    shown++;
                }
            }
        };

        RenderFragment more = b =>
        {
            // Continuing the grouped example: 4 + 5 open items minus 6 shown leaves 3.
            var left = MoreThanShown(firing, groups, shown);
            if (left > 0)
            {
                // Only whether `Rail` is null matters here; its value is not read.
                if (Rail is null)
                {
                    b.OpenElement(35, "span");
                    b.AddAttribute(36, "class", "ds-popup-more");
                    b.AddContent(37, ReminderWords.BatchMore(left));
                    b.CloseElement();
                }
                else
                {
                    b.OpenElement(38, "button");
                    b.AddAttribute(39, "type", "button");
                    b.AddAttribute(40, "class", "ds-popup-more");
                    b.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => List.SetPanel(true)));
                    b.AddContent(42, ReminderWords.BatchMore(left));
                    b.CloseElement();
                }
            }

            if (_failure is { } failure)
            {
                b.OpenElement(43, "span");
                b.AddAttribute(44, "class", "rmterr");
                b.AddAttribute(45, "role", "alert");
                b.AddContent(46, failure);
                b.CloseElement();
            }
        };

        RenderFragment foot = b =>
        {
            b.OpenElement(48, "span");
            b.AddContent(49, "Snooze all brings each one back tomorrow at its own time.");
            b.CloseElement();
            b.AddMarkupContent(50, "\r\n            ");
            b.OpenElement(51, "button");
            b.AddAttribute(52, "type", "button");
            b.AddAttribute(53, "class", "rmpri");
            b.AddAttribute(54, "disabled", _busy);
            // Captures this render's `firing` list, so the click snoozes exactly the reminders
            // that were on screen.
            b.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SnoozeAllAsync(firing)));
            b.AddContent(56, "Snooze all");
            b.CloseElement();
        };

        __builder.OpenComponent<DsPopUp>(0);
        __builder.AddComponentParameter(1, "Class", "rmbatch");
        __builder.AddComponentParameter(2, "Title", ReminderWords.BatchTitle(firing.Count));
        __builder.AddComponentParameter(3, "TitleId", "rmb-title");
        __builder.AddComponentParameter(4, "Live", true);
        __builder.AddComponentParameter(5, "Leads", true);
        // The three fragments go in as `RenderFragment` parameters. Their sequence numbers occupy
        // separate ranges from this outer block.
        __builder.AddAttribute(6, "Rows", rows);
        __builder.AddAttribute(34, "ChildContent", more);
        __builder.AddAttribute(47, "Foot", foot);
        __builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        List.Changed += OnChanged;
        // The first tick comes 30 seconds after initialisation. The discarded task means errors in
        // `TickAsync` are not observed here.
        _clock = new Timer(_ => _ = InvokeAsync(TickAsync), null,
            TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));

        // Only when nothing has loaded the shared list yet.
        if (List.Items is null) await List.LoadAsync(Api);
    }

    /// <summary>
    /// Unsubscribing stops the shared, longer-lived list from calling back into a disposed
    /// component. Disposing the timer stops further ticks.
    /// </summary>
    public void Dispose()
    {
        List.Changed -= OnChanged;
        _clock?.Dispose();
    }

    /// <summary>
    /// `Changed` may be raised off the renderer's context, so the re-render is dispatched through
    /// `InvokeAsync`.
    /// </summary>
    private void OnChanged() => _ = InvokeAsync(StateHasChanged);

    private async Task TickAsync()
    {
        // Every tenth tick also reloads, so a newly due reminder appears without a
        // page reload.
        if (++_ticks % 10 == 0 && !_busy && List.Items is not null)
            await List.LoadAsync(Api);

        // Renders on every tick, reload or not, so relative times in the kickers refresh.
        StateHasChanged();
    }

    private async Task SnoozeAllAsync(IEnumerable<PersonalReminderDto> rows)
    {
        // Because Blazor re-renders when an async handler first yields, the buttons show as
        // disabled while the call is in flight.
        _busy = true;
        _failure = await List.SnoozeAllAsync(Api, rows, Raldalio.Core.Time.NzClock.Today);
        _busy = false;
    }

    /// Take the popover off it first, then go.
    private void Open(PersonalReminderDto r, string route)
    {
        // The reminder is dismissed from the shared list before navigating away.
        List.Dismiss(r.Id);
        Nav.NavigateTo(route);
    }

    private async Task SnoozeAsync(PersonalReminderDto r, SnoozeChoice choice)
    {
        _busy = true;
        _failure = await List.SnoozeAsync(Api, r, choice.Date, choice.Time);
        _busy = false;
    }

    private async Task DoneAsync(PersonalReminderDto r)
    {
        _busy = true;
        _failure = await List.DoneAsync(Api, r);
        _busy = false;
    }

    /// <summary>
    /// Open when `Folded` equals membership in `_turned`. A folded group opens once turned; an
    /// unfolded group is open until turned.
    /// </summary>
    private bool IsOpen(BatchGroup g) => g.Folded == _turned.Contains(g.Key);

    private void Toggle(BatchGroup g)
    {
        // `Remove` returns false when the key is absent, and only then is the key added, giving a
        // toggle in one step.
        if (!_turned.Remove(g.Key)) _turned.Add(g.Key);
    }

    private int MoreThanShown(IReadOnlyList<PersonalReminderDto> firing, IReadOnlyList<BatchGroup>? groups, int shown)
        => groups is null ? firing.Count - shown : groups.Where(IsOpen).Sum(g => g.Items.Count) - shown;

    /// One firing reminder: done, its words, then open (when it links somewhere) and
    /// snooze.
    private RenderFragment Row(PersonalReminderDto r, DateTime today) => __builder =>
    {
        __builder.OpenElement(57, "li");
        __builder.AddAttribute(58, "class", "ds-popup-row");
        // Keying rows by `Id` keeps each row's `ReminderSnooze` instance, and its open panel,
        // attached to the same reminder across renders.
        __builder.SetKey(r.Id);
        __builder.OpenElement(59, "button");
        __builder.AddAttribute(60, "type", "button");
        __builder.AddAttribute(61, "class", "rmc");
        __builder.AddAttribute(62, "title", ReminderWords.DoneTitle(r));
        __builder.AddAttribute(63, "aria-label", ReminderWords.DoneTitle(r) + ": " + r.Text);
        __builder.AddAttribute(64, "disabled", _busy);
        __builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DoneAsync(r)));

        __builder.AddMarkupContent(66, "✓");
        __builder.CloseElement();

        __builder.AddMarkupContent(67, "\r\n            ");

        __builder.OpenElement(68, "span");
        __builder.AddAttribute(69, "class", "ds-popup-words");
        __builder.OpenElement(70, "span");
        __builder.AddAttribute(71, "class", "rmtk");
        __builder.AddContent(72, ReminderWords.ToastKicker(r, today));
        __builder.CloseElement();

        __builder.AddMarkupContent(73, "\r\n                ");
        __builder.OpenElement(74, "span");
        __builder.AddAttribute(75, "class", "ds-popup-line rmbtx");
        __builder.AddContent(76, r.Text);
        __builder.CloseElement();

        __builder.CloseElement();

        __builder.AddMarkupContent(77, "\r\n            ");

        __builder.OpenElement(78, "span");
        __builder.AddAttribute(79, "class", "ds-popup-acts");
        var route = r.LinkRoute;
        // A null or empty route leaves the row without an Open button.
        if (route is { Length: > 0 })
        {
            __builder.OpenElement(80, "button");
            __builder.AddAttribute(81, "type", "button");
            __builder.AddAttribute(82, "class", "rmbtn");
            __builder.AddAttribute(83, "title", "Open " + r.LinkLabel);
            __builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(r, route)));

            __builder.AddContent(85, "Open");
            __builder.CloseElement();
        }

        // Each row gets its own snoozer. Its choice is routed back to `SnoozeAsync` together with
        // this row's reminder.
        __builder.OpenComponent<ReminderSnooze>(86);
        __builder.AddComponentParameter(87, "Busy", _busy);
        __builder.AddComponentParameter(88, "OnSnooze",
            EventCallback.Factory.Create<SnoozeChoice>(this, c => SnoozeAsync(r, c)));

        __builder.CloseComponent();
        __builder.CloseElement();

        __builder.CloseElement();
    };
}
