/*
 * Shows, in a drawer, the separate pay lines and leave cash-outs behind one person's row of the
 * payroll comparison, beside the totals that row already carries. Each time the row or the
 * compared fortnight changes, the component asks the API for that person's lines in both
 * fortnights. A running read counter makes sure only the newest answer, or the newest failure, is
 * kept. A cascading freshness tracker can trigger the same read again later. The render tree then
 * shows the reason line, followed by one of three things: the failure, a loading hint, or a table
 * per fortnight plus any cash-outs.
 */
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Application.DTOs.Users;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Client;
using Raldalio.Core.Payroll;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Payroll;

/// <summary>
/// The lines behind one line of Payroll ▸ Comparison.
/// </summary>
/// <remarks>
/// <para>
/// Two fortnights, each read on its own.
/// </para>
/// <para>
/// A summed number cannot say which of a person's lines moved. So the drawer reads the
/// person's lines in both fortnights itself, for the fortnight the page was compared
/// from, and shows them beside the totals.
/// </para>
/// </remarks>
public class PayrollComparisonDrawer : ComponentBase, IDisposable
{
    /// <summary>
    /// Registration with the cascading freshness tracker. It stays null when no tracker cascades,
    /// and then no background refresh ever happens.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// The answer of the last read that got through. It is cleared only when the row or the
    /// fortnight changes, so a refresh keeps the old lines on screen until the new ones arrive.
    /// </summary>
    private PayComparisonPersonDto? _person;
    /// <summary>
    /// Message of the newest failed read. The view shows it only while _person is null, so a failed
    /// refresh leaves the earlier lines showing.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Staff id and this fortnight's start of the last read asked for; OnParametersSetAsync
    /// compares against it so a re-render with the same row does not read again.
    /// </summary>
    private (int StaffId, DateTime Start)? _read;
    /// <summary>
    /// Counts the reads started. Each read remembers its own number and drops its result if a later
    /// read began before it finished.
    /// </summary>
    private int _reads;
    /// <summary>
    /// Whether line rows get an Open link to the visit; false until the permission check succeeds,
    /// and false if it fails.
    /// </summary>
    private bool _readsRoster;

    [Parameter]
    [EditorRequired]
    public PayComparisonRowDto Row { get; set; } = default!;

    [Parameter]
    [EditorRequired]
    public PayComparisonDto Comparison { get; set; } = default!;

    [Parameter]
    public EventCallback OnClose { get; set; }

    [CascadingParameter]
    public FreshnessTracker? Freshness { get; set; }

    [Inject]
    private IRaldalioApiClient Api { get; set; } = default!;

    // ---------------------------------------------------------- figures

    private string HeadLine =>
        PayComparisonWords.Hours(Row.This.Hours) + " this fortnight · "
        + PayComparisonWords.Hours(Row.Last.Hours) + " last · "
        + PayComparisonWords.SignedHours(Row.HoursDifference)
        + (Row.HoursPercent is { } pct ? $" ({PayComparisonWords.Percent(pct)})" : "");

    // Every reason is a claim with a sentence beside it. A difference none of the
    // lines explains names none of them: there is nothing here to invent a reason from.
    private string ReasonLine => Row.Reasons.Count != 0
        ? $"Why it differs: {PayComparisonWords.Reasons(Row.Reasons)}."
        : "Nothing explains this difference: no start or finish in either fortnight, no "
          + "change in holidays worked or leave, and no cash-out. Read the lines.";

    // ---------------------------------------------------------- life cycle

    /// <inheritdoc />
    protected override async Task OnInitializedAsync()
    {
        // The ??= keeps the registration to one even if initialisation runs its body again;
        // RefreshForPillAsync is what the tracker calls back.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);

        // A failed permission read is ignored on purpose: the drawer still works, just without
        // visit links.
        try
        {
            UserPermissionsDto permissions = await Api.GetCurrentUserPermissionsAsync();
            // Administrators see the links whatever their other permissions.
            _readsRoster = permissions.IsAdministrator || permissions.HasPermission("APPOINTMENTS_ROSTER_VIEW");
        }
        catch
        {
        }
    }

