using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Raldalio.Application.DTOs.PublicHolidays;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Payroll;

/// <summary>The national holidays, regional anniversary days and this organisation's own days
/// for the years shown. Only the organisation's own days open for change.</summary>
public class PayrollHolidayCalendar : ComponentBase, IDisposable
{
    private static readonly GridSort _sort = new("date", false);
    private static readonly GridCountNoun _noun = new("public holiday", "public holidays");

    private const string Priced = "priced", Missing = "missing", Regional = "regional";

    /// <summary>
    /// Missing is ordered first and marked for attention, so days absent from the calendar lead the
    /// tile row.
    /// </summary>
    private static readonly GridTiles<HolidayCalendarDayDto> CalendarTiles = new()
    {
        Column = "calendar", Value = CalendarOf, Label = "Calendar",
        Order = [Missing, Priced, Regional],
        Labels = new Dictionary<string, string>
        {
            [Missing] = "Missing", [Priced] = "In the calendar", [Regional] = "Regional",
        },
        Attention = [Missing],
        Max = 3,
    };

    private static readonly IReadOnlyList<GridColumn<HolidayCalendarDayDto>> _columns =
    [
        new()
        {
            Key = "name", Label = "Holiday", Width = "minmax(200px,1.4fr)", Noun = "holiday", Tone = "name",
            Value = d => d.Name,
            Sub = KindWords,
        },
        new() { Key = "year", Label = "Year", Width = "70px", Mono = true, Groupable = true,
            Noun = "year", Value = d => d.Date.Year.ToString() },
        new()
        {
            Key = "date", Label = "Date", Width = "150px", Mono = true, Noun = "date",
            Value = d => Day(d.Date),
            SortValue = d => d.Date,
            SortLabels = ("earliest first", "latest first"),
        },
        new()
        {
            Key = "mondayised", Label = "Mondayised", Width = "minmax(170px,1fr)",
            Noun = "Mondayised day",
            Value = d => d.Mondayised is { } day ? Day(day) : "Stays on the day",
            Sub = d => d.Mondayised is null ? null : $"Falls on a {d.Date:dddd}",
            SortValue = d => d.Mondayised ?? d.Date,
        },
        new()
        {
            Key = "calendar", Label = "Calendar", Width = "minmax(240px,1.6fr)", Filter = true,
            Noun = "calendar", Tone = "muted",
            Value = CalendarWord, Sub = CalendarWhy,
        },
        GridColumn<HolidayCalendarDayDto>.RecordId(d => d.RowId),
    ];

    private FreshnessSource? _freshnessSource;
    private IDisposable? _tracked;
    private HolidayCalendarDto? _data;

    /// <summary>Tells the parent how many national holidays the calendar has no row for.</summary>
    [Parameter]
    public EventCallback<int> MissingChanged { get; set; }

    /// <summary>The load's freshness, so a change elsewhere reloads it.</summary>
    [CascadingParameter]
    public FreshnessTracker? Freshness { get; set; }

    /// <summary>The window's lifetime; its closing ends the tracking of unsaved typing.</summary>
    [CascadingParameter]
    public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// Ends the freshness registration and the unsaved-typing tracking when the component goes.
    /// </summary>
    public void Dispose()
    {
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }

    /// <summary>Shown while the grid loads.</summary>
    private GridLoading? _loading = new("Loading the public holidays");

    /// <summary>
    /// Before the first load, or when the first load fails, the grid gets an empty list, never
    /// null.
    /// </summary>
    private IReadOnlyList<HolidayCalendarDayDto> Rows => _data?.Days ?? [];

    /// <summary>
    /// Until data arrives no one can change anything, so the drawer fields are disabled and no
    /// write buttons show.
    /// </summary>
    private bool CanChange => _data?.CanChange ?? false;
    private bool _open;
    /// <summary>The organisation's own day open in the drawer, or null for a new one.</summary>
    private HolidayCalendarDayDto? _current;
    private string _name = string.Empty;
    private DateTime _date = NzClock.Today;
    private bool _recurring;
    private bool _moves;

    /// <summary>
    /// A name of spaces only counts as empty. The name sent to the server is trimmed the same way.
    /// </summary>
    private bool CanSave => _name.Trim().Length > 0;

