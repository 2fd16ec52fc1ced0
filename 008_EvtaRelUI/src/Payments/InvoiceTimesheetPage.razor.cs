/*
 * A routed Blazor page that loads one invoice run's timesheet through the API client and splits
 * its shifts into those on the invoice and those left off. A tab bar then picks one of three
 * grids: shifts on the invoice, shifts off it with a reason, or hours by client.
 * OnParametersSetAsync registers LoadAsync once with the cascading freshness tracker and then
 * loads. LoadAsync fills _on, _off and _sheet, or sets _failure, and BuildRenderTree picks error,
 * loading or grids from those fields. SaveAsync turns the loaded sheet into spreadsheets, hands
 * them to the download saver and reports the folder or the error in a status line.
 */
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Payments;

/// <summary>The shifts one invoice run read: those the run put on an invoice, those it left
/// out (and why), and the hours by client.</summary>
[Layout(typeof(EvtaRel.UI.Shell.AppLayout))]
[Route("/payments/invoices/{RunId:int}/timesheet")]
public class InvoiceTimesheetPage : ComponentBase, IDisposable
{
    /// <summary>
    /// Registration handle from the cascading freshness tracker. It is set once in
    /// OnParametersSetAsync, told Loaded after each successful fetch, and disposed with the page.
    /// It stays null when no tracker cascades.
    /// </summary>
    private EvtaRel.UI.Services.FreshnessSource? _freshnessSource;
    /// <summary>The run, from the route.</summary>
    [Parameter] public int RunId { get; set; }

    [CascadingParameter] public EvtaRel.UI.Services.FreshnessTracker? Freshness { get; set; }
    [Inject] private IDownloadSaver Downloads { get; set; } = default!;

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Null while loading and after a failed load. BuildRenderTree reads it together with _failure
    /// to choose between the error, the loading state and the grids.
    /// </summary>
    private Raldalio.Application.DTOs.Funding.InvoiceRunTimesheetDto? _sheet;
    /// <summary>
    /// _on and _off partition _sheet.Shifts by OnInvoice and are rebuilt on every successful load.
    /// Each shift lands in exactly one of them, and the tab counts come from them.
    /// </summary>
    private List<InvoiceTimesheetShiftDto> _on = new();
    private List<InvoiceTimesheetShiftDto> _off = new();
    /// <summary>
    /// Message shown in place of the grids; LoadAsync clears it at the start of every attempt.
    /// </summary>
    private string? _failure;