    /// <inheritdoc />
    protected override async Task OnParametersSetAsync()
    {
        (int, DateTime) key = (Row.StaffId, Comparison.This.Start);
        // The same person and the same fortnight mean the lines already held or being read are
        // still the right ones.
        if (_read == key)
        {
            return;
        }

        // The key is stored before the read, so a second parameter set arriving during this read
        // does not start another one.
        _read = key;
        // Clearing the old person here makes the view show the loading hint, not a different
        // person's lines.
        _person = null;
        await LoadAsync();
    }

    /// <inheritdoc />
    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// Called by the freshness tracker outside Blazor's own event handling, so nothing re-renders
    /// the drawer unless this method asks for it.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // InvokeAsync moves the re-render onto the renderer's dispatcher, since the tracker's
        // callback may come from elsewhere.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Shared by the first read, a parameter change, the freshness refresh and the Try again
    /// button. Each caller starts a fresh numbered read.
    /// </summary>
    private async Task LoadAsync()
    {
        // For example, reads 1 and 2 overlap and read 1 answers last: read is 1 but _reads is 2,
        // so read 1's answer is thrown away.
        int read = ++_reads;
        // Cleared at the start so that, after Try again, the view shows the loading hint while
        // waiting, not the old error.
        _failure = null;

        try
        {
            // The read is keyed by the fortnight the page compared from; the server returns both
            // that fortnight and the one before.
            PayComparisonPersonDto person = await Api.GetPayComparisonPersonAsync(Row.StaffId, Comparison.This.Start);
            if (read != _reads)
            {
                return;
            }

            // Set only by the newest read. Only a successful read marks the source as loaded with
            // the tracker.
            _person = person;
            _freshnessSource?.Loaded();
        }
        catch (Exception ex)
        {
            // A stale read's failure is dropped as well, so it cannot hide a newer read's success.
            if (read == _reads)
            {
                // Only an ApiException's own message is shown; any other exception becomes one
                // fixed sentence.
                _failure = ex is ApiException apiException ? apiException.Message : "The server did not answer.";
            }
        }
    }

