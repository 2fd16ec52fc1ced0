using System.Globalization;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core;
using Raldalio.Core.Time;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Payroll;

/// <summary>The pay run's PaySauce checklist: every person an item names, one row
/// each and a tile an item, beside the ordered checklist with its done line.
/// <para/>One list, grouped by what to do about each person: a change of detail to
/// key; a termination to confirm or withdraw while its last day is in the
/// fortnight or before it; leave paid out to key from Outlook and the leave
/// cash-outs already approved in Raldalio; shifts approved late; each salaried
/// staff member to reduce by their leave; each leaver's final pay to action ahead
/// of the rest, with their annual and alternative leave left to pay out; the
/// public holidays to check, and alternative leave over 8 hours in a day; the
/// public holidays for staff who do not roster their hours, who get none in the
/// file; and who the file pays nothing.</summary>
public class PayrollPaySauceChecklist : ComponentBase, IDisposable
{
    /// <summary>The checklist's item keys. <see cref="PayRunState"/> holds each
    /// item's tick by its key.</summary>
    public const string Details = "details";
    public const string Terminations = "terminations";
    public const string CashOuts = "cashouts";
    public const string Late = "late";
    public const string Salaried = "salaried";
    public const string Leavers = "leavers";
    public const string Holidays = "holidays";
    public const string NotRostered = "notrostered";
    public const string ZeroPays = "zeropays";
    public const string Compare = "compare";
    public const string Action = "action";

    /// <summary>Every item, in the order it is worked, as the done line counts
    /// them.</summary>
    public static readonly IReadOnlyList<string> Keys =
        [Details, Terminations, CashOuts, Late, Salaried, Leavers, Holidays,
            NotRostered, ZeroPays, Action, Compare];

    private static readonly CultureInfo Nz = NzCulture.Nz;

    [Parameter, EditorRequired] public PayRunState State { get; set; } = null!;

    /// <summary>Raised once a tick changed.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>Opens Payroll's Comparison, from the checklist's last
    /// item.</summary>
    [Parameter] public EventCallback OnComparison { get; set; }

    /// <summary>Whether a detail change's Entered tick can be set.</summary>
    [Parameter] public bool CanTick { get; set; }

    [Inject] private NavigationManager Nav { get; set; } = null!;

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    private static readonly IReadOnlyList<Item> Items =
    [
        new(Details, "Payroll details changed: key each into PaySauce", "Details changed",
            "Key each change to a bank account, tax code, KiwiSaver or the other payroll "
            + "details into PaySauce, then tick it Entered in the list. It is the same tick "
            + "as on Pay changes. The run cannot be ended until every one is ticked."),
        new(Terminations, "Terminations: confirm each one", "Terminations",
            "Confirm or withdraw on Pay changes each termination whose last day is in this "
            + "fortnight or before. Key their final pay with Staff who have left, below. The "
            + "run cannot be ended until each is confirmed or withdrawn."),
        new(CashOuts, "Adjustments from Outlook and leave paid out", "Leave paid out",
            "Key each adjustment agreed by email in Outlook into PaySauce: back pay, a change "
            + "of hours, a deduction (a parking fine), leave paid out. The leave cash-outs "
            + "approved in Raldalio are in the list."),
        new(Late, "Shifts approved late: check the file carries them, and key the rest", "Approved late",
            "These shifts were approved after their own fortnight's pay had started. The "
            + "file pays one as pay arrears, in dollars, where its pay code has a "
            + "PayArrears factor and its staff member has a pay rate: it says In the file. "
            + "Key each of the others into PaySauce under its pay code, then tick it "
            + "Keyed. One left unticked when the run is ended moves to the next run's list."),
        new(Salaried, "Salaried staff: reduce each salary by their leave", "Salaried leave",
            "Filter PaySauce by salary, and take each salaried staff member's leave hours off "
            + "their annual salary hours for the fortnight."),
        new(Leavers, "Staff who have left: action them first", "Leavers",
            "Action each leaver's final pay in PaySauce before the rest, so none is "
            + "forgotten. Their annual and alternative leave left is in the list, to pay "
            + "out at their standard rate; sick leave is not paid out."),
        new(Holidays, "Public holidays and alternative leave", "Holiday worked",
            "Check each public holiday worked line and the alternative leave hours it "
            + "banks (a sleepover ending on a holiday banks too, up to 8 hours a holiday), "
            + "and that nobody takes more than 8 hours of alternative leave in a day: "
            + "Raldalio counts it in days, PaySauce in hours."),
        new(NotRostered, "Public holidays for staff who do not roster their hours", "Holiday to add",
            "Salaried staff's days are not on the roster, so the file has nothing for them on "
            + "a public holiday. Add each holiday in the list to their pay in PaySauce."),
        new(ZeroPays, "Zero pays: remove them from the list", "Zero pays",
            "Remove every pay of $0 from the list in PaySauce. The staff this file pays "
            + "nothing are in the list; PaySauce may also show someone Raldalio does not "
            + "pay at all."),
        new(Action, "Action them all", "",
            "Action every pay left on the list in PaySauce."),
        new(Compare, "Check the pay comparison", "",
            "Once every pay is actioned, read Payroll › Comparison for this fortnight against "
            + "the one before: each staff member whose pay moved, the largest change first. "
            + "Read first the rows nothing explains."),
    ];