    // One grid at a time, chosen by the tab bar.
    private const string OnKey = "on", OffKey = "off", ClientsKey = "clients";
    /// <summary>
    /// Which grid shows. Only "on" and "off" are tested, so any other value shows the client grid.
    /// It is not reset by a reload.
    /// </summary>
    private string _view = OnKey;
    /// <summary>
    /// True while a save runs; it disables the save button and marks it busy.
    /// </summary>
    private bool _saving;
    /// <summary>
    /// Either the confirmation or the error text from the last save; null hides the status line.
    /// </summary>
    private string? _saved;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "centre dhost");

        builder.OpenComponent<DsCentreHeader>(2);
        builder.AddComponentParameter(3, "Icon", "calendar");
        builder.AddComponentParameter(4, "Title", "Timesheet for this invoice");
        builder.AddComponentParameter(5, "State", _sheet?.Reference);
        builder.AddComponentParameter(6, "StateTone", "neutral");
        builder.AddComponentParameter(7, "Meta", Meta);
        // The actions fragment renders nothing until a sheet is loaded, so no save can start
        // without data.
        builder.AddAttribute(8, "Actions", (RenderFragment)(actions =>
        {
            if (_sheet is null) return;
            actions.OpenComponent<DsButtonControl>(9);
            actions.AddComponentParameter(10, "Size", "band");
            actions.AddComponentParameter(11, "Label", "Save spreadsheets");
            actions.AddComponentParameter(12, "Disabled", _saving);
            actions.AddComponentParameter(13, "Busy", _saving);
            actions.AddComponentParameter(14, "Title", "Save the timesheet, the shifts not on the invoice and the hours by client as three spreadsheets named for the run.");
            // Binding the callback to this component makes Blazor re-render once SaveAsync
            // finishes, which clears the busy state and shows _saved.
            actions.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create(this, SaveAsync));
            actions.CloseComponent();
        }));
        builder.CloseComponent();

        // Failure is tested first because _sheet is also null after a failed load; checking _sheet
        // first would show the loading state forever.
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(16);
            builder.AddComponentParameter(17, "Title", "The timesheet did not load");
            builder.AddComponentParameter(18, "Message", failure);
            builder.AddAttribute(19, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(20, "button");
                content.AddAttribute(21, "class", "pctl");
                content.AddAttribute(22, "type", "button");
                // Try again calls LoadAsync directly, which clears the failure and shows the
                // loading state before fetching.
                content.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                content.AddContent(24, "Try again");
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_sheet is null)
        {
            builder.OpenComponent<DsStateLoading>(25);
            builder.AddComponentParameter(26, "Label", "Loading the timesheet");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "centre-strip");
            builder.OpenComponent<DsTabBar>(29);
            builder.AddComponentParameter(30, "Label", "Shifts on the invoice, not on it, or hours by client");
            builder.AddComponentParameter(31, "Tabs", Tabs);
            builder.AddComponentParameter(32, "Value", _view);
            // Switching tabs only sets _view; the callback's re-render shows the chosen grid
            // without fetching again.
            builder.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => { _view = v; }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "centre-body");
            // The save status sits above whichever grid is showing.
            if (_saved is { } saved)
            {
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "pr-confirm");
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "fp-foot");
                builder.AddAttribute(41, "role", "status");
                // The tick is hidden from assistive technology, so the status role announces only
                // the message text.
                builder.AddMarkupContent(42, "<span aria-hidden=\"true\">✓</span>");
                builder.OpenElement(43, "span");
                builder.AddContent(44, saved);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "ats");
            // Each grid passes its own StateKey, so the three grids are told apart by the grid
            // component.
            if (_view == OnKey)
            {
                builder.OpenComponent<DsDataGrid<InvoiceTimesheetShiftDto>>(47);
                builder.AddComponentParameter(48, "StateKey", "payments.invoices.timesheet");
                builder.AddComponentParameter(49, "Title", _sheet.Reference + " timesheet");
                builder.AddComponentParameter(50, "Columns", OnColumns);
                builder.AddComponentParameter(51, "Rows", (IReadOnlyList<InvoiceTimesheetShiftDto>)_on);
                // Rows are keyed by VisitId, the same value the Record column shows.
                builder.AddComponentParameter(52, "RowKey", (Func<InvoiceTimesheetShiftDto, object>)(r => r.VisitId));
                builder.AddComponentParameter(53, "KeepColumns", true);
                // Rows start sorted by client and then by date, both ascending.
                builder.AddComponentParameter(54, "InitialSort", new GridSort("client", true));
                builder.AddComponentParameter(55, "InitialThen", new GridSort("date", true));
                builder.AddComponentParameter(56, "FilterSections", OnSections);
                builder.AddComponentParameter(57, "Note", InvoiceTimesheetWords.ToInvoice(_sheet));
                builder.AddComponentParameter(58, "SearchPlaceholder", "Search client, staff, service or type");
                builder.AddComponentParameter(59, "CountNoun", new GridCountNoun("shift", "shifts"));
                builder.AddComponentParameter(60, "EmptyTitle", "No shifts on the invoice");
                builder.AddComponentParameter(61, "EmptyNote", "The run invoices no shift: Not on the invoice says why.");
                builder.CloseComponent();
            }
            else if (_view == OffKey)
            {
                builder.OpenComponent<DsDataGrid<InvoiceTimesheetShiftDto>>(62);
                builder.AddComponentParameter(63, "StateKey", "payments.invoices.timesheet.off");
                builder.AddComponentParameter(64, "Title", _sheet.Reference + " not on the invoice");
                builder.AddComponentParameter(65, "Columns", OffColumns);
                builder.AddComponentParameter(66, "Rows", (IReadOnlyList<InvoiceTimesheetShiftDto>)_off);
                builder.AddComponentParameter(67, "RowKey", (Func<InvoiceTimesheetShiftDto, object>)(r => r.VisitId));
                builder.AddComponentParameter(68, "KeepColumns", true);
                builder.AddComponentParameter(69, "InitialSort", new GridSort("client", true));
                builder.AddComponentParameter(70, "InitialThen", new GridSort("date", true));
                builder.AddComponentParameter(71, "FilterSections", OffSections);
                builder.AddComponentParameter(72, "Note", "Shifts of the invoice's clients in its dates that the invoice does not include, and why.");
                builder.AddComponentParameter(73, "SearchPlaceholder", "Search client, staff, service, type or reason");
                builder.AddComponentParameter(74, "CountNoun", new GridCountNoun("shift", "shifts"));
                builder.AddComponentParameter(75, "EmptyTitle", "Every shift is on the invoice");
                builder.AddComponentParameter(76, "EmptyNote", "The run's clients have no other shifts in its dates.");
                builder.CloseComponent();
            }
            else
            {
                // This grid reads its rows straight from _sheet.Clients rather than from a list
                // built in LoadAsync.
                builder.OpenComponent<DsDataGrid<InvoiceTimesheetClientDto>>(77);
                builder.AddComponentParameter(78, "StateKey", "payments.invoices.timesheet.clients");
                builder.AddComponentParameter(79, "Title", _sheet.Reference + " hours by client");
                builder.AddComponentParameter(80, "Columns", ClientColumns);
                builder.AddComponentParameter(81, "Rows", (IReadOnlyList<InvoiceTimesheetClientDto>)_sheet.Clients);
                // Rows are keyed by client name, so two rows with the same name would share a key.
                builder.AddComponentParameter(82, "RowKey", (Func<InvoiceTimesheetClientDto, object>)(r => r.Client));
                builder.AddComponentParameter(83, "KeepColumns", true);
                builder.AddComponentParameter(84, "InitialSort", new GridSort("client", true));
                builder.AddComponentParameter(85, "SearchPlaceholder", "Search client");
                builder.AddComponentParameter(86, "CountNoun", new GridCountNoun("client", "clients"));
                // For example, 10 shift hours with 1 over the cap, 0.25 rounding and 0.5 from the
                // bank give 9.75 invoice hours. The cap column shows that deduction as -1.00 h.
                builder.AddComponentParameter(87, "Note", "Shift hours, less hours over the cap, plus rounding up to the quarter hour, plus hours from the bank, make the invoice hours.");
                builder.AddComponentParameter(88, "EmptyTitle", "No clients");
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>Saves the shifts on the invoice, those not on it and the hours by client as
    /// spreadsheets named for the run, and says where they went.</summary>
    private async Task SaveAsync()
    {
        // Guard for a click arriving when no sheet is loaded; SaveAsync would otherwise build from
        // null.
        if (_sheet is null) return;
        _saving = true;
        // Clears the previous message so an old confirmation does not sit beside a new attempt.
        _saved = null;
        try
        {
            var files = InvoiceTimesheetSheets.Build(_sheet);
            var folder = await Downloads.SaveAsync(files);
            // An empty folder string leaves no message at all, in the same way as a cancelled
            // dialogue.
            _saved = folder.Length > 0
                ? "Saved to " + folder + ": " + string.Join(", ", files.Select(f => f.Name))
                : null;
        }
        catch (SaveCancelledException)
        {
            // The user walked away from the folder dialogue. Nobody needs a sentence.
        }
        catch (Exception ex)
        {
            // Any other failure becomes the status text, so errors and confirmations share one
            // line.
            _saved = ex.ToUserMessage();
        }
        finally
        {
            // Runs on success, cancellation and error alike, so the button is always re-enabled.
            _saving = false;
        }
    }

    // The filter panel's sections, in order.
    private static readonly IReadOnlyList<string> OnSections = ["When", "Who", "Service"];
    /// <summary>
    /// The off grid adds a Reason section to match the Reason column that only it has.
    /// </summary>
    private static readonly IReadOnlyList<string> OffSections = ["When", "Who", "Service", "Reason"];
    /// <summary>
    /// Shared sort labels for every hours column in both the shift and client grids.
    /// </summary>
    private static readonly (string Asc, string Desc) HoursSort = ("Fewest first", "Most first");

    /// <summary>
    /// Two decimals in the invariant culture whatever the user's locale, so 7.5 gives "7.50 h" and
    /// 12 gives "12.00 h".
    /// </summary>
    private static string H(decimal h) => h.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " h";

    /// <summary>The columns of the shift grids; the grid of shifts not on the invoice adds
    /// the reason. The record closes each row.</summary>
    private static List<GridColumn<InvoiceTimesheetShiftDto>> ShiftColumns(bool off)
    {
        // Both shift grids share these columns in this order; ShiftColumns then appends the reason
        // column when asked and, last of all, the record column.
        List<GridColumn<InvoiceTimesheetShiftDto>> c =
        [
            new()
            {
                // RangeValue packs the start day as year*10000 + month*100 + day. Because month is
                // below 100 and day below 100, a later day always gives a larger number for the
                // range filter. Sorting uses Start itself.
                Key = "date", Label = "When", Width = "96px", Mono = true, Noun = "date",
                FilterKind = GridFilterKind.Range, RangeValue = r => r.Start.Year * 10000 + r.Start.Month * 100 + r.Start.Day,
                FilterSection = "When", Groupable = true,
                Value = r => InvoiceTimesheetWords.Date(r.Start),
                SortValue = r => r.Start, SortLabels = ("Earliest first", "Latest first"),
                // Two columns in the export, as in the table: the date, and the time.
                ExportAs =
                [
                    new("Date", r => InvoiceTimesheetWords.Date(r.Start)),
                    new("Time", r => InvoiceTimesheetWords.Time(r.Start, r.End))
                ],
                Render = r => __b => { __b.OpenElement(0, "span"); __b.AddAttribute(1, "class", "ats-two");
                    // The cell stacks the date over the start–end time, matching the two export
                    // columns.
                    __b.OpenElement(2, "span"); __b.AddAttribute(3, "class", "ats-v"); __b.AddContent(4, InvoiceTimesheetWords.Date(r.Start)); __b.CloseElement();
                    __b.OpenElement(5, "span"); __b.AddAttribute(6, "class", "ats-s"); __b.AddContent(7, InvoiceTimesheetWords.Time(r.Start, r.End)); __b.CloseElement();
                    __b.CloseElement(); }
            },
            new()
            {
                Key = "client", Label = "Client", Width = "minmax(130px,1.4fr)",
                FilterKind = GridFilterKind.Picker, FilterSection = "Who", Groupable = true,
                Noun = "client",
                Value = r => r.Client, SortLabels = ("A–Z", "Z–A")
            },
            new()
            {
                Key = "staff", Label = "Staff", Width = "minmax(120px,1fr)",
                FilterKind = GridFilterKind.Picker, FilterSection = "Who", Groupable = true,
                Noun = "staff", AllLabel = "Anyone",
                Value = r => r.Staff ?? "–", SortLabels = ("A–Z", "Z–A")
            },
            new()
            {
                Key = "svc", Label = "Service", Width = "minmax(110px,1fr)",
                FilterKind = GridFilterKind.List, FilterSection = "Service", Groupable = true,
                Noun = "service", AllLabel = "Any service",
                Value = r => r.Service ?? "No service line",
                Sub = r => r.Type,
                // Two columns in the export: the service and the shift type.
                ExportAs = [new("Service", r => r.Service), new("Shift type", r => r.Type)],
                // Two lines in the cell: the service plainly, then the shift type beneath it
                // in the grid's faint second course.
                Render = r => __b =>
                {
                    // The shift type line is added only when Type is set, so a shift without a
                    // type shows one line.
                    __b.OpenElement(0, "span"); __b.AddAttribute(1, "class", "ats-two");
                        __b.OpenElement(2, "span"); __b.AddAttribute(3, "class", "ats-v"); __b.AddContent(4, r.Service ?? "No service line"); __b.CloseElement();
                        if (r.Type is { } ty)
                        {
                            __b.OpenElement(5, "span"); __b.AddAttribute(6, "class", "ats-s"); __b.AddContent(7, ty); __b.CloseElement();
                        }
                    __b.CloseElement();
                }
            },
            // Not a column in the table: the shift type is already a second course beneath the
            // service. The filter panel lists it on its own, and its export rides the service
            // column's.
            new()
            {
                Key = "type", Label = "Shift type", Noun = "shift type", FilterOnly = true, Export = false,
                FilterKind = GridFilterKind.List, FilterSection = "Service", AllLabel = "Any shift type",
                Value = r => r.Type ?? ""
            },
            new()
            {
                Key = "hrs", Label = "Duration", Width = "92px", Align = "end", Mono = true, Noun = "hours",
                Groupable = false,
                Value = r => H(r.Hours),
                SortValue = r => r.Hours, SortLabels = HoursSort,
                Sum = true, SumValue = r => r.Hours, SumFormat = H,
                ExportAs = [new("Hours", r => r.Hours, true)]
            }
        ];
        // Only the off grid gets the reason column, and it goes before the record column.
        if (off) c.Add(new GridColumn<InvoiceTimesheetShiftDto>
        {
            Key = "why", Label = "Reason", Width = "minmax(200px,2fr)",
            FilterKind = GridFilterKind.List, FilterSection = "Reason",
            Groupable = true, Noun = "reason", AllLabel = "Any reason",
            Value = r => InvoiceTimesheetWords.ReasonGroup(r.Reason ?? ""),
            ExportAs = [new("Reason", r => r.Reason)],
            Render = r => __b => { __b.OpenElement(0, "span"); __b.AddAttribute(1, "class", "ats-two"); __b.AddAttribute(2, "title", r.Reason);
                // The grouped reason shows in the warning tone, and the full reason rides in the
                // title attribute for hover.
                __b.OpenElement(3, "span"); __b.AddAttribute(4, "class", "ats-v"); __b.AddAttribute(5, "data-t", "warn"); __b.AddContent(6, InvoiceTimesheetWords.ReasonGroup(r.Reason ?? "")); __b.CloseElement();
                // The full reason is repeated beneath the group only when the two differ, so a
                // reason that is its own group shows once.
                if (r.Reason is { } why && why != InvoiceTimesheetWords.ReasonGroup(why))
                {
                    __b.OpenElement(7, "span"); __b.AddAttribute(8, "class", "ats-s"); __b.AddContent(9, why); __b.CloseElement();
                }
                __b.CloseElement(); }
        });
        // The record id closes every shift row, after the reason when there is one.
        c.Add(GridColumn<InvoiceTimesheetShiftDto>.RecordId(r => r.VisitId, "Record"));
        return c;
    }

    /// <summary>
    /// Built once for the type and shared by every instance of the page; the flag picks the grid
    /// without or with the reason.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<InvoiceTimesheetShiftDto>> OnColumns = ShiftColumns(false);
    private static readonly IReadOnlyList<GridColumn<InvoiceTimesheetShiftDto>> OffColumns = ShiftColumns(true);

    /// <summary>
    /// Builds one hours column of the client grid from a selector. With blankZero, a zero shows as
    /// an empty cell and exports as null, while the total still sums the raw values. For example,
    /// FromBank 0 gives a blank cell, whereas Shift hours and Invoice hours pass false and show
    /// "0.00 h". The noun is the label in lower case.
    /// </summary>
    private static GridColumn<InvoiceTimesheetClientDto> Hours(string key, string label, Func<InvoiceTimesheetClientDto, decimal> value,
        bool blankZero = true) => new()
    {
        Key = key, Label = label, Width = "104px", Align = "end", Mono = true, Noun = label.ToLowerInvariant(),
        Groupable = false,
        // With blankZero a zero is left blank, in the table and in the export.
        Value = r => blankZero && value(r) == 0 ? "" : H(value(r)),
        SortValue = r => value(r), SortLabels = HoursSort,
        Sum = true, SumValue = value, SumFormat = H,
        ExportAs = [new(label + " (h)", r => blankZero && value(r) == 0 ? null : (object?)value(r), true)]
    };

    /// <summary>
    /// Client grid columns in the order of the invoice-hours sum described in the grid's note.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<InvoiceTimesheetClientDto>> ClientColumns =
    [
        new()
        {
            // The only filterable client column; the hours columns can be sorted and summed but
            // have no filter.
            Key = "client", Label = "Client", Width = "minmax(150px,1.6fr)",
            FilterKind = GridFilterKind.Picker, Noun = "client",
            Value = r => r.Client, SortLabels = ("A–Z", "Z–A")
        },
        Hours("shift", "Shift hours", r => r.ShiftHours, blankZero: false),
        Hours("cap", "Over the cap", r => -r.OverCap),
        Hours("round", "Rounding up", r => r.Rounding),
        Hours("bank", "From the bank", r => r.FromBank),
        Hours("inv", "Invoice hours", r => r.Billed, blankZero: false),
        Hours("left", "Left out", r => r.LeftOut),
        Hours("not", "Not on the invoice", r => r.NotRead)
    ];

    /// <summary>
    /// Runs on every parameter set, so moving to another RunId reloads the page. The ??= keeps it
    /// to a single freshness registration across those calls.
    /// </summary>
    protected override Task OnParametersSetAsync()
    {
        _freshnessSource ??= Freshness?.Register(LoadAsync);
        return LoadAsync();
    }

    /// <summary>
    /// Drops the freshness registration so the tracker stops calling LoadAsync once the page is
    /// gone.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    private async Task LoadAsync()
    {
        _failure = null;
        _sheet = null;
        // Rendering here shows the loading state at once, also when LoadAsync is called by the
        // tracker or by Try again outside Blazor's own lifecycle.
        StateHasChanged();
        try
        {
            // The API answers with a sheet or with null plus an optional summary that explains the
            // miss.
            var (sheet, summary) = await Api.GetInvoiceRunTimesheetAsync(RunId);
            if (sheet is null)
            {
                // A null sheet is reported as a failure, using the summary or a fallback sentence.
                _failure = summary ?? "The run's timesheet could not be read.";
                return;
            }
            // The lists are filled before _sheet is set, so the grids and tab counts never see a
            // sheet beside stale lists.
            _on = sheet.Shifts.Where(r => r.OnInvoice).ToList();
            _off = sheet.Shifts.Where(r => !r.OnInvoice).ToList();
            _sheet = sheet;
            // The tracker is told only about successful loads; failed ones skip this line.
            _freshnessSource?.Loaded();
        }
        catch (Exception ex)
        {
            // Any exception, including from the API call, becomes the inline error with its retry
            // button.
            _failure = ex.ToUserMessage();
        }
    }

    /// <summary>
    /// Header line under the title; before a sheet loads it describes what the page will show.
    /// </summary>
    private string Meta => _sheet is { } s
        ? InvoiceTimesheetWords.Meta(s)
        : "Every shift of the invoice's clients in its dates";

    /// <summary>
    /// Tabs are empty until a sheet loads. Counts use the N0 format, so they gain the current
    /// culture's thousands separators.
    /// </summary>
    private IReadOnlyList<DsTabBar.Tab> Tabs => _sheet is { } s
        ?
        [
            new(OnKey, "On the invoice", _on.Count.ToString("N0")),
            new(OffKey, "Not on the invoice", _off.Count.ToString("N0")),
            new(ClientsKey, "By client", s.Clients.Count.ToString("N0"))
        ]
        : [];
}