    // ---------------------------------------------------------- view

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Sequence numbers are fixed constants tied to each place in the code, so Blazor's diff
        // can match elements between renders.
        __builder.OpenComponent<DsDrawer>(0);
        __builder.AddComponentParameter(1, "Open", true);
        __builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, OnClose));
        __builder.AddComponentParameter(3, "Kicker", "Payroll · comparison");
        __builder.AddComponentParameter(4, "Title", Row.Name);
        __builder.AddComponentParameter(5, "Subtitle", HeadLine);
        // Passed as the literal 1, as DsDrawer takes it.
        __builder.AddComponentParameter(6, "Wide", 1);
        __builder.AddComponentParameter(7, "ShowClose", true);
        __builder.AddComponentParameter(8, "HeadExtra", (RenderFragment)(head =>
        {
            head.OpenComponent<DsRecordId>(9);
            head.AddComponentParameter(10, "Kind", "Staff member");
            head.AddComponentParameter(11, "Id", (object)Row.StaffId);
            head.CloseComponent();
        }));
        __builder.AddComponentParameter(12, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(13, "p");
            content.AddAttribute(14, "class", "dnote");
            // A null attribute value is left out of the markup, so only a row with no reasons gets
            // the warn tone.
            content.AddAttribute(15, "data-tone", Row.Reasons.Count == 0 ? "warn" : null);
            content.AddContent(16, ReasonLine);
            content.CloseElement();

            // Failed. The comparison beneath still stands; this says why these lines did
            // not come, rather than leaving a blank under it.
            if (_failure is { } failure && _person is null)
            {
                // Returning here ends just this content fragment; the reason line above has
                // already been written.
                content.OpenElement(17, "span");
                content.AddAttribute(18, "class", "dbad");
                content.AddContent(19, "The lines did not load. ");
                content.AddContent(20, failure);
                content.AddContent(21, " ");
                content.OpenElement(22, "button");
                content.AddAttribute(23, "type", "button");
                content.AddAttribute(24, "class", "ilink");
                // Retries the same person and fortnight. Because the callback targets this
                // component, Blazor re-renders it when the retry yields and again when it ends.
                content.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                content.AddContent(26, "Try again");
                content.CloseElement();
                content.CloseElement();
                return;
            }

            // No failure and no person means a read is still running.
            if (_person is not { } person)
            {
                content.AddMarkupContent(27, "<span class=\"dhint\" role=\"status\">Reading both fortnights' lines…</span>");
                return;
            }

            // Each call adds a RenderFragment as its own region, so the two fortnights can reuse
            // the same sequence numbers inside Fortnight.
            content.AddContent(28, Fortnight(person, true));
            content.AddContent(29, Fortnight(person, false));

            // With no cash-outs, the whole ledger block is left out, not shown empty.
            if (person.CashOuts.Count > 0)
            {
                content.AddMarkupContent(30, "<div class=\"dgroup\"><span>Cash-outs on the leave ledger</span>"
                    + "<span>The file never carries these: they are keyed into PaySauce by hand</span></div>");
                content.OpenElement(31, "div");
                content.AddAttribute(32, "class", "ovs");
                // Ordered by date, as the ledger is.
                content.OpenElement(33, "div");
                content.AddAttribute(34, "class", "ovs-list");
                content.AddAttribute(35, "role", "table");
                content.AddAttribute(36, "aria-label", "Cash-outs on the leave ledger, oldest first");
                content.OpenElement(37, "div");
                content.AddAttribute(38, "class", "ovs-head");
                content.AddAttribute(39, "role", "row");
                content.AddMarkupContent(40, "<span role=\"columnheader\">Cash-outs, oldest first</span>");
                content.OpenElement(41, "span");
                content.AddAttribute(42, "class", "ovs-total");
                content.AddContent(43, PayComparisonWords.CashOuts(person.CashOuts.Count));
                content.CloseElement();
                content.CloseElement();
                content.AddMarkupContent(45, "<div class=\"ovs-row ovs-cols\" data-cols=\"4\" role=\"row\" aria-hidden=\"true\">"
                    + "<span>When</span><span>What</span><span>Entitled</span><span class=\"ovs-amt\">Accrued</span></div>");

                // Rows appear in the order the server returned them; nothing here sorts them.
                foreach (PayComparisonCashOutDto cashOut in person.CashOuts)
                {
                    // Units belong to the kind, named beside each figure.
                    content.OpenElement(46, "div");
                    content.AddAttribute(47, "class", "ovs-row");
                    content.AddAttribute(48, "data-cols", "4");
                    content.AddAttribute(49, "role", "row");

                    content.OpenElement(50, "span");
                    content.AddAttribute(51, "role", "cell");
                    content.AddAttribute(52, "class", "ovs-lt");
                    content.OpenElement(53, "b");
                    content.AddContent(54, PayComparisonWords.Day(cashOut.Date));
                    content.CloseElement();
                    content.OpenElement(56, "span");
                    content.AddContent(57, cashOut.ThisFortnight ? "This fortnight" : "Last fortnight");
                    content.CloseElement();
                    content.CloseElement();

                    content.OpenElement(59, "span");
                    content.AddAttribute(60, "role", "cell");
                    content.AddAttribute(61, "class", "ovs-lt");
                    content.OpenElement(62, "b");
                    content.AddContent(63, LeaveBalanceView.NameOf(cashOut.Type));
                    content.CloseElement();
                    content.OpenElement(65, "span");
                    // A blank description still fills the cell, so the four columns stay aligned.
                    content.AddContent(66, cashOut.Description.Length > 0
                        ? cashOut.Description
                        : "No description");
                    content.CloseElement();
                    content.CloseElement();

                    content.OpenElement(68, "span");
                    content.AddAttribute(69, "role", "cell");
                    content.AddAttribute(70, "class", "ovs-lt ovs-amt");
                    content.OpenElement(71, "b");
                    // Change prints a plus for gains, a minus sign for losses and a bare 0 for
                    // none: 2.5 becomes "+" followed by the formatted 2.5.
                    content.AddContent(72, Change(cashOut.EarnedAdjustment));
                    content.CloseElement();
                    content.OpenElement(73, "span");
                    // The unit comes from the leave type, not the figure, so both amounts in a row
                    // share it.
                    content.AddContent(74, LeaveBalanceView.Units(cashOut.Type));
                    content.CloseElement();
                    content.CloseElement();

                    content.OpenElement(76, "span");
                    content.AddAttribute(77, "role", "cell");
                    content.AddAttribute(78, "class", "ovs-lt ovs-amt");
                    content.OpenElement(79, "b");
                    content.AddContent(80, Change(cashOut.AccruedAdjustment));
                    content.CloseElement();
                    content.OpenElement(81, "span");
                    content.AddContent(82, LeaveBalanceView.Units(cashOut.Type));
                    content.CloseElement();
                    content.CloseElement();

                    content.CloseElement();
                }

                content.CloseElement();
                content.CloseElement();
            }
        }));
        __builder.CloseComponent();
    }

    /// <summary>The lines of one fortnight, as the file carries them.</summary>
    private RenderFragment Fortnight(PayComparisonPersonDto person, bool thisFortnight) => __builder =>
    {
        // The date range comes from this drawer's own read, while the header totals come from the
        // comparison row the page passed in. The two are shown side by side and not reconciled
        // here.
        PayFortnightDto period = thisFortnight ? person.This : person.Last;
        PayFiguresDto figures = thisFortnight ? Row.This : Row.Last;
        // Where keeps the server's order, which the table's label calls the file's order.
        List<PayComparisonLineDto> lines = person.Lines.Where(l => l.ThisFortnight == thisFortnight).ToList();
        string name = thisFortnight ? "This fortnight" : "Last fortnight";

        __builder.OpenElement(83, "div");
        __builder.AddAttribute(84, "class", "dgroup");
        __builder.OpenElement(85, "span");
        __builder.AddContent(86, name);
        __builder.AddMarkupContent(87, " · ");
        __builder.AddContent(88, PayComparisonWords.Fortnight(period));
        __builder.CloseElement();
        __builder.OpenElement(90, "span");
        __builder.AddContent(91, PayComparisonWords.Hours(figures.Hours));
        __builder.AddMarkupContent(92, " · ");
        // This count is the row's figure; the table head below counts the lines actually read, so
        // the two can differ.
        __builder.AddContent(93, PayComparisonWords.Lines(figures.Lines));
        __builder.CloseElement();
        __builder.CloseElement();

        if (lines.Count == 0)
        {
            // An empty fortnight gets a sentence in place of a header-only table.
            __builder.AddMarkupContent(94, "<p class=\"dnote\">Nothing of theirs is in this fortnight's file.</p>");
            return;
        }

        // One row per pay line. A line on a known visit opens that visit on
        // Appointments for those who may read the roster.
        __builder.OpenElement(95, "div");
        __builder.AddAttribute(96, "class", "ovs");
        __builder.OpenElement(97, "div");
        __builder.AddAttribute(98, "class", "ovs-list");
        __builder.AddAttribute(99, "role", "table");
        __builder.AddAttribute(100, "aria-label", name + "'s lines, in the file's order");
        __builder.OpenElement(101, "div");
        __builder.AddAttribute(102, "class", "ovs-head");
        __builder.AddAttribute(103, "role", "row");
        __builder.OpenElement(104, "span");
        __builder.AddAttribute(105, "role", "columnheader");
        __builder.AddContent(106, name);
        __builder.AddContent(107, ", in the file's order");
        __builder.CloseElement();
        __builder.OpenElement(109, "span");
        __builder.AddAttribute(110, "class", "ovs-total");
        __builder.AddContent(111, PayComparisonWords.Lines(lines.Count));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(113, "<div class=\"ovs-row ovs-cols\" data-cols=\"4\" role=\"row\" aria-hidden=\"true\">"
            + "<span>When</span><span>Pay code</span><span>Amount</span><span>Kind</span></div>");

        foreach (PayComparisonLineDto line in lines)
        {
            // Blank parts are skipped, so What "Travel" with a blank Client gives "Travel". Both
            // blank gives an empty string and no detail span.
            string detail = string.Join(" · ", new[] { line.What, line.Client }
                .Where(w => !string.IsNullOrWhiteSpace(w)));

            __builder.OpenElement(114, "div");
            __builder.AddAttribute(115, "class", "ovs-row");
            __builder.AddAttribute(116, "data-cols", "4");
            __builder.AddAttribute(117, "role", "row");

            __builder.OpenElement(118, "span");
            __builder.AddAttribute(119, "role", "cell");
            __builder.AddAttribute(120, "class", "ovs-lt");
            __builder.OpenElement(121, "b");
            __builder.AddContent(122, PayComparisonWords.Day(line.Date));
            __builder.CloseElement();
            // Times may give nothing, and then the cell shows only the day.
            if (PayComparisonWords.Times(line) is { } times)
            {
                __builder.OpenElement(123, "span");
                __builder.AddContent(124, times);
                __builder.CloseElement();
            }
            __builder.CloseElement();

            __builder.OpenElement(126, "span");
            __builder.AddAttribute(127, "role", "cell");
            __builder.AddAttribute(128, "class", "ovs-lt");
            __builder.OpenElement(129, "b");
            // A blank or whitespace pay code is shown as words, not as an empty bold cell.
            __builder.AddContent(130, string.IsNullOrWhiteSpace(line.PayCode) ? "No pay code" : line.PayCode);
            __builder.CloseElement();
            if (detail.Length > 0)
            {
                __builder.OpenElement(131, "span");
                __builder.AddContent(132, detail);
                __builder.CloseElement();
            }
            __builder.CloseElement();

            __builder.OpenElement(134, "span");
            __builder.AddAttribute(135, "role", "cell");
            __builder.AddAttribute(136, "class", "ovs-lt ovs-amt");
            __builder.OpenElement(137, "b");
            __builder.AddContent(138, PayComparisonWords.LineTotal(line));
            __builder.CloseElement();
            // Bank hours print only when above zero; zero or negative leaves the cell with just
            // the total.
            if (line.BankHours > 0)
            {
                __builder.OpenElement(139, "span");
                __builder.AddContent(140, "bank ");
                __builder.AddContent(141, PayComparisonWords.Hours(line.BankHours));
                __builder.CloseElement();
            }
            __builder.CloseElement();

            __builder.OpenElement(143, "span");
            __builder.AddAttribute(144, "role", "cell");
            __builder.AddAttribute(145, "class", "ovs-lt");
            __builder.OpenElement(146, "span");
            __builder.AddContent(147, PayComparisonWords.LineKind(line));
            __builder.CloseElement();
            // A link needs both the roster permission and a non-empty visit key; lines without a
            // key get only their kind.
            if (_readsRoster && line.VisitKey is { Length: > 0 } key)
            {
                __builder.OpenElement(148, "a");
                __builder.AddAttribute(149, "class", "ovs-open");
                // Escaping keeps characters such as & or spaces in the key from breaking the query
                // string.
                __builder.AddAttribute(150, "href", "/appointments?visit=" + Uri.EscapeDataString(key));
                __builder.AddAttribute(151, "aria-label", "Open the visit on " + PayComparisonWords.Day(line.Date));
                __builder.AddContent(152, "Open");
                __builder.CloseElement();
            }
            __builder.CloseElement();

            __builder.CloseElement();
        }

        // These two closes end the list and the ovs wrapper that were opened before the loop.
        __builder.CloseElement();
        __builder.CloseElement();
    };

    /// <summary>
    /// A signed figure: +1,250 / 0 / −32. A zero adjustment prints "0".
    /// </summary>
    private static string Change(double value) =>
        value == 0 ? "0" : (value > 0 ? "+" : "−") + LeaveBalanceWords.Figure(Math.Abs(value));
}