    private string DrawerTitle => _current is null ? "Add a holiday" : "Holiday";
    /// <summary>Why the last save or removal failed.</summary>
    private string? _failure;
    private bool _saving;
    /// <summary>Set when the load fails, so the page says so in place instead of showing an
    /// empty register with the failure only in the browser console.</summary>
    private string? _loadFailure;
    /// <summary>
    /// The prompt body lists the missing national holidays by name from the loaded data. Before a
    /// load it is empty.
    /// </summary>
    private string MissingBody => _data is null ? ""
        : $"Adds {string.Join("; ", _data.Missing)}. Pay, claims and the roster read them from then on. Nothing already in the calendar is changed.";
    /// <summary>Whether the prompt to add the missing holidays is open.</summary>
    private bool _asking;
    private string? _outcome;

    /// <summary>Which calendar tile a day falls in.</summary>
    private static string CalendarOf(HolidayCalendarDayDto d) =>
        d.Priced ? Priced
        : d.Kind == HolidayCalendarKind.Regional ? Regional
        : Missing;

    private static string KindWords(HolidayCalendarDayDto d) => d.Kind switch
    {
        HolidayCalendarKind.Regional => "Regional anniversary",
        HolidayCalendarKind.Own => d.Recurring ? "This organisation's, every year" : "This organisation's",
        _ => "National",
    };

    /// <summary>
    /// Labels has an entry for each value CalendarOf can return, so this lookup always finds its
    /// key.
    /// </summary>
    private static string CalendarWord(HolidayCalendarDayDto d) => CalendarTiles.Labels[CalendarOf(d)];

    /// <summary>The line under the calendar word, saying how a day not in the calendar is
    /// treated.</summary>
    private static string? CalendarWhy(HolidayCalendarDayDto d) => CalendarOf(d) switch
    {
        Priced => null,
        Regional when d.Paid => "Paid as a holiday; claims price it as an ordinary day",
        Missing when d.Paid => "Paid as a holiday, but claims price it as an ordinary day until it is added",
        _ => "Pay, claims and the roster treat it as an ordinary day",
    };