    /// <summary>The tiles, one for each item that names people, in the items'
    /// order.</summary>
    private readonly GridTiles<ToDo> _tiles = new()
    {
        Column = "item",
        Order = Items.Where(i => i.Tile.Length > 0).Select(i => i.Tile).ToList()
    };

    /// <summary>
    /// First throws for a key with no item; every caller passes one of the constants listed in
    /// Items.
    /// </summary>
    private static string TileOf(string key) => Items.First(i => i.Key == key).Tile;

    private readonly Dictionary<string, string> _lateProblems = new(StringComparer.Ordinal);
    private readonly HashSet<string> _keying = new(StringComparer.Ordinal);

    private ToDo? _openPerson;
    private LeaveBalanceStaffDto? _person;
    private string? _personError;
    private int? _openForm;
    private int? _ticking;

    /// <summary>Registers <see cref="RefreshAsync"/> to re-read the run's data
    /// when the page is refreshed.</summary>
    [CascadingParameter]
    public FreshnessTracker? Freshness { get; set; }

    private FreshnessSource? _freshnessSource;

    /// <summary>How many items are ticked done.</summary>
    private int Done => Keys.Count(State.IsPaySauceDone);

    /// <summary>How many the list holds for an item, or none for an item that
    /// names nobody or is not read yet.</summary>
    private int? CountOf(string key) => key switch
    {
        Action or Compare => null,
        Details => State.DetailsToEnter,
        Terminations => State.ReadsTerminations ? State.Terminations?.Count : null,
        CashOuts => State.CashOutsOnRun?.Count,
        Late => State.Period is null ? null : State.LateShifts.Count,
        _ => State.Lines is null ? null : Rows.Count(r => r.ItemKey == key)
    };

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        // ??= registers once even if this is ever called again. Without a cascading tracker, no
        // refresh hook is set.
        _freshnessSource ??= Freshness?.Register(RefreshAsync);
    }

    /// <inheritdoc />
    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>Re-reads the leave cash-outs, the leavers' balances and the pay
    /// changes, then rebuilds the rows.</summary>
    private async Task RefreshAsync()
    {
        await State.LoadCashOutsAsync(Api);
        await State.LoadLeaverBalancesAsync(Api, again: true);
        await State.LoadPayChangesAsync(Api);
        // The rows are dropped after all three reads, so the rebuild sees every new result
        // together.
        _rows = null;
        // The source is marked loaded only once all three reads have finished.
        _freshnessSource?.Loaded();
        await InvokeAsync(StateHasChanged);
    }

    private IReadOnlyList<ToDo>? _rows;

    /// <summary>Every input <see cref="Rows"/> derives from: the rows are rebuilt
    /// once one of them is replaced.</summary>
    private (object? Lines, object? CashOuts, object? LeaverBalances, object? DetailChanges,
        object? Terminations, object? Period) _rowsFor;

    /// <inheritdoc />
    protected override async Task OnParametersSetAsync()
    {
        // Each leaver's leave balances, for their row: read only while the file
        // names a leaver.
        if (State.Lines is { Leavers.Count: > 0 })
            await State.LoadLeaverBalancesAsync(Api, again: false);

        (object?, object?, object?, object?, object?, object?) key = (State.Lines, State.CashOuts,
            State.LeaverBalances, State.DetailChanges, State.Terminations, State.Period);
        // Tuple Equals compares each input with the object's own Equals, so for these state
        // objects a rebuild follows when one is swapped for a new instance. Changing an existing
        // instance in place leaves the cached rows as they were.
        if (!Equals(_rowsFor, key))
            _rows = null;
        _rowsFor = key;
    }

    /// <summary>
    /// The rows are built once and reused until _rows is cleared by a tick, a refresh or a changed
    /// input.
    /// </summary>
    private IReadOnlyList<ToDo> Rows => _rows ??= BuildRows();

    private List<ToDo> BuildRows()
    {
        var rows = new List<ToDo>();

        // Row keys carry a one-letter prefix per item, so ids from different sources never collide
        // as grid row keys.
        foreach (var c in State.DetailChanges ?? [])
            rows.Add(new ToDo($"d{c.Id}", Details, TileOf(Details), c.StaffId, c.Name,
                null, ChangeWords(c),
                c.OnRecordHidden ? "Hidden: read it on their Payroll tab"
                    : string.IsNullOrEmpty(c.OnRecord) ? "Now blank" : "Now " + c.OnRecord,
                FormId: c.FormRecordId, Change: c));

        // Terminations are listed only when the state reads them; otherwise this adds no rows.
        foreach (var t in State.ReadsTerminations ? State.Terminations ?? [] : [])
            rows.Add(new ToDo($"t{t.UserId}", Terminations, TileOf(Terminations), t.UserId, t.FullName,
                t.RoleName,
                "Last day " + t.EffectiveDate.ToString("ddd d MMM", Nz)
                    + (string.IsNullOrEmpty(t.Reason) ? "" : " · " + t.Reason),
                "Confirm on Pay changes, Terminations"));

        // The leave cash-outs, by their own record and not by a staff member:
        // two in one fortnight are two rows.
        foreach (var cash in State.CashOutsOnRun ?? [])
            rows.Add(new ToDo($"c{cash.RecordId}", CashOuts, TileOf(CashOuts), cash.StaffId,
                cash.Name, cash.Code, $"{cash.TypeName} cash-out", cash.AmountWords,
                FormId: cash.RecordId));

        // Approved after its own fortnight's pay had started: the file sometimes
        // carries it as pay arrears.
        foreach (var late in State.LateShifts)
            rows.Add(new ToDo("k" + late.Key, Late, TileOf(Late), late.StaffId, late.StaffName,
                null, LateWhen(late), LateFigure(late), LateShift: late));

        // Rows from the generated lines need the lines; before generation only the rows above are
        // shown.
        if (State.Lines is not { } l) return rows;

        var salaried = l.SalariedStaffIds.ToHashSet();
        // Each salaried staff member's shift hours, by pay code, to take off
        // their salary.
        foreach (var g in l.Lines.Where(l => l.Kind == "Shift" && l.StaffId is { } s
                && salaried.Contains(s) && l.Total > 0).GroupBy(l => l.StaffId!.Value))
        {
            // Hours are totalled per pay code in code order, with uncoded lines under "No code".
            // For example, Ordinary 4 h and 3.5 h show as "Ordinary 7.5 h".
            var kinds = g.OrderBy(c => c.PayrollCode ?? "No code")
                .GroupBy(l => l.PayrollCode ?? "No code")
                .Select(c => c.Key + " " + Hours(c.Sum(l => l.Total)));
            rows.Add(new ToDo($"s{g.Key}", Salaried, TileOf(Salaried), g.Key,
                g.First().Name ?? "", null, string.Join(" · ", kinds),
                Hours(g.Sum(l => l.Total)) + " off the salary"));
        }

        foreach (var la in l.Leavers)
            rows.Add(new ToDo($"l{la.StaffId}", Leavers, TileOf(Leavers), la.StaffId, la.Name, la.Code,
                "Last day " + la.LastDay.ToString("ddd d MMM", Nz),
                LeaveLeft(la.StaffId)));

        // One row per staff member, adding together all their holiday-worked lines, with the hours
        // worked and banked totalled separately.
        foreach (var g in l.Lines.Where(l => l.Kind == "Shift"
                && l.StaffId is not null && IsHolidayWorked(l)).GroupBy(l => l.StaffId!.Value))
            rows.Add(new ToDo($"h{g.Key}", Holidays, TileOf(Holidays), g.Key, g.First().Name ?? "", null,
                "Public holiday worked",
                Hours(g.Sum(l => l.Total)) + " worked · " + Hours(g.Sum(l => l.BankHours)) + " banked"));

        // Alternative leave over 8 hours in one day: Raldalio counts it in days,
        // PaySauce in hours, so it is capped at 8.
        foreach (var g in l.Lines.Where(l => l.Kind == "Shift" && l.StaffId is not null
                && IsAlternativeTaken(l))
            .GroupBy(l => (StaffId: l.StaffId!.Value, Day: l.Date.Date)).Where(g => g.Sum(l => l.Total) > 8))
            rows.Add(new ToDo($"a{g.Key.StaffId}-{g.Key.Day:yyyyMMdd}", Holidays, TileOf(Holidays), g.Key.StaffId,
                g.First().Name ?? "", null,
                "Alternative leave taken " + g.Key.Day.ToString("ddd d MMM", Nz),
                Hours(g.Sum(l => l.Total)) + ": cap it at 8 h"));

        foreach (var h in l.HolidaysNotRostered)
            rows.Add(new ToDo($"n{h.StaffId}", NotRostered, TileOf(NotRostered), h.StaffId, h.Name, h.Code,
                string.Join(", ", h.Holidays.Select(h =>
                    h.Name + ", " + h.Date.ToString("ddd d MMM", Nz))),
                "Add the holiday to their pay"));

        foreach (var s in l.NothingToPay)
            rows.Add(new ToDo($"z{s.StaffId}", ZeroPays, TileOf(ZeroPays), s.StaffId, s.Name, s.Code,
                "Nothing in the file", "Remove the $0 pay"));

        return rows;
    }

    /// <summary>The grid's columns: built once, since none depends on a
    /// parameter.</summary>
    private IReadOnlyList<GridColumn<ToDo>> _columns => _columnsMade ??= MakeColumns();
    private IReadOnlyList<GridColumn<ToDo>>? _columnsMade;

    private IReadOnlyList<GridColumn<ToDo>> MakeColumns() =>
    [
        new()
        {
            Key = "item", FilterSection = "What", Label = "Item", Width = "150px", Filter = true,
            Groupable = true, Noun = "item", Value = r => r.Item
        },
        new()
        {
            Key = "name", FilterSection = "Who", Label = "Staff member", Width = "minmax(170px,1fr)",
            Filter = true, Groupable = true, Noun = "staff member", Value = r => r.Name,
            Sub = r => r.Code
        },
        new() { Key = "what", Label = "What", Width = "minmax(220px,1.6fr)", Noun = "what", Value = r => r.What },
        new()
        {
            Key = "figure", Label = "In PaySauce", Width = "minmax(200px,1.4fr)", Noun = "figure",
            Value = r => r.Figure ?? "—"
        },
        new()
        {
            Key = "entered", Label = "Entered", Width = "150px", Noun = "entered", Copy = false,
            Value = r => r.LateShift is { } late ? (late.InFile ? "In the file" : late.Keyed ? "Keyed" : "Not yet")
                : r.Change is { } c ? (c.EnteredAt is null ? "Not yet" : "Entered") : "",
            Render = EnteredCell
        },
        GridColumn<ToDo>.RecordId(r => r.StaffId)
    ];

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rost pay-rost");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "body");

        if (_openForm is { } formId)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "pay-claim");
            builder.OpenComponent<FormRecordView>(6);
            builder.AddComponentParameter(7, "Id", formId);
            builder.AddComponentParameter(8, "BackTo", "In PaySauce");
            builder.AddComponentParameter(9, "OnBack", EventCallback.Factory.Create(this, () => _openForm = null));
            builder.AddComponentParameter(10, "OnOpen", EventCallback.Factory.Create<int>(this, i => _openForm = i));
            // Keying by form id gives each form a new component instance, so no state carries over
            // from the last form opened.
            builder.SetKey(formId);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_openPerson is { } who)
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "lbo");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "lbo-head");
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "type", "button");
            builder.AddAttribute(17, "class", "pay-back");
            builder.AddAttribute(18, "title", "Back to In PaySauce");
            builder.AddAttribute(19, "aria-label", "Back to In PaySauce");
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePerson));
            builder.AddContent(21, "‹");
            builder.CloseElement();
            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "lbo-t");
            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "lbo-k");
            builder.AddContent(26, "Pay run · In PaySauce · ");
            builder.AddContent(27, who.Item);
            builder.CloseElement();
            builder.OpenElement(28, "h2");
            builder.AddAttribute(29, "class", "lbo-n");
            builder.AddContent(30, who.Name);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "class", "pay-ck-open");
            builder.AddContent(33, who.What);
            builder.AddContent(34, " · ");
            builder.AddContent(35, who.Figure);
            builder.CloseElement();
            builder.OpenElement(36, "button");
            builder.AddAttribute(37, "type", "button");
            builder.AddAttribute(38, "class", "ds-btn-text");
            builder.AddAttribute(39, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenProfile(who.StaffId)));
            builder.AddContent(40, "Open profile");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "lbo-body");
            if (_person is { } person)
            {
                builder.OpenComponent<LeaveBalanceStatement>(43);
                builder.AddComponentParameter(44, "Person", person);
                builder.AddComponentParameter(45, "Today", NzClock.Today);
                builder.AddComponentParameter(46, "CanAdjust", false);
                // Keying by user gives each person a new statement instead of reusing the last
                // one.
                builder.SetKey(person.UserId);
                builder.CloseComponent();
            }
            else if (_personError is { } error)
            {
                builder.OpenComponent<DsStateInlineError>(47);
                builder.AddComponentParameter(48, "Title", "Their leave balances did not load");
                builder.AddComponentParameter(49, "Message", error);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<DsStateLoading>(50);
                builder.AddComponentParameter(51, "Label", "Reading their leave balances");
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        // The grid stays in the tree while a form or a person is open, so it
        // keeps its place.
        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "pay-grid");
        // The grid is hidden, not removed, so its filters, scroll and grouping survive opening and
        // closing a form or a person.
        builder.AddAttribute(54, "style", _openForm is null && _openPerson is null ? null : "display:none");
        builder.OpenComponent<DsDataGrid<ToDo>>(55);
        builder.AddComponentParameter(56, "StateKey", "payroll.run.paysauce");
        builder.AddComponentParameter(57, "Columns", _columns);
        builder.AddComponentParameter(58, "Rows", Rows);
        builder.AddComponentParameter(59, "Loading",
            State.Lines is not null && State.CashOuts is null && State.CashOutsError is null
                ? new GridLoading("Reading the leave cash-outs", null) : null);
        builder.AddComponentParameter(60, "RowKey", new Func<ToDo, object>(r => r.Key));
        builder.AddComponentParameter(61, "Tiles", _tiles);
        builder.AddComponentParameter(62, "Toolbar", GridToolbar.Full);
        builder.AddComponentParameter(63, "OnRowClick", EventCallback.Factory.Create<ToDo>(this, Open));
        builder.AddComponentParameter(64, "RowMenu", new Func<ToDo, IReadOnlyList<GridMenuItem>>(Menu));
        builder.AddComponentParameter(65, "SearchPlaceholder", "Search a staff member");
        builder.AddComponentParameter(66, "CountNoun", new GridCountNoun("thing to look at", "things to look at"));
        builder.AddComponentParameter(67, "Note",
            "Everyone the checklist names, a tile an item. Open a row to see their record: a cash-out "
            + "opens its form, anyone else their leave balances, and someone the file pays nothing "
            + "their profile. Nothing here changes PaySauce: key each in PaySauce and tick the item "
            + "beside the list.");
        builder.AddComponentParameter(68, "EmptyTitle", State.Lines is null ? "Not generated yet" : "Nobody to look at");
        builder.AddComponentParameter(69, "EmptyNote", State.Lines is null
            ? "Generate the lines (the Generate step) to list who each item names."
            : "No item names anyone for this run: work down the checklist beside the list.");
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(70, "aside");
        builder.AddAttribute(71, "class", "hp pay-side");
        builder.AddAttribute(72, "data-c", "wide");
        builder.AddAttribute(73, "aria-label", "In PaySauce checklist");
        builder.OpenElement(74, "div");
        builder.AddAttribute(75, "class", "hp-v");
        builder.AddAttribute(76, "data-sz", "panel");

        builder.OpenElement(77, "div");
        builder.AddAttribute(78, "class", "hp-hd");
        builder.OpenElement(79, "div");
        builder.AddAttribute(80, "class", "hp-hr");
        builder.AddMarkupContent(81, "<span class=\"hp-ttl\">In PaySauce</span>");
        builder.OpenElement(82, "span");
        builder.AddAttribute(83, "class", "hp-k");
        builder.AddContent(84, Done);
        builder.AddContent(85, " of ");
        builder.AddContent(86, Keys.Count);
        builder.AddContent(87, " done");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(88, "div");
        builder.AddAttribute(89, "class", "hp-bd");
        builder.OpenElement(90, "div");
        builder.AddAttribute(91, "class", "hp-card");
        builder.AddMarkupContent(92, "<div class=\"hp-ct\"><b>In order, once the file is imported</b></div>");
        builder.OpenElement(93, "ol");
        builder.AddAttribute(94, "class", "pay-ck");

        foreach (var item in Items)
        {
            var done = State.IsPaySauceDone(item.Key);
            var count = CountOf(item.Key);
            // Details and terminations tick themselves once nothing is left on them.
            var byItself = item.Key is Details or Terminations;

            builder.OpenElement(95, "li");
            builder.AddAttribute(96, "class", "pay-ck-row");
            builder.AddAttribute(97, "data-done", done ? "1" : null);

            builder.OpenElement(98, "span");
            builder.AddAttribute(99, "title",
                byItself ? "Done by itself once nothing is left on it, as End pay run waits for it" : null);
            builder.OpenComponent<DsInputCheckbox>(100);
            builder.AddComponentParameter(101, "Checked", done);
            builder.AddComponentParameter(102, "Disabled", byItself);
            builder.AddComponentParameter(103, "AriaLabel", item.Title + ": done");
            builder.AddComponentParameter(104, "CheckedChanged",
                EventCallback.Factory.Create<bool>(this, v => TickAsync(item.Key, v)));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(105, "span");
            builder.AddAttribute(106, "class", "pay-ck-body");
            builder.OpenElement(107, "span");
            builder.AddAttribute(108, "class", "pay-ck-title");
            builder.AddContent(109, item.Title);
            builder.CloseElement();
            builder.OpenElement(110, "small");
            builder.AddContent(111, item.What);
            builder.CloseElement();

            if (item.Key == CashOuts && State.CashOutsError is { } cashOutsError)
            {
                builder.OpenElement(112, "small");
                builder.AddAttribute(113, "data-t", "warn");
                builder.AddContent(114, cashOutsError);
                builder.CloseElement();
            }
            if (item.Key == Details && State.DetailChangesError is { } detailsError)
            {
                builder.OpenElement(115, "small");
                builder.AddAttribute(116, "data-t", "warn");
                builder.AddContent(117, detailsError);
                builder.CloseElement();
            }
            if (item.Key == Terminations && State.TerminationsError is { } terminationsError)
            {
                builder.OpenElement(118, "small");
                builder.AddAttribute(119, "data-t", "warn");
                builder.AddContent(120, terminationsError);
                builder.CloseElement();
            }
            // The server lists only part of the late shifts. This shows, for example, "The first
            // 50 of 73 are in the list" when ApprovedLate is higher than the count held.
            if (item.Key == Late && State.Period is { } period && period.ApprovedLate > State.LateShifts.Count)
            {
                builder.OpenElement(121, "small");
                builder.AddAttribute(122, "data-t", "warn");
                builder.AddContent(123, "The first ");
                builder.AddContent(124, State.LateShifts.Count);
                builder.AddContent(125, " of ");
                builder.AddContent(126, period.ApprovedLate);
                builder.AddContent(127, " are in the list. Tick these, then open the step again for the rest.");
                builder.CloseElement();
            }
            if (item.Key == Late && _lateProblems.Count > 0)
            {
                builder.OpenElement(128, "small");
                builder.AddAttribute(129, "data-t", "warn");
                builder.AddAttribute(130, "role", "alert");
                builder.AddContent(131, string.Join(" ", _lateProblems.Values.Distinct()));
                builder.CloseElement();
            }
            if (item.Key == Compare)
            {
                builder.OpenElement(132, "span");
                builder.OpenElement(133, "button");
                builder.AddAttribute(134, "type", "button");
                builder.AddAttribute(135, "class", "ds-btn-text");
                builder.AddAttribute(136, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnComparison));
                builder.AddContent(137, "Open the comparison");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(138, "b");
            builder.AddAttribute(139, "class", "pay-ck-count");
            builder.AddAttribute(140, "title", count is null ? null : "In the list");
            // Null leaves the count blank (nothing to count or not read yet), 0 shows "None", and
            // 1234 shows "1,234".
            builder.AddContent(141, count is { } n ? (n == 0 ? "None" : n.ToString("N0", Nz)) : "");
            builder.CloseElement();

            builder.CloseElement();
        }

        // The End pay run row only shows while the run is open.
        if (!State.Closed)
        {
            builder.OpenElement(142, "li");
            builder.AddAttribute(143, "class", "pay-ck-row pay-ck-last");
            builder.AddMarkupContent(144, "<span aria-hidden=\"true\">↗</span>");
            builder.OpenElement(145, "span");
            builder.AddAttribute(146, "class", "pay-ck-body");
            builder.AddMarkupContent(147, "<span class=\"pay-ck-title\">End pay run</span>");
            builder.AddMarkupContent(148,
                "<small>Once the pay is final in PaySauce and the payslips are out, End pay run, above, "
                + "marks the file's expense claims paid and opens the next fortnight's run.</small>");
            if (State.PayChangesRefusal is { } refusal)
            {
                builder.OpenElement(149, "small");
                builder.AddAttribute(150, "data-t", "warn");
                builder.AddContent(151, refusal);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement(); // ol
        builder.CloseElement(); // hp-card
        builder.CloseElement(); // hp-bd
        builder.CloseElement(); // hp-v
        builder.CloseElement(); // aside
        builder.CloseElement(); // body
        builder.CloseElement(); // rost
    }

    /// <summary>Opens a row: its form where it has one; the profile for a zero
    /// pay, a detail change, a termination or a late shift; and otherwise the
    /// person's leave balances, from the leavers' balances already read or else
    /// read for them.</summary>
    private async Task Open(ToDo row)
    {
        // The form wins over everything else. A detail change that has a form record opens the
        // form; one without falls through to the profile on the next line.
        if (row.FormId is { } form) { _openForm = form; return; }
        if (row.ItemKey is ZeroPays or Details or Terminations or Late) { OpenProfile(row.StaffId); return; }

        _openPerson = row; _personError = null;
        // Leaver balances already read are reused, so opening a leaver's row makes no extra call.
        _person = State.LeaverBalances?.GetValueOrDefault(row.StaffId);
        if (_person is not null) return;

        // A failed read is shown inline in the person panel instead of throwing, and the panel
        // stays open.
        try
        {
            _person = await Api.GetLeaveBalancesForAsync(row.StaffId);
        }
        catch (Exception ex)
        {
            _personError = ex.ToUserMessage();
        }
    }

    private void ClosePerson()
    {
        _openPerson = null;
        _person = null;
        _personError = null;
    }

    private IReadOnlyList<GridMenuItem> Menu(ToDo row) => row.Change is { } change
        ? [
            new(change.EnteredAt is null ? "Tick as entered in PaySauce" : "Take the tick off",
                () => _ = EnterAsync(change.Id, !change.EnteredAt.HasValue),
                Off: !CanTick ? "Ticking needs Run the pay run" : null),
            .. (change.FormRecordId is { } f ? new[] { new GridMenuItem("Open the form", () => { _openForm = f; StateHasChanged(); }) }
                : Array.Empty<GridMenuItem>()),
            new("Open profile", () => OpenProfile(row.StaffId))
        ]
        : row.LateShift is { } late
            ? [
                new(late.Keyed ? "Take the tick off" : "Tick as keyed into PaySauce",
                    () => _ = InvokeAsync(async () => { await KeyAsync(late, !late.Keyed); StateHasChanged(); }),
                    Off: State.Closed ? "The run is ended"
                        : late.InFile ? "The file pays it as pay arrears" : null),
                new("Open profile", () => OpenProfile(row.StaffId))
            ]
            // A zero pay or a termination has nothing to open but the profile.
            : row.ItemKey is ZeroPays or Terminations
                ? [new GridMenuItem("Open profile", () => OpenProfile(row.StaffId))]
                : [
                    new(row.FormId is null ? "Open leave balances" : "Open the form",
                        () => _ = InvokeAsync(async () => { await Open(row); StateHasChanged(); })),
                    new("Open profile", () => OpenProfile(row.StaffId))
                ];

    /// <summary>Opens the staff member's profile.</summary>
    private void OpenProfile(int staffId) => Nav.NavigateTo($"/people/{staffId}");

    /// <summary>The Entered cell: a tick for a late shift's keying or for a
    /// detail change's entry in PaySauce.</summary>
    private RenderFragment EnteredCell(ToDo r) => builder =>
    {
        if (r.LateShift is { } late)
        {
            builder.OpenComponent<DsInputCheckbox>(0);
            builder.AddComponentParameter(1, "Checked", late.Keyed);
            builder.AddComponentParameter(2, "Disabled", State.Closed || late.InFile);
            builder.AddComponentParameter(3, "AriaLabel", r.Item + ": keyed into PaySauce");
            builder.AddComponentParameter(4, "CheckedChanged",
                EventCallback.Factory.Create<bool>(this, v => KeyAsync(late, v)));
            builder.CloseComponent();
            return;
        }
        if (r.Change is not { } c) return;
        // Without CanTick the box is shown but disabled. EnterAsync checks CanTick again as well.
        var untickable = CanTick ? (string?)null : "Ticking needs Run the pay run";
        builder.OpenComponent<DsInputCheckbox>(5);
        builder.AddComponentParameter(6, "Checked", c.EnteredAt is not null);
        builder.AddComponentParameter(7, "Disabled", untickable is not null);
        builder.AddComponentParameter(8, "AriaLabel", r.Item + ": entered in PaySauce");
        builder.AddComponentParameter(9, "CheckedChanged",
            EventCallback.Factory.Create<bool>(this, v => EnterAsync(c.Id, v)));
        builder.CloseComponent();
    };

    /// <summary>Writes a detail change's Entered tick to the server, then
    /// rebuilds the rows.</summary>
    private async Task EnterAsync(int id, bool entered)
    {
        // One tick at a time.
        if (_ticking is not null || !CanTick) return;
        // This is set before the await and cleared in finally, so a failed write still frees the
        // next tick. The exception then propagates and the rows are not reset.
        _ticking = id;
        try { await State.SetDetailEnteredAsync(Api, id, entered); }
        finally { _ticking = null; }
        // The row's tile and the done line read the change's resolution.
        _rows = null;
        await OnChanged.InvokeAsync();
        // This goes through InvokeAsync because it can be reached from a row menu action, which
        // runs outside an event callback.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>What a detail change says, for the checklist: the old and new
    /// values where they are held and shown, else the field and the day it
    /// changed, and a note where no proof is attached.</summary>
    private static string ChangeWords(PayrollDetailChangeDto d)
    {
        // The old and new values are shown only when they are held and not hidden. For example,
        // "Tax code: M to ME", or "Tax code changed 3 Mar" when the values are not shown.
        var says = !d.ValuesNotHeld && !d.OnRecordHidden && (d.Was is not null || d.ChangedTo is not null)
            ? $"{d.Field}: {d.Was ?? "blank"} to {d.ChangedTo ?? "blank"}"
            : $"{d.Field} changed {d.ChangedAt.ToString("d MMM", Nz)}";
        return says + (d.ProofMissing ? " · no proof attached" : "");
    }

    private async Task TickAsync(string key, bool done)
    {
        // The late item's tick keys every late shift the file does not carry.
        if (key == Late)
        {
            // The matching shifts are copied to a list before any write, so each KeyAsync that
            // changes Keyed cannot affect which shifts this loop visits. Shifts the file carries
            // are skipped, since their tick is disabled.
            foreach (var p in State.LateShifts.Where(p => !p.InFile && p.Keyed != done).ToList())
                await KeyAsync(p, done);
            return;
        }

        // Only items other than Late reach here; the Late item's tick is stored shift by shift
        // above.
        State.TickPaySauce(key, done);
        await OnChanged.InvokeAsync();
    }

    /// <summary>Writes a late shift's Keyed tick to the server, keeping any
    /// problem it reports for the checklist's warning.</summary>
    private async Task KeyAsync(PayRunProblemDto p, bool keyed)
    {
        // Only one write per late shift can be in flight. A second tick on the same shift while
        // the first is pending returns without writing, and its checkbox value is dropped.
        if (!_keying.Add(p.Key)) return;
        _lateProblems.Remove(p.Key);
        try
        {
            var r = await Api.PayRunKeyLateAsync(new PayRunKeyLateRequest { Start = State.Start, Key = p.Key, Keyed = keyed });
            // On a reported problem Keyed is left as it was, so the tick goes back to the server's
            // last known state and the message shows in the checklist's warning.
            if (r.Problem is { } problem) _lateProblems[p.Key] = problem;
            else p.Keyed = r.Keyed;
        }
        catch (Exception ex)
        {
            _lateProblems[p.Key] = ex.ToUserMessage();
        }
        finally { _keying.Remove(p.Key); }
        // The rows are dropped even when the write failed, so the Entered cell and figure reflect
        // the shift's current Keyed value.
        _rows = null;
        await OnChanged.InvokeAsync();
    }

    /// <summary>A late shift's start, as the rows show it.</summary>
    private static string LateWhen(PayRunProblemDto p) =>
        p.Start.ToString("ddd d MMM h:mmtt", Nz).Replace("AM", "am").Replace("PM", "pm");

    /// <summary>What to key for a late shift: the file's pay arrears where it
    /// carries one and the shift is not keyed yet, else its pay code.</summary>
    private static string LateFigure(PayRunProblemDto p)
    {
        // This keeps the text before the first " · approved late". For example, "Ordinary ·
        // approved late 4 Mar" gives "Ordinary". Text without that marker is kept whole.
        var was = p.What.Split(" · approved late", 2)[0];
        // The arrears figure shows only while the shift is unticked. Once it is keyed the pay code
        // shows, because that is what it was keyed under.
        return p.Arrears is not null && !p.Keyed ? was + " · "
                + (p.InFile ? "in the file as " : "goes on the file as ") + p.Arrears
            : was + " · " + (string.IsNullOrEmpty(p.PayCode) ? "no pay code known: key it under its shift type's" : p.PayCode);
    }

    /// <summary>A leaver's leave left to pay out, from the leavers' balances
    /// read for the step.</summary>
    private string LeaveLeft(int staffId) => State.LeaverBalances is { } balances
        && balances.TryGetValue(staffId, out var b)
            ? "To pay out: " + string.Join(" · ", LeaverPayoutWords.Payout(b))
        : State.LeaverBalances is null
            ? "Reading their leave left…"
        : "Their leave left is not read here: Leave balances lists only staff employed in the "
            + "fortnight it reads.";

    /// <summary>True for a public holiday worked: by its pay code, with banked
    /// hours on the line as the backstop.</summary>
    private static bool IsHolidayWorked(PayLineDto l) =>
        (l.PayrollCode?.StartsWith("Public Holiday Worked", StringComparison.OrdinalIgnoreCase) ?? false)
        || l.BankHours > 0;

    /// <summary>True for a day taken off as alternative leave.</summary>
    private static bool IsAlternativeTaken(PayLineDto l) =>
        l.PayrollCode?.Contains("Alternative", StringComparison.OrdinalIgnoreCase) ?? false;

    /// <summary>Hours, to two decimal places at most.</summary>
    private static string Hours(double h) => h.ToString("0.##", Nz) + " h";

    /// <summary>A checklist item: its key, its title, the tile its rows go in
    /// (empty for an item that names nobody) and what to do.</summary>
    private sealed record Item(string Key, string Title, string Tile, string What);

    /// <summary>A row of the list: one person an item names.</summary>
    private sealed record ToDo(string Key, string ItemKey, string Item, int StaffId, string Name,
        string? Code, string What, string? Figure, int? FormId = null,
        PayrollDetailChangeDto? Change = null, PayRunProblemDto? LateShift = null);
}
