/*
 * Lists the paid shifts tied to public holidays and lets a permitted user tick them and mark them
 * Worked, Worked not their day or Taken, or clear the decision. On start the pane registers with
 * the page's freshness pill, reads the user's permissions, then loads the rows through KeptLoad;
 * each load re-picks the holiday, prunes the ticks and reports the still-to-decide count upward
 * through CountChanged. The grid shows only the rows under the picked holiday. A decision button
 * only records the choice and opens the confirmation; confirming sends the ticked rows in batches,
 * merges the replies into one outcome banner and reloads.
 */
using Raldalio.Application.DTOs.Payroll;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Core;
using Raldalio.Core.Payroll;
using Raldalio.Core.Roster;
using static Raldalio.Core.Payroll.PublicHolidayVisits;
using Raldalio.Client;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Payroll;

/// <summary>
/// Shifts on a public holiday, and how each is to be paid.
///
/// One row is one shift: a paid shift that starts on a public holiday or its
/// Mondayised day, or starts the day before and runs into one, or a shift
/// marked Worked or Taken on a day that is not a holiday. Ticked shifts can be
/// marked Worked, Worked not their day or Taken, or have their decision cleared.
/// </summary>
public class PayrollHolidaysPane : ComponentBase, IDisposable
{
    [Inject] private EvtaRel.UI.Services.SaveStatus.SaveStatusState SaveStatus { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    /// <summary>
    /// Used only to build the KeptLoad helper below.
    /// </summary>
    [Inject] private IServiceProvider Provider { get; set; } = null!;

    /// <summary>The page's freshness pill; this pane registers with it to reload
    /// itself alone.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>How many shifts are still to decide, so the holidays tab can carry a
    /// count: every shift on a day that is not a holiday, and every shift on the
    /// holiday itself with no decision yet. Null when nothing could be loaded.</summary>
    [Parameter] public EventCallback<int?> CountChanged { get; set; }

    private KeptLoad? _kept;
    /// <summary>
    /// Built on first use from the service provider and then reused for every load and for the
    /// grid's Updating flag.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    // The number of shifts a decision is applied to in one request; a larger
    // selection goes in batches.
    private const int Batch = 500;

    // What shows: the shifts still to decide, or the calendar.
    private const string Shifts = "shifts";
    private const string Calendar = "calendar";
    /// <summary>
    /// The pane opens on the shifts list; the strip at the top switches this between the two
    /// constants.
    /// </summary>
    private string _view = Shifts;

    // How many days the calendar reports as missing.
    private int _missing;
    /// <summary>
    /// Set in OnInitializedAsync, told Loaded after each successful load, and disposed with the
    /// pane.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// Null until a load succeeds; CanAct, GridTitle and the tab count all treat null as nothing
    /// loaded.
    /// </summary>
    private PayrollHolidaysDto? _data;
    /// <summary>
    /// The message from the last failed load; each LoadAsync clears it first.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Set when the server answers 403 or 404; the whole pane then shows a message instead of the
    /// tabs and grid.
    /// </summary>
    private bool _hidden;
    /// <summary>
    /// Non-null at start so the first render already shows the grid's loading state; LoadAsync
    /// clears it when done.
    /// </summary>
    private GridLoading? _loading = new("Reading the shifts on public holidays", null);

    /// <summary>
    /// True while DecideAsync is sending, which disables the decision buttons and makes a second
    /// DecideAsync return at once.
    /// </summary>
    private bool _busy;
    private bool _asking;
    /// <summary>
    /// The decision waiting for confirmation; null means clear the decision.
    /// </summary>
    private HolidayDecision? _decision;
    /// <summary>
    /// The banner from the last decision; Ask clears it when a new confirmation opens.
    /// </summary>
    private PayrollHolidayDecideResultDto? _outcome;

    /// <summary>
    /// The grid first sorts on the start column, whose key is "start" in the column list below.
    /// </summary>
    private static readonly GridSort _initialSort = new("start", false);

    // Stands for every holiday at once in the picker.
    private static readonly DateTime EveryHoliday = DateTime.MinValue;

    // Groups the shifts that are marked on a day that is not a holiday.
    private static readonly DateTime NotAHoliday = DateTime.MaxValue;

    /// <summary>
    /// Gives the key a row is grouped and picked under. A row not marked Mondayised uses its
    /// HolidayDate; a Mondayised row uses its OtherDay when set, else its HolidayDate. So a
    /// Mondayised row whose OtherDay equals another row's HolidayDate lands in that row's group.
    /// Every row marked on an ordinary day shares the NotAHoliday key, whatever its dates.
    /// </summary>
    private static DateTime HolidayKey(PayrollHolidayVisitDto r)
    {
        var day = r.Mondayised ? r.OtherDay ?? r.HolidayDate : r.HolidayDate;
        // Date drops any time of day, so rows on the same day always compare equal as keys.
        return r.OrdinaryDay ? NotAHoliday : day.Date;
    }
    /// <summary>
    /// With nothing picked yet, every holiday is shown.
    /// </summary>
    private DateTime Picked => _picked ?? EveryHoliday;
    /// <summary>
    /// Before the first successful load this is an empty list, so the grouping and counts below
    /// work on no rows.
    /// </summary>
    private IReadOnlyList<PayrollHolidayVisitDto> Rows => _data?.Visits ?? new List<PayrollHolidayVisitDto>();
    private IReadOnlyList<PayrollHolidayVisitDto> Shown => Picked == EveryHoliday
        ? Rows : Rows.Where(r => HolidayKey(r) == Picked).ToList();
    /// <summary>
    /// &amp;&amp; binds tighter than ||: a row waits when it is on an ordinary day, or when it has
    /// no decision and is not Mondayised. Waiting below uses the same test.
    /// </summary>
    private static bool Waits(PayrollHolidayVisitDto v) =>
        v.OrdinaryDay || v.Pays == null && !v.Mondayised;

    private static string HolidayLabel(IGrouping<DateTime, PayrollHolidayVisitDto> g)
    {
        // The ordinary-day group has no single holiday to name.
        if (g.Key == NotAHoliday) return "Not a holiday";
        // Prefers the name on a row on the holiday itself; if every row is Mondayised, the first
        // name is used with its ", Mondayised" suffix removed.
        var name = g.FirstOrDefault(r => !r.Mondayised)?.HolidayName
                   ?? g.First().HolidayName.Replace(", Mondayised", "", StringComparison.Ordinal);
        // The second day shown is the first non-null one among the rows: HolidayDate for a
        // Mondayised row, OtherDay for any other.
        var other = g.Select(r => r.Mondayised ? (DateTime?)r.HolidayDate : r.OtherDay)
                     .FirstOrDefault(d => d != null);
        // Gives "name, day" or "name, day and other day", both days in the Day format.
        return other is { } where ? $"{name}, {Day(g.Key)} and {Day(where)}" : $"{name}, {Day(g.Key)}";
    }

    /// <summary>
    /// Rebuilt on each access from the loaded rows. The ordinary-day group sorts first, the
    /// holidays follow by date, and "Every holiday" is appended last. Each item carries the group's
    /// count of rows that Waits, and the last carries the total.
    /// </summary>
    private IReadOnlyList<DsMenuScope<DateTime>.ScopeItem> HolidayItems => Rows
        .GroupBy(r => HolidayKey(r))
        .OrderBy(g => g.Key == NotAHoliday ? 0 : 1)
        .ThenBy(g => g.Key)
        .Select(g => new DsMenuScope<DateTime>.ScopeItem(g.Key, HolidayLabel(g), g.Count(Waits)))
        .Append(new DsMenuScope<DateTime>.ScopeItem(EveryHoliday, "Every holiday", Rows.Count(Waits)))
        .ToList();

    /// Changing the holiday keeps only the shifts still on screen ticked, so a decision can
    /// never land on a shift the planner cannot see.
    private void Pick(DateTime key)
    {
        _picked = key;
        // Keys are boxed to object so they compare with the grid's selected keys, which arrive as
        // objects.
        var ids = Shown.Select(r => (object)r.Key).ToHashSet();
        _ticked = _ticked.Where(ids.Contains).ToList();
    }

    /// A holiday still in the data stays picked; otherwise the pane opens on the first
    /// holiday with shifts still to decide, then on the next one from today.
    private void KeepPick()
    {
        // Distinct keys of the loaded rows, used both to check the old pick and to find the next
        // holiday.
        var keys = Rows.Select(HolidayKey).Distinct().ToHashSet();
        // "Every holiday" never disappears from the data, so it is always kept.
        if (_picked is { } kept && (kept == EveryHoliday || keys.Contains(kept))) return;
        // The server's Today is used when loaded, so the choice does not depend on the browser's
        // clock.
        var today = _data?.Today.Date ?? DateTime.Today;
        // The first choice is the earliest holiday with a waiting row. Failing that, it is the
        // earliest holiday on or after today, and failing that, every holiday. The ordinary-day
        // group is left out of both searches. The Cast to DateTime? makes an empty search give
        // null rather than DateTime.MinValue, which equals EveryHoliday and would stop the ??
        // chain early.
        _picked = Rows.Where(Waits).Select(HolidayKey).Where(k => k != NotAHoliday).Cast<DateTime?>()
                      .OrderBy(k => k)
                      .FirstOrDefault()
                  ?? keys.Where(k => k != NotAHoliday && k >= today).Order().Cast<DateTime?>().FirstOrDefault()
                  ?? EveryHoliday;
    }

    /// <summary>
    /// With a holiday picked, its label from the picker is reused, so the title and the menu name
    /// it the same way.
    /// </summary>
    private string GridTitle => _data is null ? "Shifts on a public holiday"
        : Picked == EveryHoliday ? $"Shifts on a public holiday, {Day(_data.From)} to {Day(_data.To)}"
        : Picked == NotAHoliday ? "Shifts marked as a public holiday on an ordinary day"
        : $"Shifts on {HolidayItems.FirstOrDefault(i => i.Key == Picked)?.Label ?? "a public holiday"}";

    /// <summary>
    /// The shifts tab carries the waiting count once loaded; the calendar tab carries the
    /// missing-day count it last reported, shown only when above zero.
    /// </summary>
    private IReadOnlyList<DsSegmentScope.Segment> ViewTabs => new[]
    {
        new DsSegmentScope.Segment(Shifts, "Shifts to decide", _data is null ? null : Waiting(_data)),
        new DsSegmentScope.Segment(Calendar, "Calendar", null, null,
            _missing > 0 ? $"{_missing} missing" : null),
    };

    /// <summary>
    /// Sequence numbers are fixed per call site and must stay unique: BuildActions uses 52 to 81,
    /// the confirmation 82 to 88, and the failure content 89 to 97.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pay-pane");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "pay-step-pane");
        if (_hidden)
        {
            builder.OpenComponent<DsStateInlineError>(4);
            builder.AddComponentParameter(5, "Title", "Public holidays are payroll's");
            builder.AddComponentParameter(6, "Message", "They show to people who can view payroll.");
            builder.CloseComponent();
        }
        else
        {
            if (_outcome is { } outcome)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "pay-foot");
                // A null value leaves the attribute out, so only an outcome with refusals gets the
                // warning tone.
                builder.AddAttribute(9, "data-tone", outcome.Refused.Count > 0 ? "warn" : null);
                builder.AddAttribute(10, "role", "status");
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "aria-hidden", "true");
                builder.AddContent(13, outcome.Refused.Count > 0 ? "!" : "✓");
                builder.CloseElement();
                builder.AddMarkupContent(14, " ");
                builder.OpenElement(15, "span");
                builder.AddContent(16, OutcomeLine(outcome));
                // OutcomeLine ends with "not decided:" when there are refusals, and each reason
                // follows on its own line.
                foreach (var reason in outcome.Refused)
                {
                    builder.AddMarkupContent(17, "<br>");
                    builder.AddContent(18, reason);
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenComponent<DsKindStrip>(19);
            builder.AddComponentParameter(20, "AriaLabel", "Public holidays");
            builder.AddComponentParameter(21, "Segments", ViewTabs);
            builder.AddComponentParameter(22, "Value", _view);
            builder.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this, k => { _view = k; }));
            builder.CloseComponent();

            builder.OpenElement(24, "div");
            // The calendar stays in the render tree in both views and is only hidden with
            // display:none. It therefore keeps its own state and keeps reporting its missing count
            // to the tab. None is the tile key "none", reused here as the CSS value.
            builder.AddAttribute(25, "style", "display:" + (_view == Calendar ? "contents" : None));
            builder.OpenComponent<PayrollHolidayCalendar>(26);
            builder.AddComponentParameter(27, "MissingChanged", EventCallback.Factory.Create<int>(this, n => { _missing = n; }));
            builder.CloseComponent();
            builder.CloseElement();

            // The grid, unlike the calendar, is left out of the tree entirely while the calendar
            // shows.
            if (_view != Calendar)
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "pay-grid");
                builder.OpenComponent<DsDataGrid<PayrollHolidayVisitDto>>(30);
                builder.AddComponentParameter(31, "StateKey", "payroll.public-holidays");
                builder.AddComponentParameter(32, "ExportRows",
                    new GridExportOptions(PayrollShape.Pc3Name("Public Holidays Export"), "Public holidays", null));
                builder.AddComponentParameter(33, "Updating", Kept.Updating);
                builder.AddComponentParameter(34, "Title", GridTitle);
                builder.AddComponentParameter(35, "Toolbar", GridToolbar.Full);
                builder.AddComponentParameter(36, "Tiles", DecisionTiles);
                builder.AddComponentParameter(37, "Columns", _columns);
                builder.AddComponentParameter(38, "Rows", Shown);
                // Rows are keyed by their string Key, boxed as object; the tick pruning in
                // LoadAsync relies on keys being strings.
                builder.AddComponentParameter(39, "RowKey", (Func<PayrollHolidayVisitDto, object>)(r => r.Key));
                // When the user may not act, this is null; otherwise only rows whose CanDecide is
                // true are offered a tick box.
                builder.AddComponentParameter(40, "Selectable", Tickable);
                builder.AddComponentParameter(41, "SelectedKeys", _ticked);
                builder.AddComponentParameter(42, "SelectedKeysChanged",
                    EventCallback.Factory.Create<IReadOnlyList<object>>(this, OnTicksChanged));
                builder.AddComponentParameter(43, "SearchPlaceholder", "Search a staff member, client or shift type");
                builder.AddComponentParameter(44, "InitialSort", _initialSort);
                builder.AddComponentParameter(45, "Loading", _loading);
                builder.AddComponentParameter(46, "Failure", FailureContent);
                builder.AddComponentParameter(47, "CountNoun", new GridCountNoun("shift", Shifts));
                builder.AddComponentParameter(48, "Note", "A shift is listed when it is paid and starts on a public holiday or its Mondayised day, or starts the day before and runs into one, or when it is marked Worked or Taken on a day that is not a holiday. Pick shifts and mark them Worked, Worked not their day (holiday rate, no alternative day) or Taken, or clear the decision. Their pattern counts the same weekday over the 13 weeks before, as a suggestion only. Group by client to see a client's shifts on both days. Your own shifts are decided by someone else.");
                builder.AddComponentParameter(49, "EmptyTitle", "No shifts on a public holiday");
                builder.AddComponentParameter(50, "EmptyNote", "No paid shift falls on a public holiday from the open pay run to three months ahead.");
                builder.AddAttribute(51, "Actions", (RenderFragment)BuildActions);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();

        // The confirmation sits outside the pane's div, so it renders even when the pane is
        // hidden; it is only open while _asking is true.
        builder.OpenComponent<DsConfirm>(82);
        builder.AddComponentParameter(83, "Open", _asking);
        builder.AddComponentParameter(84, "Title", AskTitle);
        builder.AddComponentParameter(85, "Body", WhatFollows(_decision));
        builder.AddComponentParameter(86, "ConfirmLabel", AskLabel);
        // DecideAsync closes the dialog itself before sending.
        builder.AddComponentParameter(87, "OnConfirm", EventCallback.Factory.Create(this, DecideAsync));
        builder.AddComponentParameter(88, "OnCancel", EventCallback.Factory.Create(this, () => { _asking = false; }));
        builder.CloseComponent();
    }

    private void BuildActions(RenderTreeBuilder builder)
    {
        // The holiday picker shows only once there are rows to group.
        if (Rows.Count > 0)
        {
            builder.OpenComponent<DsMenuScope<DateTime>>(52);
            builder.AddComponentParameter(53, "Items", HolidayItems);
            builder.AddComponentParameter(54, "Value", Picked);
            builder.AddComponentParameter(55, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, Pick));
            builder.AddComponentParameter(56, "Noun", "Holiday");
            builder.AddComponentParameter(57, "Glyph", Calendar);
            builder.AddComponentParameter(58, "Title", "The public holiday to show; the number is its shifts still to decide");
            builder.CloseComponent();
        }
        if (CanAct && Ticked.Count > 0)
        {
            // The three decisions show only when at least one ticked row is on a holiday; Clear
            // shows for any ticked row, including those on an ordinary day.
            if (Ticked.Any(r => !r.OrdinaryDay))
            {
                AddDecisionButton(builder, 59, $"Worked ({Ticked.Count})",
                    "Mark the ticked shifts worked on the holiday: holiday rate and an alternative day",
                    HolidayDecision.Worked);
                builder.AddMarkupContent(64, " ");
                AddDecisionButton(builder, 65, $"Worked, not their day ({Ticked.Count})",
                    "Mark the ticked shifts worked on a day they would not otherwise have worked: holiday rate, no alternative day",
                    HolidayDecision.NotTheirDay);
                builder.AddMarkupContent(70, " ");
                AddDecisionButton(builder, 71, $"Taken ({Ticked.Count})",
                    "Mark the ticked shifts taken, not worked",
                    HolidayDecision.Taken);
            }
            AddDecisionButton(builder, 76, $"Clear ({Ticked.Count})",
                "Take the decision off the ticked shifts",
                null);
        }
    }

    /// <summary>
    /// Uses five sequence numbers from the one given, so callers space their calls six apart with
    /// one number left for the space between buttons.
    /// </summary>
    private void AddDecisionButton(RenderTreeBuilder builder, int sequence, string label, string title, HolidayDecision? decision)
    {
        builder.OpenComponent<DsButtonControl>(sequence);
        builder.AddComponentParameter(sequence + 1, "Label", label);
        builder.AddComponentParameter(sequence + 2, "Title", title);
        // Buttons stay disabled while a decision is sending or a reload is running, so a decision
        // never goes out against rows that are being replaced.
        builder.AddComponentParameter(sequence + 3, "Disabled", _busy || Kept.Updating);
        builder.AddComponentParameter(sequence + 4, "OnClick", EventCallback.Factory.Create(this, () => Ask(decision)));
        builder.CloseComponent();
    }

    /// <summary>Works out whether the user may decide, then fetches the rows.</summary>
    protected override async Task OnInitializedAsync()
    {
        // Subscribe to the page pill before anything awaits, so the load just below can mark
        // it fresh once its data has gone out.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        try
        {
            // An administrator may always decide; anyone else needs the permission.
            var me = await Api.GetCurrentUserPermissionsAsync();
            // The permission answer is read once per pane; it is not read again on reloads.
            _canDecide = me.IsAdministrator || me.HasPermission("PAYROLL_DECIDE_PUBLIC_HOLIDAYS");
        }
        catch
        {
            // Leaves deciding off: the page can still be read.
        }
        // Runs whether or not the permission check succeeded, so a failed check still leaves the
        // rows readable.
        await LoadAsync();
    }

    /// <summary>
    /// Stays false unless the permission check succeeds and grants it.
    /// </summary>
    private bool _canDecide;
    private DateTime? _picked;
    /// <summary>
    /// Deciding also needs loaded data, so nothing can be ticked before the first successful load.
    /// </summary>
    private bool CanAct => _canDecide && _data != null;
    /// <summary>
    /// The grid's selected keys as it sent them; they may include rows now hidden by the picker or
    /// filtered out by a reload.
    /// </summary>
    private IReadOnlyCollection<object> _ticked = Array.Empty<object>();
    private Func<PayrollHolidayVisitDto, bool>? Tickable => CanAct ? r => r.CanDecide : null;
    /// <summary>
    /// Only ticked rows under the picked holiday that can still be decided count; these are the
    /// rows the buttons count and DecideAsync sends.
    /// </summary>
    private List<PayrollHolidayVisitDto> Ticked =>
        Shown.Where(r => r.CanDecide && _ticked.Contains(r.Key)).ToList();

    /// The confirmation names what is about to happen rather than asking "OK?".
    private string AskTitle => _decision switch
    {
        HolidayDecision.Worked => $"Mark {Count(Ticked.Count)} worked?",
        HolidayDecision.NotTheirDay => $"Mark {Count(Ticked.Count)} worked, not their working day?",
        HolidayDecision.Taken => $"Mark {Count(Ticked.Count)} taken?",
        _ => $"Clear the decision on {Count(Ticked.Count)}?"
    };
    /// <summary>
    /// Also names the save status while a decision is sending.
    /// </summary>
    private string AskLabel => _decision switch
    {
        HolidayDecision.Worked => "Mark worked",
        HolidayDecision.NotTheirDay => "Mark worked, not their day",
        HolidayDecision.Taken => "Mark taken",
        _ => "Clear the decision"
    };
    /// <summary>
    /// Only opens the confirmation; nothing is sent until it is confirmed.
    /// </summary>
    private void Ask(HolidayDecision? decision) { _decision = decision; _outcome = null; _asking = true; }

    /// <summary>
    /// Singular only for exactly one; 0 gives "0 shifts", and larger numbers get thousands
    /// separators, as in "1,200 shifts".
    /// </summary>
    private static string Count(int n) => n == 1 ? "1 shift" : $"{n:N0} shifts";

    /// <summary>
    /// Formatted in the New Zealand culture, so day and month names follow it.
    /// </summary>
    private static string Day(DateTime d) => d.ToString("ddd d MMM", Raldalio.Core.NzCulture.Nz);
    // The shift's day and clock time, in lower case and without ":00" on the hour.
    private static string When(DateTime d) =>
        d.ToString("ddd d MMM h:mmtt", Raldalio.Core.NzCulture.Nz)
         .Replace("AM", "am").Replace("PM", "pm").Replace(":00", "");

    /// <summary>
    /// The same test as Waits, over every loaded row whatever holiday is picked; it feeds the tab
    /// count and CountChanged.
    /// </summary>
    private static int Waiting(PayrollHolidaysDto d) =>
        d.Visits.Count(v => v.OrdinaryDay || v.Pays == null && !v.Mondayised);

    /// Sums up a decision: how many shifts were decided, unchanged and refused.
    private static string OutcomeLine(PayrollHolidayDecideResultDto r)
    {
        // With 3 decided, 1 unchanged and 2 refused this gives "3 shifts decided · 1 shift already
        // had that decision · 2 not decided:"; with none of these it gives "Nothing was changed."
        var lines = new List<string>();
        if (r.Decided.Count > 0) lines.Add($"{Count(r.Decided.Count)} decided");
        if (r.Unchanged > 0) lines.Add($"{Count(r.Unchanged)} already had that decision");
        if (r.Refused.Count > 0) lines.Add($"{r.Refused.Count:N0} not decided:");
        return lines.Count == 0 ? "Nothing was changed." : string.Join(" · ", lines);
    }

    /// Only a fetch that failed shows the message, with a way to try again.
    private RenderFragment? FailureContent => _failure is null ? null : builder =>
    {
        builder.OpenComponent<DsStateInlineError>(89);
        builder.AddComponentParameter(90, "Title", "The public holidays did not load");
        builder.AddComponentParameter(91, "Message", _failure);
        builder.AddAttribute(92, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(93, "button");
            content.AddAttribute(94, "class", "pctl");
            content.AddAttribute(95, "type", "button");
            // The retry runs LoadAsync through an EventCallback, so the pane re-renders when it
            // finishes.
            content.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            content.AddContent(97, "Try again");
            content.CloseElement();
        }));
        builder.CloseComponent();
    };

    /// The pill reloads this pane alone.
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // The re-render goes through InvokeAsync so it runs on the component's dispatcher.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Unregisters from the pill.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    private async Task LoadAsync()
    {
        // Clearing the old failure first means a retry shows the loading state rather than the
        // last error.
        _failure = null;
        // Restores the loading state for reloads after the first load.
        _loading ??= new GridLoading("Reading the shifts on public holidays", null);
        try
        {
            try
            {
                // The fetch runs through Kept under the grid's state key. The second delegate
                // applies the loaded data, and the third clears the loading state and re-renders.
                await Kept.RunAsync("payroll.public-holidays", () => Api.GetPayrollHolidaysAsync(),
                    async data =>
                    {
                        _data = data;
                        // The pick is settled before the ticks are pruned, so later reads of Shown
                        // and Ticked use the new data.
                        KeepPick();
                        // Keep ticked only the shifts that can still be decided.
                        var keys = _data.Visits.Where(v => v.CanDecide).Select(v => v.Key).ToHashSet();
                        // Drops ticks on rows that vanished or can no longer be decided; a key
                        // that is not a string is also dropped.
                        _ticked = _ticked.Where(k => k is string key && keys.Contains(key)).ToList();
                        // Tells the pill this pane's data is fresh.
                        _freshnessSource?.Loaded();
                        await CountChanged.InvokeAsync(Waiting(_data));
                    },
                    () => { _loading = null; StateHasChanged(); });
            }
            catch (ApiException ex) when ((int)ex.StatusCode is 403 or 404)
            {
                // Nothing here to show: the pane says so and its tab carries no count.
                _hidden = true;
                // A null count tells the tab to show no number.
                await CountChanged.InvokeAsync(null);
            }
            catch (Exception ex)
            {
                // The server's own message is shown when it sent one; any other failure gets a
                // connection message.
                _failure = ex is ApiException a ? a.Message
                    : "The server did not answer. Check the connection and try again.";
                await CountChanged.InvokeAsync(null);
            }
        }
        finally
        {
            // Runs on every path, so the grid never stays in its loading state after a failure.
            _loading = null;
        }
    }

    /// <summary>
    /// Copied into a list so the grid's instance is not kept.
    /// </summary>
    private void OnTicksChanged(IReadOnlyList<object> next) => _ticked = next.ToList();

    private async Task DecideAsync()
    {
        // The dialog closes before anything is sent, so it cannot be confirmed twice.
        _asking = false;
        // Taken once, so the rows sent do not change while the batches run.
        var ticked = Ticked;
        if (ticked.Count == 0 || _busy) return;
        _busy = true;
        // One result across the batches, so a refusal does not hide the ones that worked.
        var outcome = new PayrollHolidayDecideResultDto();
        // The save status shows under the confirm label and is disposed when the method ends.
        using var status = SaveStatus.Begin(AskLabel);
        try
        {
            // Sends at most Batch rows per request: 1,200 ticked rows go as 500, 500 and 200.
            foreach (var chunk in ticked.Chunk(Batch))
            {
                // Each request carries the row keys, each row's Version keyed the same way, and
                // the one decision, null to clear.
                var r = await Api.DecidePayrollHolidaysAsync(new PayrollHolidayDecideRequest
                {
                    Keys = chunk.Select(v => v.Key).ToList(),
                    Versions = chunk.ToDictionary(v => v.Key, v => v.Version),
                    Decision = _decision,
                });
                // The replies are merged, so a later refusal does not hide the rows decided in
                // earlier batches.
                outcome.Decided.AddRange(r.Decided);
                outcome.Unchanged += r.Unchanged;
                outcome.Refused.AddRange(r.Refused);
            }
            // The status fails with the refusal count when any batch refused rows.
            if (outcome.Refused.Count == 0) await status.SucceededAsync();
            else await status.FailedAsync($"{outcome.Refused.Count:N0} not decided");
            // Ticks are cleared only after every batch has returned; after an exception they stay
            // for another try.
            _ticked = Array.Empty<object>();
        }
        catch (Exception ex)
        {
            // An exception stops the remaining batches; the rows already decided stay in the
            // outcome, and this reason is added to its refusals.
            outcome.Refused.Add(ex is ApiException a ? a.Message
                : "The server did not answer. Nothing more was decided.");
            // [^1] is the reason just added.
            await status.FailedAsync(outcome.Refused[^1]);
        }
        finally
        {
            _busy = false;
        }
        // The outcome is set only after _busy is cleared, and the reload then shows the new
        // decisions, on both success and failure.
        _outcome = outcome;
        await LoadAsync();
    }

    // The tiles group the shifts by their decision.
    private const string Ordinary = "ordinary";
    /// <summary>
    /// None also serves as the CSS display value for the hidden calendar.
    /// </summary>
    private const string None = "none";
    private const string Monday = "monday";
    private const string Worked = "worked";
    private const string NotTheirDay = "notday";
    private const string Taken = "taken";
    /// <summary>
    /// Ordinary-day rows take their own tile whatever their decision. Other rows go by their
    /// decision, and undecided rows split into Mondayised and no decision.
    /// </summary>
    private static string TileOf(PayrollHolidayVisitDto r) =>
        r.OrdinaryDay ? Ordinary
        : r.Pays switch { HolidayDecision.Worked => Worked, HolidayDecision.NotTheirDay => NotTheirDay, HolidayDecision.Taken => Taken, _ => r.Mondayised ? Monday : None };
    /// <summary>
    /// Tiles show in the fixed Order, and the not-a-holiday and no-decision tiles are the ones
    /// marked for attention.
    /// </summary>
    private GridTiles<PayrollHolidayVisitDto> DecisionTiles => new()
    {
        Column = "pays", Value = TileOf, Label = "Decision",
        Order = new[] { Ordinary, None, Monday, Worked, NotTheirDay, Taken },
        Labels = new Dictionary<string, string>
        {
            [Ordinary] = "Not a holiday", [None] = "No decision",
            [Monday] = "Mondayised, ordinary", [Worked] = "Worked",
            [NotTheirDay] = "Not their day", [Taken] = "Taken",
        },
        Attention = new[] { Ordinary, None },
        Max = 6,
    };

    // Which day the shift is on, and whether the other day is rostered too.
    private static string DayWords(PayrollHolidayVisitDto r)
        => r.OrdinaryDay ? "Not a holiday" : r.Mondayised ? "Mondayised" : "On the day";
    /// <summary>
    /// Gives nothing when the row has no OtherDay; otherwise it says whether that day is rostered
    /// too, followed by the day.
    /// </summary>
    private static string? OtherDayWords(PayrollHolidayVisitDto r)
        => r.OtherDay is { } day
            ? (r.WorksOtherDay ? "Also rostered " : "Not rostered ") + Day(day)
            : null;

    /// <summary>
    /// Shared by every pane as one static list. The start column's second line reads "Into" the
    /// holiday when the shift's start date differs from its HolidayDate, and a null pattern reads
    /// "Not a holiday". The ID column takes the key without its leading "s", and a key not starting
    /// with "s" has no ID.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<PayrollHolidayVisitDto>> _columns = new[]
    {
        new GridColumn<PayrollHolidayVisitDto> { Key = "staff", FilterSection = "Who", Label = "Staff", Width = "minmax(170px,1fr)", Noun = "staff member", Tone = "name", Value = r => r.StaffName },
        new GridColumn<PayrollHolidayVisitDto> { Key = "leader", FilterSection = "Who", Label = "Team leader", Width = "minmax(150px,1fr)", Filter = true, Groupable = true, Noun = "team leader", Tone = "muted", Value = r => r.LeaderName ?? "None" },
        new GridColumn<PayrollHolidayVisitDto> { Key = "client", FilterSection = "Who", Label = "Client", Width = "minmax(150px,1fr)", Groupable = true, Noun = "client", Value = r => r.Clients.Length > 0 ? r.Clients : "No client" },

        new GridColumn<PayrollHolidayVisitDto> { Key = "day", FilterSection = "What", Label = "Day", Width = "150px", Filter = true, Groupable = true, Noun = "day",
            Value = DayWords, Sub = OtherDayWords },
        new GridColumn<PayrollHolidayVisitDto> { Key = "kind", FilterSection = "What", Label = "Shift type", Width = "150px", Filter = true, Groupable = true, Noun = "shift type", Value = r => r.KindName },

        // The shift's start, with a date range filter.
        new GridColumn<PayrollHolidayVisitDto> { Key = "start", FilterSection = "When", Label = "Start", Width = "150px", Mono = true, Noun = "start",
            Value = r => When(r.Start),
            // Which holiday it is read under.
            Sub = r => r.OrdinaryDay || r.Start.Date == r.HolidayDate ? r.HolidayName : $"Into {r.HolidayName}",
            SortValue = r => r.Start, SortLabels = ("earliest first", "latest first"),
            FilterKind = GridFilterKind.Range, RangeValue = r => GridRules.DayOf(r.Start) },
        // Filters on the time of day alone.
        new GridColumn<PayrollHolidayVisitDto> { Key = "startTime", FilterSection = "When", Label = "Start time", FilterOnly = true, Export = false, Groupable = false, Noun = "start time",
            Value = r => When(r.Start), FilterKind = GridFilterKind.Range, RangeKind = GridRangeKind.Time, RangeValue = r => GridRules.TimeOfDay(r.Start),
            SortValue = r => GridRules.TimeOfDay(r.Start), SortLabels = ("earliest first", "latest first") },
        new GridColumn<PayrollHolidayVisitDto> { Key = "end", Label = "End", Width = "150px", Mono = true, Tone = "muted", Noun = "end",
            Value = r => When(r.End), SortValue = r => r.End, SortLabels = ("earliest first", "latest first") },

        new GridColumn<PayrollHolidayVisitDto> { Key = "decision", FilterSection = "What", Label = "Decision", Width = "150px", Filter = true, Groupable = true, Noun = "decision",
            Value = r => DecisionWords(r.Pays, r.ByRule),
            Sub = r => r.Approved ? "Shift approved" : "Not approved yet" },
        new GridColumn<PayrollHolidayVisitDto> { Key = "pattern", FilterSection = "What", Label = "Their pattern", Width = "minmax(200px,1fr)", Tone = "muted", Filter = true, Groupable = true, Noun = "pattern",
            Value = r => r.PatternWorkingDay switch { true => "Usually works this day", false => "Usually does not", null => "Not a holiday" },
            Sub = r => r.Pattern },
        new GridColumn<PayrollHolidayVisitDto> { Key = "pay", Label = "What pay follows", Width = "minmax(260px,2fr)", Tone = "muted", Noun = "what pay follows",
            Value = r => r.PayWords, Sub = r => r.PayRun.Length > 0 ? $"Pay run {r.PayRun}" : null },
        // The shift's own number, exported as its ID.
        EvtaRel.UI.Components.GridColumn<PayrollHolidayVisitDto>.RecordId(r => r.Key.StartsWith('s') ? r.Key[1..] : null, "ID", true)
    };
}
