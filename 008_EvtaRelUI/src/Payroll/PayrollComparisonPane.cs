/*
 * Shows paid hours and other pay figures for one fortnight beside the fortnight before it, one
 * grid row per staff member, with a drawer for the clicked row. The Start parameter, a pick from
 * the fortnight menu, the Try again button and the freshness pill all lead to LoadAsync. LoadAsync
 * reads through the API client inside KeptLoad, keyed per fortnight. A counter of reads lets only
 * the newest response change the shown data, the open row, the failure text or the hidden state.
 * Column definitions are built once and read each row as the grid hands it over.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Client;
using Raldalio.Core;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Payroll;

/// <summary>
/// Two fortnights' worth of paid hours, laid side by side per staff member,
/// with what explains each difference.
///
/// <para>The open row is found again in each response by staff id, so a
/// refresh from the hub's freshness pill keeps it open. A change of
/// fortnight closes it.</para>
///
/// <para>Without payroll access the server answers 403 and the body here is
/// hidden.</para>
/// </summary>
public class PayrollComparisonPane : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;

    /// <summary>
    /// The hub's freshness tracker. The pane registers with it so the pill
    /// can refresh the figures.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    private KeptLoad? _kept;

    /// <summary>
    /// Built on first use from the injected provider and reused for every later load of this pane.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    /// <summary>
    /// The fortnight to compare with the one before it.
    /// </summary>
    [Parameter] public DateTime? Start { get; set; }

    /// <summary>
    /// Starts set so the first render shows the grid loading; a finished read clears it and the
    /// next LoadAsync sets it again.
    /// </summary>
    private EvtaRel.UI.Components.GridLoading? _loading =
        new EvtaRel.UI.Components.GridLoading("Reading both fortnights' pay lines");

    /// <summary>
    /// One list for the pane's lifetime; every Value, Sub and Sort lambda reads only the row passed
    /// in, so new data needs no new columns.
    /// </summary>
    private readonly IReadOnlyList<GridColumn<PayComparisonRowDto>> _columns =
    [
        new()
        {
            // The staff member's name, with the code beneath it.
            Key = "name", FilterSection = "Who", Label = "Staff member",
            Width = "minmax(180px,1fr)", Noun = "staff member",
            Value = r => r.Name, Sub = r => r.Code,
        },
        new()
        {
            Key = "this", Label = "This fortnight", Width = "112px", Align = "end",
            Mono = true, Noun = "paid hours this fortnight",
            Value = r => PayComparisonWords.Hours(r.This.Hours),
            Sub = r => PayComparisonWords.Lines(r.This.Lines),
            SortValue = r => r.This.Hours,
            SortLabels = ("least first", "most first"),
            Sum = true, SumValue = r => (decimal)r.This.Hours,
            SumFormat = h => PayComparisonWords.Hours((double)h), SumLabel = "this fortnight",
        },
        new()
        {
            Key = "last", Label = "Last fortnight", Width = "112px", Align = "end",
            Mono = true, Noun = "paid hours last fortnight",
            Value = r => PayComparisonWords.Hours(r.Last.Hours),
            Sub = r => PayComparisonWords.Lines(r.Last.Lines),
            SortValue = r => r.Last.Hours,
            SortLabels = ("least first", "most first"),
            Sum = true, SumValue = r => (decimal)r.Last.Hours,
            SumFormat = h => PayComparisonWords.Hours((double)h), SumLabel = "last fortnight",
        },
        new()
        {
            Key = "difference", Label = "Difference", Width = "104px", Align = "end",
            Mono = true, Noun = "difference in paid hours",
            Value = r => PayComparisonWords.SignedHours(r.HoursDifference),
            SortValue = r => Math.Abs(r.HoursDifference),
            SortLabels = ("smallest difference first", "largest difference first"),
            Sum = true, SumValue = r => (decimal)r.HoursDifference,
            SumFormat = h => PayComparisonWords.SignedHours((double)h), SumLabel = "difference",
        },
        new()
        {
            Key = "change", Label = "Change", Width = "104px", Align = "end",
            Mono = true, Noun = "change in hours",
            Value = r => PayComparisonWords.Percent(r.HoursPercent),
            Sub = r => r.HoursPercent is null && r.This.Hours > 0 ? "none last fortnight" : null,
            Render = r =>
            {
                // FlagTone gives no tone for an unflagged row, and the plain span branch is
                // chosen.
                var tone = PayComparisonWords.FlagTone(r.Flag);
                return tone is null
                    // No colour to carry: a plain figure must not render a
                    // filled dot, or a quiet change reads as a flagged one.
                    ? (RenderFragment)(b => { b.OpenElement(52, "span"); b.AddContent(53, PayComparisonWords.Percent(r.HoursPercent)); b.CloseElement(); })
                    : b => { b.OpenComponent<DsStatusDot>(48); b.AddComponentParameter(49, nameof(DsStatusDot.Tone), tone); b.AddComponentParameter(50, nameof(DsStatusDot.Label), PayComparisonWords.Percent(r.HoursPercent)); b.CloseComponent(); b.AddMarkupContent(51, "\r\n"); };
            },
            SortValue = r => Math.Abs(r.HoursPercent ?? double.MaxValue),
            SortLabels = ("smallest change first", "largest change first"),
        },
        new()
        {
            Key = "band", FilterSection = "What", Label = "Size of the change", FilterOnly = true, Filter = true,
            Noun = "size of the change", Value = PayComparisonWords.Band,
        },
        Pair("km", "Km", "km", "100px", f => f.Km, PayComparisonWords.Km, f => (decimal)f.Km),
        Pair("reimbursements", "Reimbursements", "reimbursements", "124px",
            f => (double)f.Reimbursements, v => PayComparisonWords.Money((decimal)v), f => f.Reimbursements),
        Pair("leave", "Leave", "leave hours", "96px", f => f.LeaveHours, PayComparisonWords.Hours, null),
        Pair("unpaid", "Unpaid leave", "unpaid leave hours", "104px",
            f => f.UnpaidHours, PayComparisonWords.Hours, null),
        Pair("holidays", "Holidays worked", "public holiday hours worked", "112px",
            f => f.HolidayHours, PayComparisonWords.Hours, null),
        Pair("cashouts", "Cash-outs", "cash-outs", "92px", f => f.CashOuts, v => v.ToString("0", NzCulture.Nz), null),
        new()
        {
            Key = "pay", Label = "Estimated pay", Width = "104px", Align = "end",
            // Raldalio holds no rates, so there is nothing to estimate with.
            // Greyed, and not exported: a dash in a spreadsheet reads as a
            // calculated zero.
            Sortable = false, Export = false, Tone = "muted",
            Noun = "estimated pay", Value = _ => "—",
        },
        new()
        {
            Key = "why", FilterSection = "What", Label = "Why it differs",
            Width = "minmax(200px,1.2fr)", Filter = true, Groupable = true,
            Noun = "what explains it", Value = r => PayComparisonWords.Reasons(r.Reasons),
            Render = r => b =>
            {
                // Every dot for a row sits inside one pay-why span, so the reasons stay together
                // in the cell.
                b.OpenElement(54, "span");
                b.AddAttribute(55, "class", "pay-why");
                // A row with no reasons gets a single warn dot, so an unexplained difference
                // stands out against the neutral reason dots.
                if (r.Reasons.Count == 0)
                {
                    b.OpenComponent<DsStatusDot>(56);
                    b.AddComponentParameter(57, nameof(DsStatusDot.Tone), "warn");
                    b.AddComponentParameter(58, nameof(DsStatusDot.Label), "Nothing explains it");
                    b.CloseComponent();
                }
                else
                    foreach (var reason in r.Reasons)
                    {
                        b.OpenComponent<DsStatusDot>(59);
                        b.AddComponentParameter(60, nameof(DsStatusDot.Tone), "neutral");
                        b.AddComponentParameter(61, nameof(DsStatusDot.Label), PayComparisonWords.Reason(reason));
                        b.CloseComponent();
                    }

                b.CloseElement();
                // A space follows the closed span, after every dot.
                b.AddContent(62, " ");
            },
        },
    ];

    /// <summary>
    /// A figure on both fortnights: this fortnight's shown, last fortnight's
    /// beneath it when the two differ. A figure that is not in use in either
    /// fortnight is a dash rather than a column of zeroes. Only a figure with
    /// a total is summed.
    /// </summary>
    private static GridColumn<PayComparisonRowDto> Pair(string key, string label, string noun, string width,
        Func<PayFiguresDto, double> figure, Func<double, string> say, Func<PayFiguresDto, decimal>? total = null) =>
        new()
        {
            Key = key, Label = label, Width = width, Align = "end", Mono = true, Noun = noun,
            Value = r => figure(r.This) == 0 && figure(r.Last) == 0 ? "—" : say(figure(r.This)),
            Sub = r => figure(r.This) == figure(r.Last) ? null : "was " + say(figure(r.Last)),
            SortValue = r => figure(r.This),
            SortLabels = ("least first", "most first"),
            Sum = total is not null,
            SumValue = total is null ? null : r => total(r.This),
            SumFormat = total is null ? null : v => say((double)v),
            SumLabel = noun,
            SumParts = total is null ? null :
            [
                new(noun + " this fortnight", r => total(r.This)),
                new("last fortnight", r => total(r.Last)),
            ],
        };

    /// <summary>
    /// Set only by a 403 from the read. While set, the notice replaces the grid.
    /// </summary>
    private bool _hidden;
    /// <summary>
    /// The newest accepted response. A failed read leaves it in place, so the grid keeps the last
    /// figures next to the error.
    /// </summary>
    private PayComparisonDto? _data;
    /// <summary>
    /// The drawer's row. Each accepted response swaps it for the row with the same staff id, or for
    /// null when that staff member is no longer listed.
    /// </summary>
    private PayComparisonRowDto? _open;
    /// <summary>
    /// Cleared at the start of every load.
    /// </summary>
    private string? _failure;
    // The fortnight picked from the menu, kept apart from Start so a Start
    // parameter that arrives unchanged on a re-render does not undo a pick.
    private DateTime? _picked;
    /// <summary>
    /// False until the first OnParametersSetAsync, so that first call always passes its guards and
    /// loads.
    /// </summary>
    private bool _started;
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// The Start value last seen, compared by date on the next parameter set.
    /// </summary>
    private DateTime? _following;

    // Guards a slow response against writing a fortnight already replaced:
    // the menu can be picked again while an earlier read is still in flight.
    private int _reads;

    /// <summary>
    /// Largest absolute difference in hours first, so a drop of 8 hours ranks with a rise of 8.
    /// </summary>
    private static readonly GridSort _initialSort = new("difference", Descending: true);

    /// <summary>
    /// Empty before the first response, so the grid gets a list rather than null.
    /// </summary>
    private IReadOnlyList<PayComparisonRowDto> Rows => _data?.Rows ?? [];

    // Rows with nothing to explain them, over the staff compared.
    private static string ListedLine(PayComparisonDto d)
    {
        // With 40 rows, 120 staff compared and 5 rows without reasons, the line reads "40 of 120
        // staff differ · 5 with nothing to explain it".
        var silent = d.Rows.Count(r => r.Reasons.Count == 0);
        return $"{d.Rows.Count:N0} of {d.StaffCompared:N0} staff differ · {silent:N0} with nothing to explain it";
    }

    /// <summary>
    /// The menu offers the fortnights the server lists, each by its start date with the server's
    /// label.
    /// </summary>
    private static IReadOnlyList<DsMenuScope<DateTime>.ScopeItem> FortnightItems(PayComparisonDto d) =>
        d.Fortnights.Select(f => new DsMenuScope<DateTime>.ScopeItem(f.Start, f.Label)).ToList();

    /// <summary>
    /// Null while there is no failure, so the grid shows no error slot.
    /// </summary>
    private RenderFragment? FailureContent => _failure is null ? null : b =>
    {
        b.OpenComponent<DsStateInlineError>(39);
        b.AddComponentParameter(40, nameof(DsStateInlineError.Title), "The comparison did not load");
        b.AddComponentParameter(41, nameof(DsStateInlineError.Message), _failure);
        b.AddAttribute(42, nameof(DsStateInlineError.ChildContent), (RenderFragment)(inner =>
        {
            inner.OpenElement(43, "button");
            inner.AddAttribute(44, "class", "pctl");
            inner.AddAttribute(45, "type", "button");
            // Try again calls LoadAsync directly, which keeps _picked, so it retries the fortnight
            // last asked for.
            inner.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            inner.AddContent(47, "Try again");
            inner.CloseElement();
        }));
        b.CloseComponent();
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pay-pane");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "pay-step-pane");
        // A 403 replaces the whole grid, its menu included, with this notice.
        if (_hidden)
        {
            builder.OpenComponent<DsStateInlineError>(4);
            builder.AddComponentParameter(5, nameof(DsStateInlineError.Title), "The comparison is payroll's");
            builder.AddComponentParameter(6, nameof(DsStateInlineError.Message), "It shows to people who can view payroll.");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "pay-grid");
            builder.OpenComponent<DsDataGrid<PayComparisonRowDto>>(9);
            builder.AddComponentParameter(10, "StateKey", "payroll.comparison");
            builder.AddComponentParameter(11, "ExportRows",
                new GridExportOptions(PayrollShape.Pc3Name("Pay Comparison"), "Pay comparison", null));
            builder.AddComponentParameter(12, "Title", "Pay comparison");
            // No note until data arrives. After that, the count line and the words' summary are
            // joined by a dot.
            builder.AddComponentParameter(13, "TotalNote",
                _data is { } shown ? ListedLine(shown) + " · " + PayComparisonWords.Summary(shown) : null);
            builder.AddComponentParameter(14, "Columns", _columns);
            builder.AddComponentParameter(15, "Rows", Rows);
            // Rows are keyed by staff id, the same id that marks the selected row and re-finds the
            // open row after a reload.
            builder.AddComponentParameter(16, "RowKey", (Func<PayComparisonRowDto, object>)(r => r.StaffId));
            builder.AddComponentParameter(17, "SelectedKey", (object?)_open?.StaffId);
            builder.AddComponentParameter(18, "OnRowClick", EventCallback.Factory.Create<PayComparisonRowDto>(this, Open));
            builder.AddComponentParameter(19, "SearchPlaceholder", "Search a staff member");
            builder.AddComponentParameter(20, "InitialSort", _initialSort);
            builder.AddComponentParameter(21, "Loading", _loading);
            builder.AddComponentParameter(22, "Failure", FailureContent);
            builder.AddComponentParameter(23, "CountNoun", new GridCountNoun("staff member", "staff members"));
            builder.AddComponentParameter(24, "Note",
                "Hours are the lines that carry hours: work, leave and travel, never the phone allowance, mileage or a reimbursement. Each fortnight carries the reimbursements its own run paid, or will pay. A change of 20% or more either way is marked. Estimated pay is a dash: Raldalio holds no pay rates.");
            builder.AddComponentParameter(25, "EmptyTitle", "Nothing differs");
            builder.AddComponentParameter(26, "EmptyNote",
                "Every staff member's lines add up to the same in both fortnights, and nobody cashed out leave.");
            builder.AddAttribute(27, "Actions", (RenderFragment)(actions =>
            {
                // The menu appears only once a response lists at least one fortnight.
                if (_data is { } d && d.Fortnights is { Count: > 0 })
                {
                    actions.OpenComponent<DsMenuScope<DateTime>>(28);
                    actions.AddComponentParameter(29, "Items", FortnightItems(d));
                    // Its value is the fortnight the response holds, not _picked, so the menu
                    // shows what the server answered for.
                    actions.AddComponentParameter(30, "Value", d.This.Start);
                    actions.AddComponentParameter(31, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, PickAsync));
                    actions.AddComponentParameter(32, "Noun", "Fortnight");
                    actions.AddComponentParameter(33, "Glyph", "calendar");
                    actions.AddComponentParameter(34, "Title", "The fortnight to compare with the one before it");
                    actions.CloseComponent();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        // The drawer sits outside the pane's divs and appears only with both an open row and data.
        if (_open is { } row && _data is { } comparison)
        {
            builder.OpenComponent<PayrollComparisonDrawer>(35);
            builder.AddComponentParameter(36, "Row", row);
            builder.AddComponentParameter(37, "Comparison", comparison);
            // Closing only clears _open; the event callback then redraws without the drawer.
            builder.AddComponentParameter(38, "OnClose", EventCallback.Factory.Create(this, () => _open = null));
            builder.CloseComponent();
        }
    }

    protected override void OnInitialized()
    {
        // With no tracker cascaded nothing registers, and the later Loaded and Dispose calls do
        // nothing.
        if (_freshnessSource is null)
            _freshnessSource = Freshness?.Register(RefreshForPillAsync);
    }

    // Reloads only when Start names a different date, and not when it names
    // the fortnight already on screen.
    protected override async Task OnParametersSetAsync()
    {
        // Trace: first call, nothing started, so it loads. Later, Start unchanged by date returns
        // at once. Start moved to 3 March while the shown data already starts 3 March, say from a
        // menu pick, is recorded without a reload and keeps the pick. Any other date clears the
        // pick and loads.
        var was = _started ? _following?.Date : null;
        var now = Start?.Date;
        if (_started && was == now) return;

        var sameFortnight = _started && _data is not null && Start is { } start
                            && _data.This.Start.Date == start.Date;
        // Set before the awaited load, so a parameter set arriving during that load compares
        // against this Start.
        _started = true;
        _following = Start;
        if (sameFortnight) return;
        // A new Start from the parent wins over an earlier menu pick.
        _picked = null;
        await LoadAsync();
    }

    /// <summary>
    /// The pill's refresh: reloads and redraws, keeping the open row.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // The call comes from the tracker rather than a UI event, so the redraw is put on the
        // component's dispatcher through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Drops the pill registration.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    private async Task PickAsync(DateTime start)
    {
        // Stored before loading, since LoadAsync reads the fortnight from _picked first.
        _picked = start;
        _open = null;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Each call takes the next number. If fortnight A is read 1 and B is picked as read 2, A's
        // reply finds 1 ≠ 2 and is dropped in every handler below.
        var read = ++_reads;
        _failure = null;
        _loading ??= new EvtaRel.UI.Components.GridLoading("Reading both fortnights' pay lines");
        try
        {
            // A menu pick beats the parameter. With neither set, a null start is passed on to the
            // API and the key.
            var start = _picked ?? Start;
            // Kept per fortnight. A 403 means no payroll access, so the body
            // is hidden.
            await Kept.RunAsync(
                KeptScreens.Key("payroll.comparison", start),
                () => Api.GetPayComparisonAsync(start),
                data =>
                {
                    if (read != _reads) return;   // A fortnight was picked while this one read.
                    _data = data;
                    // Keeps the drawer open across a pill refresh by finding the same staff member
                    // in the new rows.
                    if (_open is { } open) _open = data.Rows.FirstOrDefault(r => r.StaffId == open.StaffId);
                    // Tells the pill that fresh figures are in.
                    _freshnessSource?.Loaded();
                },
                () =>
                {
                    // This last callback clears the loading state and redraws, again only for the
                    // newest read.
                    if (read != _reads) return;
                    _loading = null;
                    StateHasChanged();
                });
        }
        catch (Raldalio.Client.ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.Forbidden)
        {
            // No payroll access: the body is hidden instead of showing an error.
            if (read == _reads) _hidden = true;
        }
        catch (Exception ex)
        {
            // An API error shows its own message. Any other exception gets the fixed connection
            // text.
            if (read == _reads)
                _failure = ex is Raldalio.Client.ApiException api
                    ? api.Message
                    : "The server did not answer. Check the connection and try again.";
        }
        finally
        {
            // A superseded read leaves the loading state to the read that replaced it.
            if (read == _reads) _loading = null;
        }
    }

    /// <summary>
    /// Only sets the row. The event callback's redraw opens the drawer.
    /// </summary>
    private void Open(PayComparisonRowDto row) => _open = row;
}