    /// <summary>The form as the drawer opened it.</summary>
    private string _openedAs = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The outcome of "Add missing" stays above the grid until a later add or a successful save
        // replaces or clears it.
        if (_outcome is { } outcome)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "pay-foot");
            builder.AddAttribute(2, "role", "status");
            builder.AddMarkupContent(3, "<span aria-hidden=\"true\">✓</span>");
            builder.OpenElement(4, "span");
            builder.AddContent(5, outcome);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "pay-grid");
        builder.OpenComponent<DsDataGrid<HolidayCalendarDayDto>>(8);
        builder.AddComponentParameter(9, "StateKey", "payroll.public-holidays.calendar");
        builder.AddComponentParameter(10, "Columns", _columns);
        builder.AddComponentParameter(11, "Rows", Rows);
        builder.AddComponentParameter(12, "ShowTitle", true);
        builder.AddComponentParameter(13, "Title", _data is null
            ? "Public holidays"
            : $"Public holidays, {_data.From.Year} and {_data.To.Year}");
        builder.AddComponentParameter(14, "Tiles", CalendarTiles);
        builder.AddComponentParameter(15, "SearchPlaceholder", "Search holidays");
        builder.AddComponentParameter(16, "InitialSort", _sort);
        builder.AddComponentParameter(17, "InitialGroup", "year");
        builder.AddComponentParameter(18, "RowKey", (Func<HolidayCalendarDayDto, object>)RowKeyOf);
        builder.AddComponentParameter(19, "OnRowClick", EventCallback.Factory.Create<HolidayCalendarDayDto>(this, Open));
        builder.AddComponentParameter(20, "Loading", _loading);
        builder.AddComponentParameter(21, "CountNoun", _noun);
        builder.AddComponentParameter(22, "Note", "A holiday on a Saturday or Sunday moves to the Monday (or Tuesday); the day is worked out, and back-to-back holidays move past each other. The organisation's own days open to change.");
        builder.AddComponentParameter(23, "EmptyTitle", "No public holidays");
        builder.AddComponentParameter(24, "EmptyNote", "The calendar is empty for these years.");
        builder.AddComponentParameter(25, "Failure", FailureContent);
        builder.AddAttribute(26, "Actions", (RenderFragment)(actions =>
        {
            // "Add missing" shows only to users who may change the calendar and only while the
            // server reports missing days. It is disabled during any write.
            if (CanChange && _data?.Missing is { Count: > 0 })
            {
                actions.OpenComponent<DsButtonControl>(27);
                actions.AddComponentParameter(28, "Label", "Add missing");
                actions.AddComponentParameter(29, "Title", "Add the national holidays the calendar has no row for");
                actions.AddComponentParameter(30, "Disabled", _saving);
                actions.AddComponentParameter(31, "OnClick", EventCallback.Factory.Create(this, () => { _asking = true; }));
                actions.CloseComponent();
            }
            if (CanChange)
            {
                actions.OpenComponent<DsButtonControl>(32);
                actions.AddComponentParameter(33, "Label", "Add a holiday");
                actions.AddComponentParameter(34, "Title", "Add one of the organisation's own days");
                actions.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create(this, OpenNew));
                actions.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(36, "\r\n\r\n");
        builder.OpenComponent<DsConfirm>(37);
        builder.AddComponentParameter(38, "Open", _asking);
        builder.AddComponentParameter(39, "Title", "Add the missing holidays?");
        builder.AddComponentParameter(40, "Body", MissingBody);
        builder.AddComponentParameter(41, "ConfirmLabel", "Add them");
        builder.AddComponentParameter(42, "OnConfirm", EventCallback.Factory.Create(this, AddMissingAsync));
        builder.AddComponentParameter(43, "OnCancel", EventCallback.Factory.Create(this, () => { _asking = false; }));
        builder.CloseComponent();

        builder.AddMarkupContent(44, "\r\n\r\n");
        builder.OpenComponent<DsDrawer>(45);
        builder.AddComponentParameter(46, "Open", _open);
        builder.AddComponentParameter(47, "OnClose", EventCallback.Factory.Create(this, Close));
        builder.AddComponentParameter(48, "Kicker", "Public holidays");
        builder.AddComponentParameter(49, "Title", DrawerTitle);
        builder.AddComponentParameter(50, "Busy", _saving);
        builder.AddAttribute(51, "HeadExtra", (RenderFragment)(head =>
        {
            head.OpenComponent<DsRecordId>(52);
            head.AddComponentParameter(53, "Kind", "Public holiday");
            head.AddComponentParameter(54, "Id", _current?.RowId);
            head.CloseComponent();
        }));
        builder.AddAttribute(55, "ChildContent", (RenderFragment)(body =>
        {
            body.OpenElement(56, "label");
            body.AddAttribute(57, "class", "dfield");
            body.AddMarkupContent(58, "<span class=\"dlab\">Name</span>");
            body.OpenElement(59, "input");
            body.AddAttribute(60, "value", _name);
            body.AddAttribute(61, "maxlength", "100");
            body.AddAttribute(62, "disabled", !CanChange);
            body.AddAttribute(63, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => { _name = e.Value?.ToString() ?? string.Empty; }));
            body.CloseElement();
            body.CloseElement();

            body.AddMarkupContent(64, "\r\n                ");
            body.OpenElement(65, "label");
            body.AddAttribute(66, "class", "dfield half");
            body.AddMarkupContent(67, "<span class=\"dlab\">Date</span>");
            body.OpenComponent<DsDateField<string>>(68);
            // The date field receives an ISO day such as "2025-12-25", whatever the UI culture is.
            body.AddComponentParameter(69, "Value", _date.ToString("yyyy-MM-dd"));
            body.AddComponentParameter(70, "Disabled", !CanChange);
            body.AddComponentParameter(71, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => { _date = DateTime.TryParse(e.Value?.ToString(), out var picked) ? picked.Date : _date; }));
            body.CloseComponent();
            body.CloseElement();

            body.AddMarkupContent(72, "\r\n                ");
            body.OpenElement(73, "div");
            body.AddAttribute(74, "class", "dfield");
            body.OpenElement(75, "button");
            body.AddAttribute(76, "type", "button");
            body.AddAttribute(77, "class", "trk-pos");
            body.AddAttribute(78, "role", "checkbox");
            body.AddAttribute(79, "aria-checked", _recurring.ToString().ToLowerInvariant());
            body.AddAttribute(80, "disabled", !CanChange);
            body.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _recurring = !_recurring; }));
            body.AddMarkupContent(82, "<b aria-hidden=\"true\">✓</b>");
            body.AddMarkupContent(83, "<span class=\"trk-with\"><span>Every year</span><span>The same date each year, from this one on</span></span>");
            body.CloseElement();
            body.AddMarkupContent(84, "\r\n                    ");
            body.OpenElement(85, "button");
            body.AddAttribute(86, "type", "button");
            body.AddAttribute(87, "class", "trk-pos");
            body.AddAttribute(88, "role", "checkbox");
            body.AddAttribute(89, "aria-checked", _moves.ToString().ToLowerInvariant());
            body.AddAttribute(90, "disabled", !CanChange);
            body.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _moves = !_moves; }));
            body.AddMarkupContent(92, "<b aria-hidden=\"true\">✓</b>");
            body.AddMarkupContent(93, "<span class=\"trk-with\"><span>Moves off a weekend</span><span>On a Saturday or Sunday, also the Monday (or Tuesday) for staff who would not otherwise work it</span></span>");
            body.CloseElement();
            body.CloseElement();

            body.AddMarkupContent(94, "\r\n                ");
            body.AddMarkupContent(95, "<span class=\"dhint tr-wide\">Pay, claims and the roster read it from the moment it is saved. Pay already made is not changed.</span>");
        }));
        builder.AddAttribute(96, "Foot", (RenderFragment)(foot =>
        {
            foot.OpenElement(97, "div");
            foot.AddAttribute(98, "class", "dfoot");
            if (_failure is not null)
            {
                foot.OpenComponent<DsStateInlineError>(99);
                foot.AddComponentParameter(100, "Title", "Nothing was saved");
                foot.AddComponentParameter(101, "Message", _failure);
                foot.CloseComponent();
            }
            foot.OpenElement(102, "div");
            foot.AddAttribute(103, "class", "dfoot-row");
            // Remove shows only for a day that already exists. A new form has nothing to remove.
            if (CanChange && _current is not null)
            {
                foot.OpenElement(104, "button");
                foot.AddAttribute(105, "type", "button");
                foot.AddAttribute(106, "class", "dlink danger tr-del");
                foot.AddAttribute(107, "disabled", _saving);
                foot.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveAsync));
                foot.AddContent(109, "Remove holiday");
                foot.CloseElement();
            }
            foot.AddMarkupContent(110, "<span style=\"flex:1\"></span>");
            foot.OpenElement(111, "button");
            foot.AddAttribute(112, "type", "button");
            foot.AddAttribute(113, "class", "dcancel");
            foot.AddAttribute(114, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            foot.AddContent(115, "Cancel");
            foot.CloseElement();
            if (CanChange)
            {
                foot.OpenElement(116, "button");
                foot.AddAttribute(117, "type", "button");
                foot.AddAttribute(118, "class", "dsave");
                foot.AddAttribute(119, "data-key", "save");
                foot.AddAttribute(120, "disabled", !CanSave || _saving);
                foot.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                foot.AddContent(122, _saving ? "Saving…" : "Save");
                foot.CloseElement();
            }
            foot.CloseElement();
            foot.CloseElement();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized() => _tracked = Editors.Track(
        // Nothing open is nothing typed in it.
        () => _open && Typing() != _openedAs
            ? EditorRegistry.Name("Public holiday", _current?.Name)
            : null,
        Lifetime?.Closed ?? CancellationToken.None);

    /// <summary>Every field the drawer holds, as one string, so the form is compared against
    /// the form as the drawer opened it.</summary>
    private string Typing() => FormFingerprint.Of(new { _name, _date, _recurring, _moves });

    private RenderFragment? FailureContent => _loadFailure is null
        ? null
        : (RenderFragment)(b =>
        {
            b.OpenComponent<DsStateInlineError>(123);
            b.AddComponentParameter(124, "Title", "The public holidays did not load");
            b.AddComponentParameter(125, "Message", _loadFailure);
            b.CloseComponent();
        });

    protected override async Task OnInitializedAsync()
    {
        // ??= keeps a second initialisation from registering twice with the tracker, so one change
        // elsewhere brings one reload.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        await LoadAsync();
    }
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // The refresh can come from outside the component's render context, so the re-render is
        // marshalled through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadAsync()
    {
        // An earlier load failure is cleared, so a reload that succeeds removes the error from the
        // grid.
        _loadFailure = null;
        // A reload brings the loading indicator back, and the finally clears it on success and
        // failure alike.
        _loading ??= new("Loading the public holidays");
        try
        {
            // When the call throws, _data keeps the previous load, so rows already shown stay
            // while the failure is reported.
            _data = await Api.GetHolidayCalendarAsync();
            _freshnessSource?.Loaded();
            // Counts the national holidays the calendar has no row for.
            await MissingChanged.InvokeAsync(
                _data.Days.Count(d => d.Kind == HolidayCalendarKind.National && !d.Priced));
        }
        catch (Exception ex) { _loadFailure = ex.ToUserMessage(); }
        finally { _loading = null; }
    }

    /// <summary>Adds every national holiday the calendar has no row for, then reloads.</summary>
    private async Task AddMissingAsync()
    {
        _asking = false;
        // The prompt is closed first, so it shuts even when a write is already running. The
        // _saving check then stops a second click from sending a second request.
        if (_saving) return;
        _saving = true;
        try
        {
            var result = await Api.AddMissingHolidaysAsync();
            // A refusal shows the server's reason, or a general line when there is none. Success
            // counts the rows added, for example "1 holiday row added." or "1,234 holiday rows
            // added." with N0 grouping.
            _outcome = !result.Ok ? result.Problem ?? "The server refused the change."
                : result.Added == 1 ? "1 holiday row added."
                : $"{result.Added:N0} holiday rows added.";
            // The calendar reloads after a refusal as well as after success, so the grid and the
            // missing count match the server either way.
            await LoadAsync();
        }
        catch (Exception ex) { _outcome = ex.ToUserMessage(); }
        finally { _saving = false; }
    }

    private void OpenNew() => OpenWith(null);

    /// <summary>
    /// National and regional days, and any row with no RowId, are read-only here, so clicking them
    /// opens nothing.
    /// </summary>
    private void Open(HolidayCalendarDayDto day)
    {
        // Only the organisation's own days open for change.
        if (day.Kind == HolidayCalendarKind.Own && day.RowId is not null)
            OpenWith(day);
    }

    /// <summary>
    /// A null day opens a blank form dated today. Every field is reset so nothing carries over from
    /// the last day opened.
    /// </summary>
    private void OpenWith(HolidayCalendarDayDto? day)
    {
        _current = day;
        // Everything the form changes is assigned here, so the snapshot is read after; reading
        // it before what it should match would record the openings as already typed.
        _name = day?.Name ?? string.Empty;
        _date = day?.Date ?? NzClock.Today;
        _recurring = day?.Recurring ?? false;
        _moves = day?.MovesOffWeekend ?? false;
        _failure = null;
        _open = true;
        _openedAs = Typing();
    }

    private void Close()
    {
        // Close is ignored while a save or removal is in flight, so Cancel cannot hide the drawer
        // before the result arrives and the result then decides whether it stays open.
        if (_saving) return;     // The write's answer owns the drawer until it arrives.
        _open = false;
    }

    private async Task SaveAsync()
    {
        if (!CanSave || _saving) return;
        _saving = true;
        _failure = null;
        try
        {
            var request = new SaveOwnHolidayRequest
            {
                Name = _name.Trim(),
                Date = _date,
                Recurring = _recurring,
                MovesOffWeekend = _moves,
            };
            // An open day with an integer RowId is edited in place. A new form has no current day,
            // so it is added.
            var result = _current?.RowId is int id
                ? await Api.EditOwnHolidayAsync(id, request)
                : await Api.AddOwnHolidayAsync(request);
            // On refusal the drawer stays open with the typed values and the reason in its foot,
            // so nothing entered is lost.
            if (!result.Ok)
            {
                _failure = result.Problem ?? "The server refused the change.";
                return;
            }
            _open = false;
            // A success banner left by an earlier "Add missing" is cleared so it is not read as
            // the result of this save.
            _outcome = null;
            await LoadAsync();
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
        finally { _saving = false; }
    }

    private async Task RemoveAsync()
    {
        // Removal needs a stored row. A new form, or a day with no RowId, does nothing, and
        // neither does a second click while a write is running.
        if (_current?.RowId is not int id || _saving) return;
        _saving = true;
        _failure = null;
        try
        {
            var result = await Api.RemoveOwnHolidayAsync(id);
            if (!result.Ok)
            {
                _failure = result.Problem ?? "The server refused the change.";
                return;
            }
            // The drawer closes only once the server has accepted the removal. Any failure leaves
            // it open with the reason.
            _open = false;
            await LoadAsync();
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
        finally { _saving = false; }
    }

    // Not every row has an id of its own, so rows are keyed on their date and name.
    private static object RowKeyOf(HolidayCalendarDayDto d) => $"{d.Date:yyyyMMdd}:{d.Name}";
    /// <summary>
    /// Days are written in the Nz culture, for example "Thu 25 Dec 2025".
    /// </summary>
    private static string Day(DateTime d) => d.ToString("ddd d MMM yyyy", NzCulture.Nz);

    [Inject] private EditorRegistry Editors { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
}
