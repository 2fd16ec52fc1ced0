/*
 * Renders how a service authorisation's allocation has been spent, week by week, as a Blazor
 * component whose markup is built by hand in BuildRenderTree. On each parameter set,
 * OnParametersSet turns the claims, plus a projection for the same authorisation, into a term of
 * weeks through SpendByWeekRules.Build, and the header, figures, chart, legend and Excel export
 * all read that term. Three fields hold the view state: _term (null while nothing is loaded),
 * _open (the week being looked at, or null for the whole term) and _running (running total instead
 * of per-week bars). Chart columns call Pick to open a week, the back button clears it, and grid
 * rows hand claims up through OnClaim.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.Services;
using Raldalio.Client.Funding;
using Raldalio.Core;
using System.Globalization;

namespace EvtaRel.UI.Funding;

/// <summary>
/// Spend by week for a service authorisation: how much of the allocation has been spent, week by
/// week, with the claims made for each week.
/// </summary>
public class SpendByWeekView : ComponentBase
{
    /// <summary>
    /// Left null until the parent supplies claims; OnParametersSet treats null as "not loaded yet"
    /// and clears the term, which shows the waiting line.
    /// </summary>
    [Parameter] public ServiceDocumentClaimsDto Claims { get; set; } = null!;

    /// <summary>The authorisation in words, for the export's file name and header.</summary>
    [Parameter] public string Label { get; set; }

    /// <summary>Why the claims could not be read, or null.</summary>
    [Parameter] public string? Failure { get; set; }
    /// <summary>
    /// The "Try again" button in the error panel is rendered only when the parent has bound this
    /// callback.
    /// </summary>
    [Parameter] public EventCallback OnRetry { get; set; }

    /// <summary>Fill the host's height.</summary>
    [Parameter] public bool Fill { get; set; }

    /// <summary>Open a claim, in the shared claim dialog.</summary>
    [Parameter] public EventCallback<ServiceClaimListDto> OnClaim { get; set; }

    /// <summary>The support projection, used only when it is for the same authorisation.</summary>
    [Parameter] public SupportProjectionDto? Projection { get; set; }

    /// <summary>
    /// The element chosen below is picked in order: an error if Failure is set, then the waiting
    /// line if there is no term, then the whole-term overview if no week is open, otherwise the
    /// open week with its claims.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "sbw");
        builder.AddAttribute(2, "aria-label", "Spend by week");
        // Blazor leaves out an attribute whose value is null, so data-fill appears only when Fill
        // is true; data-over and data-dim below rely on the same rule.
        builder.AddAttribute(3, "data-fill", Fill ? "1" : null);
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "sbw-head");
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "sbw-titles");
        builder.AddMarkupContent(8, "<h2 class=\"sbw-title\">Spend by week</h2>");
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "sbw-scope");
        // Before the term is built only the caller's label is shown; once it exists, Scope
        // combines the label with the term.
        builder.AddContent(11, _term is null ? Label : SpendByWeekRules.Scope(Label, _term));
        builder.CloseElement();
        builder.CloseElement();
        // The toggle and the export belong to the whole-term overview, so they are hidden while
        // loading and while a single week is open.
        if (_term is not null && _open is null)
        {
            builder.OpenComponent<DsSegment>(12);
            // The segment's "On" side is "Each week", so it is passed the negation of _running,
            // and OnChanged negates back: choosing "Running total" (v false) sets _running to
            // true.
            builder.AddComponentParameter(13, "On", (bool?)!_running);
            builder.AddComponentParameter(14, "OnChanged",
                EventCallback.Factory.Create<bool>(this, v => { _running = !v; }));
            builder.AddComponentParameter(15, "OnLabel", "Each week");
            builder.AddComponentParameter(16, "OffLabel", "Running total");
            builder.AddComponentParameter(17, "AriaLabel", "Show spend as");
            builder.AddComponentParameter(18, "Small", true);
            builder.CloseComponent();
            builder.OpenComponent<DsExcelButton>(19);
            builder.AddComponentParameter(20, "Label", "Spend by week");
            builder.AddComponentParameter(21, "FileName", "Spend by week " + Label);
            // Cast to Func<Task<byte[]>> so the delegate matches the button's parameter type; the
            // sheet is built only when the button asks for it.
            builder.AddComponentParameter(22, "Build", (Func<Task<byte[]>>)ExcelAsync);
            builder.AddComponentParameter(23, "Title",
                "Export the term week by week to Excel: spent, paid, not paid yet, the weekly share and the running totals");
            builder.CloseComponent();
        }
        builder.CloseElement();

        // Failure is checked before the term, so an error shows even when an earlier term is still
        // held.
        if (Failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(24);
            builder.AddComponentParameter(25, "Title", "The claims did not load");
            builder.AddComponentParameter(26, "Message", failure);
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(inner =>
            {
                // With no retry handler the error panel renders with no child content.
                if (OnRetry.HasDelegate)
                {
                    inner.OpenElement(28, "button");
                    inner.AddAttribute(29, "class", "pctl");
                    inner.AddAttribute(30, "type", "button");
                    inner.AddAttribute(31, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRetry.InvokeAsync()));
                    inner.AddContent(32, "Try again");
                    inner.CloseElement();
                }
            }));
            builder.CloseComponent();
        }
        else if (_term is null)
        {
            // Reached when there is no failure and no term, which is the case whenever Claims is
            // null.
            builder.AddMarkupContent(33,
                "<p class=\"sbw-wait\" aria-live=\"polite\">Reading the claims made against this service authorisation…</p>");
        }
        else if (_open is null)
        {
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "sbw-figs");
            // Each figure is a label, a value and a note; data-over marks a value flagged as over.
            foreach (var fig in SpendByWeekRules.Figures(_term))
            {
                // Sequence numbers are fixed per source position, and every loop pass reuses the
                // same ones, as Blazor's diffing expects.
                builder.OpenElement(36, "span");
                builder.AddAttribute(37, "class", "sbw-fig");
                builder.OpenElement(38, "span");
                builder.AddAttribute(39, "class", "sbw-fig-l");
                builder.AddContent(40, fig.Label);
                builder.CloseElement();
                builder.OpenElement(42, "span");
                builder.AddAttribute(43, "class", "sbw-fig-v");
                builder.AddAttribute(44, "data-over", fig.Over ? "1" : null);
                builder.AddContent(45, fig.Value);
                builder.CloseElement();
                builder.OpenElement(47, "span");
                builder.AddAttribute(48, "class", "sbw-fig-l");
                builder.AddContent(49, fig.Note);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "sbw-chart");
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "sbw-axis");
            builder.OpenElement(55, "span");
            // The top of the axis shows the same Top that Plot scales the bars against, so the
            // label matches the chart's highest gridline.
            builder.AddContent(56, FundingText.Money(Top));
            builder.CloseElement();
            builder.OpenElement(57, "span");
            // The caption follows the toggle: running mode plots a cumulative line, per-week mode
            // plots each week's spend.
            builder.AddContent(58, _running ? "added up since the term started" : "spent, by service week");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "sbw-plot");
            builder.AddContent(62, Plot(false));
            builder.CloseElement();
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "sbw-axis");
            builder.OpenElement(66, "span");
            builder.AddContent(67, Day(_term.Start));
            builder.CloseElement();
            builder.OpenElement(69, "span");
            builder.AddAttribute(70, "class", "sbw-now");
            // Once the term has ended there is no current week, so the middle label is left empty.
            builder.AddContent(71, _term.Ended ? "" : $"Week {_term.WeeksGone} · this week");
            builder.CloseElement();
            builder.OpenElement(73, "span");
            builder.AddContent(74, Day(_term.End));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "sbw-legend");
            // The legend mirrors what Plot draws in the chosen mode: line, allowance and budget
            // for running totals, or bar parts and the weekly share for each week.
            if (_running)
            {
                builder.AddMarkupContent(78, "<span><i class=\"sbw-sw\" data-k=\"line\"></i>Spent, added up</span>");
                builder.OpenElement(79, "span");
                builder.AddMarkupContent(80, "<i class=\"sbw-sw\" data-k=\"dash\"></i>Allowed so far, ");
                builder.AddContent(81, FundingText.Money(_term.Share));
                builder.AddContent(82, " a week");
                builder.CloseElement();
                builder.OpenElement(84, "span");
                builder.AddMarkupContent(85, "<i class=\"sbw-sw\" data-k=\"rule\"></i>Allocation to spend, ");
                builder.AddContent(86, FundingText.Money(_term.Budget));
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(87, "<span><i class=\"sbw-sw\" data-k=\"bar\"></i>Paid</span>");
                builder.AddMarkupContent(88, "<span><i class=\"sbw-sw\" data-k=\"pend\"></i>Claimed, not paid yet</span>");
                // The "Not claimed yet" swatch is listed only when the term carries a projected
                // amount to date, since without one Plot draws no projected parts.
                if (_term.ProjectedToDate > 0M)
                    builder.AddMarkupContent(89, "<span><i class=\"sbw-sw\" data-k=\"proj\"></i>Not claimed yet</span>");
                builder.AddMarkupContent(90, "<span><i class=\"sbw-sw\" data-k=\"over\"></i>More than the weekly share</span>");
                builder.OpenElement(91, "span");
                builder.AddMarkupContent(92, "<i class=\"sbw-sw\" data-k=\"dash\"></i>Weekly share, ");
                builder.AddContent(93, FundingText.Money(_term.Share));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(95, "<span class=\"sbw-hint\">Choose a week to see the claims made for it.</span>");
        }
        else
        {
            // A local copy, so the button handlers below capture this render's week rather than
            // reading _open later.
            var week = _open;
            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "class", "sbw-stripw");
            builder.OpenElement(98, "div");
            builder.AddAttribute(99, "class", "sbw-plot");
            builder.AddAttribute(100, "data-strip", "1");
            // The strip is the per-week chart with the open week highlighted and the others
            // dimmed; Top also switches to the per-week scale whenever a week is open.
            builder.AddContent(101, Plot(true));
            builder.CloseElement();
            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "sbw-axis");
            builder.OpenElement(105, "span");
            builder.AddContent(106, Day(_term.Start));
            builder.CloseElement();
            builder.OpenElement(107, "span");
            builder.AddContent(108, SpendByWeekRules.StripNote(_term));
            builder.CloseElement();
            builder.OpenElement(109, "span");
            builder.AddContent(110, Day(_term.End));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(112, "div");
            builder.AddAttribute(113, "class", "sbw-wk");
            builder.OpenElement(114, "button");
            builder.AddAttribute(115, "type", "button");
            builder.AddAttribute(116, "class", "sbw-btn sbw-back");
            builder.AddAttribute(117, "title", "Back to spend by week for the whole term");
            // Clearing _open returns to the overview; _running is kept, so the toggle comes back
            // as it was.
            builder.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseWeek));
            builder.AddMarkupContent(119, "← Spend by week");
            builder.CloseElement();
            builder.OpenElement(121, "span");
            builder.AddAttribute(122, "class", "sbw-titles");
            builder.OpenElement(123, "span");
            builder.AddAttribute(124, "class", "sbw-wk-t");
            builder.AddContent(125, SpendByWeekRules.WeekTitle(week));
            builder.CloseElement();
            builder.OpenElement(127, "span");
            builder.AddAttribute(128, "class", "sbw-scope");
            builder.AddContent(129, SpendByWeekRules.WeekSub(week, _term.Share));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(131, "span");
            builder.AddAttribute(132, "class", "sbw-wk-acts");
            builder.OpenElement(133, "button");
            builder.AddAttribute(134, "type", "button");
            builder.AddAttribute(135, "class", "sbw-btn");
            builder.AddAttribute(136, "title", "Previous week");
            // The first week has index 0, so "Previous" is disabled there; Pick also ignores
            // negative indices.
            builder.AddAttribute(137, "disabled", week.Index == 0);
            builder.AddAttribute(138, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Pick(week.Index - 1)));
            builder.AddMarkupContent(139, "‹ Previous");
            builder.CloseElement();
            builder.OpenElement(141, "button");
            builder.AddAttribute(142, "type", "button");
            builder.AddAttribute(143, "class", "sbw-btn");
            builder.AddAttribute(144, "title", "Next week");
            // Weeks after the last one that has started cannot be opened, so "Next" stops at
            // LastPickable.
            builder.AddAttribute(145, "disabled", week.Index >= LastPickable);
            builder.AddAttribute(146, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Pick(week.Index + 1)));
            builder.AddMarkupContent(147, "Next ›");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // ComingLine returns null when there is nothing coming for the week, and then the
            // paragraph is left out.
            var coming = SpendByWeekRules.ComingLine(week);
            if (coming is not null)
            {
                builder.OpenElement(148, "p");
                builder.AddAttribute(149, "class", "sbw-coming");
                builder.AddMarkupContent(150, "<i class=\"sbw-sw\" data-k=\"proj\"></i>");
                builder.OpenElement(151, "span");
                builder.AddContent(152, coming);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.OpenElement(153, "div");
            builder.AddAttribute(154, "class", "sbw-grid");
            builder.OpenComponent<DsDataGrid<ServiceClaimListDto>>(155);
            builder.AddComponentParameter(156, "StateKey", "funding.spendbyweek");
            // The column list is static and shared by every instance of the view; the cast matches
            // the grid's parameter type.
            builder.AddComponentParameter(157, "Columns", (IReadOnlyList<GridColumn<ServiceClaimListDto>>)_columns);
            // Only the open week's claims are listed, so totals and the empty state refer to that
            // week alone.
            builder.AddComponentParameter(158, "Rows", week.Claims);
            builder.AddComponentParameter(159, "Searchable", false);
            builder.AddComponentParameter(160, "InitialSort", _sort);
            // Rows are keyed by claim id, so the grid can match rows across re-renders.
            builder.AddComponentParameter(161, "RowKey", (Func<ServiceClaimListDto, object>)(c => c.Id));
            builder.AddComponentParameter(162, "OnRowClick",
                EventCallback.Factory.Create<ServiceClaimListDto>(this, OpenClaim));
            builder.AddComponentParameter(163, "TotalNote", "claims for this week");
            builder.AddComponentParameter(164, "EmptyTitle", "No claims for this week");
            builder.AddComponentParameter(165, "EmptyNote", "No claim was made for a service in these dates.");
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>Every week of the term, for Excel: spent, paid, not paid yet, not claimed yet, the
    /// weekly share and the running totals.</summary>
    private Task<byte[]> ExcelAsync()
    {
        // The export button is rendered only when _term is set, so the term is present whenever
        // this runs.
        var term = _term!;
        var share = term.Share;
        // The running line, working forward, so the chart and the sheet carry the same total.
        var running = new Dictionary<int, decimal>();
        decimal total = 0;
        // Weeks are walked in index order so each entry holds the sum of all weeks up to and
        // including it: spends of 100, 50 and 0 give 100, 150 and 150.
        foreach (var w in term.Weeks.OrderBy(w => w.Index))
            running[w.Index] = total += w.Spent;
        // Columns given total: false are per-row figures (share, overage, running totals) that
        // would mean nothing summed; the rest can carry a total row. "Over the share" compares
        // only Spent with the share: with a share of 200, spending 250 gives 50 and spending 180
        // gives 0. "Allowed so far" is share times weeks elapsed, so with a share of 200 the third
        // week (index 2) shows 600.
        var columns = new[]
        {
            XlsxSheet.Column<SpendWeek>("Week", w => w.Index + 1),
            XlsxSheet.Column<SpendWeek>("From", w => FundingText.Day(w.From)),
            XlsxSheet.Column<SpendWeek>("To", w => FundingText.Day(w.To)),
            XlsxSheet.Money<SpendWeek>("Spent", w => w.Spent),
            XlsxSheet.Money<SpendWeek>("Paid", w => w.Paid),
            XlsxSheet.Money<SpendWeek>("Claimed, not paid yet", w => w.NotPaid),
            XlsxSheet.Money<SpendWeek>("Not claimed yet", w => w.Projected),
            XlsxSheet.Money<SpendWeek>("Weekly share", _ => share, total: false),
            XlsxSheet.Money<SpendWeek>("Over the share", w => w.Spent > share ? w.Spent - share : 0M, total: false),
            XlsxSheet.Money<SpendWeek>("Spent, added up", w => running[w.Index], total: false),
            XlsxSheet.Money<SpendWeek>("Allowed so far", w => share * (w.Index + 1), total: false),
            XlsxSheet.Column<SpendWeek>("Week started", w => w.Reached ? "Yes" : "No"),
            XlsxSheet.Column<SpendWeek>("Claims", w => w.Claims.Count)
        };
        // The sheet's summary line is built from the same figures as the overview, each as label
        // then value, joined with " · ".
        var summary = string.Join(" · ", SpendByWeekRules.Figures(term).Select(f => $"{f.Label} {f.Value}"));
        // The workbook is built synchronously and wrapped in a completed task, and the rows are
        // sorted by index to match the running totals.
        return Task.FromResult(XlsxSheet.Build(
            $"Spend by week · {SpendByWeekRules.Scope(Label, term)}", summary, "Spend by week",
            columns, term.Weeks.OrderBy(w => w.Index).ToList()));
    }

    /// <summary>
    /// The term built from the current claims; null until claims arrive.
    /// </summary>
    private SpendTerm? _term;
    /// <summary>
    /// The service document id the current term was built for, used to tell a new authorisation
    /// from a refresh of the same one.
    /// </summary>
    private int? _termFor;
    /// <summary>
    /// The week being looked at, or null for the whole-term overview.
    /// </summary>
    private SpendWeek? _open;
    // The running total instead of each week on its own.
    private bool _running;

    /// <summary>
    /// Runs on every parameter set, including parent re-renders, so the term is rebuilt each time
    /// against today's date.
    /// </summary>
    protected override void OnParametersSet()
    {
        // With no claims, all view state is dropped so a later authorisation starts at the
        // overview.
        if (Claims is null)
        {
            _term = null; _open = null; _termFor = null;
            return;
        }
        // A week opened for one authorisation says nothing about another.
        if (_termFor != Claims.ServiceDocumentId)
        {
            // A new authorisation also goes back to per-week bars.
            _open = null;
            _running = false;
        }
        _termFor = Claims.ServiceDocumentId;
        // The projection is passed only when its service document id matches the claims; a
        // projection for a different authorisation is dropped.
        _term = SpendByWeekRules.Build(Claims, DateTime.Today,
            Projection?.ServiceDocumentId == Claims.ServiceDocumentId ? Projection : null);
        // Re-point an open week at the rebuilt term.
        if (_open is not null)
            _open = _term.Weeks[_open.Index];
    }

    // The last week the user may open: the last one that has started.
    private int LastPickable => _term?.Weeks.LastOrDefault(w => w.Reached)?.Index ?? 0;

    /// <summary>
    /// Every index passed in comes from a week button or from Previous and Next, and the guard
    /// drops anything outside 0 to LastPickable.
    /// </summary>
    private void Pick(int index)
    {
        if (_term is null || index < 0 || index > LastPickable)
            return;
        // The week is looked up by list position, which relies on the week at position i having
        // Index i; OnParametersSet relies on the same rule.
        _open = _term.Weeks[index];
    }

    private void CloseWeek() => _open = null;

    /// <summary>
    /// Rows that are corrections return a completed task without raising OnClaim.
    /// </summary>
    private Task OpenClaim(ServiceClaimListDto claim)
    {
        // A correction is listed but opens nothing.
        if (claim.CorrectionAdjustmentId is not null)
            return Task.CompletedTask;
        // Returns the parent's task, so a dialog opened by the parent can be awaited by the grid.
        return OnClaim.InvokeAsync(claim);
    }

    // The top of the chart, on a scale that starts at zero: each week against the weekly share, or
    // the running total against the budget, with some room above.
    private decimal Top
    {
        get
        {
            // Without a term, 1 is returned so that U in Plot never divides by zero.
            if (_term is null)
                return 1M;
            // The per-week scale is used whenever a week is open, as the strip is always per-week.
            // Per week, the scale is the larger of the share and the highest week including
            // projected, at least 1, plus 15%: a share of 200 and a highest week of 300 give 345.
            // In running mode it is the larger of budget and spend to date, at least 1, plus 6%.
            return !_running || _open is not null
                ? Math.Max(Math.Max(_term.Share, _term.Weeks.Max(w => w.WithProjected)), 1M) * 1.15M
                : Math.Max(Math.Max(_term.Budget, _term.SpentToDate), 1M) * 1.06M;
        }
    }

    /// <summary>
    /// Up to three decimals with a full stop as separator, whatever the user's culture, so SVG
    /// coordinates always parse: 12.34567 becomes "12.346".
    /// </summary>
    private static string N(double v) => v.ToString("0.###", CultureInfo.InvariantCulture);

    // The chart, in a 100-unit high grid scaled to fill its card. Bar heights run up from the bottom.
    private RenderFragment Plot(bool strip) => builder =>
    {
        // Plot is called only from branches where _term is set.
        var term = _term!;
        // The strip always shows bars; the running line appears only in the overview with the
        // toggle on.
        var perWeek = !_running || strip;
        // Ten grid units a week: a sliver either side for the bars to stand clear of one another.
        int width = term.TermWeeks * 10;
        // Maps an amount to an SVG y value: 0 sits at the bottom (100) and Top at the top (0).
        // With Top 345, an amount of 200 gives 100 − 57.97 = 42.03.
        double U(decimal v) => 100 - (double)v / (double)Top * 100;
        builder.OpenElement(0, "svg");
        builder.AddAttribute(1, "class", "sbw-svg");
        // The view box is ten units per week by 100 high, and preserveAspectRatio none stretches
        // it to the card in both directions.
        builder.AddAttribute(2, "viewBox", $"0 0 {width} 100");
        builder.AddAttribute(3, "preserveAspectRatio", "none");
        builder.AddAttribute(4, "role", "img");
        builder.AddAttribute(5, "aria-label",
            (perWeek ? "Spend each week" : "Running total of spend") +
            $", {FundingText.Money(term.SpentToDate)} over {term.WeeksGone} weeks");
        // The highlight under the open week, behind the bars.
        if (strip && _open is not null)
        {
            builder.OpenElement(6, "rect");
            // The highlight covers the open week's whole ten-unit column from top to bottom.
            builder.AddAttribute(7, "x", _open.Index * 10);
            builder.AddAttribute(8, "width", 10);
            builder.AddAttribute(9, "y", 0);
            builder.AddAttribute(10, "height", 100);
            builder.AddAttribute(11, "class", "sbw-sel");
            builder.CloseElement();
        }
        if (perWeek)
        {
            // Each week: the paid part solid, what is claimed but not paid yet fainter on top of
            // it, and what is not claimed yet on top of that.
            foreach (var w in term.Weeks)
            {
                // A week that has not started gets a thin two-unit stub at the bottom, so the
                // term's length stays visible.
                if (!w.Reached)
                {
                    builder.OpenElement(30, "rect");
                    // 1.6 + 6.8 + 1.6 fills the ten-unit column, centring each bar with an equal
                    // gap on each side.
                    builder.AddAttribute(31, "x", N(w.Index * 10 + 1.6));
                    builder.AddAttribute(32, "width", "6.8");
                    builder.AddAttribute(33, "y", 98);
                    builder.AddAttribute(34, "height", 2);
                    builder.AddAttribute(35, "class", "sbw-base");
                    builder.CloseElement();
                    continue;
                }
                // The over flag counts projected spend too, so a week can be marked over before
                // everything has been claimed.
                var over = w.WithProjected > term.Share ? "1" : null;
                // In the strip, every week but the open one is dimmed.
                var dim = strip && _open?.Index != w.Index ? "1" : null;
                // Negative amounts are clamped to zero before scaling, so no bar rises below the
                // baseline; a larger amount gives a smaller y.
                double paid = U(Math.Max(0M, w.Paid)), spent = U(Math.Max(0M, w.Spent));
                // The paid part runs from its top down to the baseline at y 100.
                builder.OpenElement(36, "rect");
                builder.AddAttribute(37, "x", N(w.Index * 10 + 1.6));
                builder.AddAttribute(38, "width", "6.8");
                builder.AddAttribute(39, "y", N(paid));
                builder.AddAttribute(40, "height", N(100 - paid));
                builder.AddAttribute(41, "class", "sbw-bar");
                builder.AddAttribute(42, "data-over", over);
                builder.AddAttribute(43, "data-dim", dim);
                builder.CloseElement();
                // The pending part fills the gap between paid and spent, so it is drawn only when
                // something is unpaid and spent stands higher than paid (its y is smaller).
                if (w.NotPaid > 0 && paid > spent)
                {
                    builder.OpenElement(44, "rect");
                    builder.AddAttribute(45, "x", N(w.Index * 10 + 1.6));
                    builder.AddAttribute(46, "width", "6.8");
                    builder.AddAttribute(47, "y", N(spent));
                    builder.AddAttribute(48, "height", N(paid - spent));
                    builder.AddAttribute(49, "class", "sbw-bar");
                    builder.AddAttribute(50, "data-pend", "1");
                    builder.AddAttribute(51, "data-over", over);
                    builder.AddAttribute(52, "data-dim", dim);
                    builder.CloseElement();
                }
                if (w.Projected > 0)
                {
                    // The projected part sits on top of the spent bar, from the projected total up
                    // to it.
                    double proj = U(Math.Max(0M, w.WithProjected));
                    builder.OpenElement(53, "rect");
                    builder.AddAttribute(54, "x", N(w.Index * 10 + 1.6));
                    builder.AddAttribute(55, "width", "6.8");
                    builder.AddAttribute(56, "y", N(proj));
                    // At least half a unit high, so a small projected amount is still visible.
                    builder.AddAttribute(57, "height", N(Math.Max(0.5, spent - proj)));
                    builder.AddAttribute(58, "class", "sbw-bar");
                    builder.AddAttribute(59, "data-proj", "1");
                    builder.AddAttribute(60, "data-over", over);
                    builder.AddAttribute(61, "data-dim", dim);
                    builder.CloseElement();
                }
            }
            // The weekly share, straight across.
            builder.OpenElement(62, "line");
            // The share line spans the whole term at the share's height on the chart's scale.
            builder.AddAttribute(63, "x1", 0);
            builder.AddAttribute(64, "x2", width);
            builder.AddAttribute(65, "y1", N(U(term.Share)));
            builder.AddAttribute(66, "y2", N(U(term.Share)));
            builder.AddAttribute(67, "class", "sbw-share");
            builder.AddAttribute(68, "data-strip", strip ? "1" : null);
            builder.CloseElement();
        }
        else
        {
            // The running total: what has been claimed so far, added up, filled under the line so
            // the spend reads as a quantity.
            decimal run = 0;
            // The outline starts at the bottom left, so the filled area begins at zero.
            var points = new List<string> { "0,100" };
            foreach (var w in term.Weeks.Where(w => w.Reached))
            {
                // The total builds up over started weeks only; weeks not yet reached add no
                // points.
                run += w.Spent;
                // Each point sits at the right edge of its week's column, at the total so far:
                // with Top 1060, a total of 530 after week 3 gives the point 30,50.
                points.Add(N((w.Index + 1) * 10) + "," + N(U(run)));
            }
            // The polygon closes down to the baseline at the last started week's right edge, which
            // meets the last point when the started weeks are the first ones.
            int reached = term.Weeks.Count(w => w.Reached);
            builder.OpenElement(69, "polygon");
            // Points plus the closing corner make the filled area; the polyline below reuses the
            // same points without the corners, so the line traces only the top edge.
            builder.AddAttribute(70, "points", string.Join(" ", points) + " " + N(reached * 10) + ",100");
            builder.AddAttribute(71, "class", "sbw-area");
            builder.CloseElement();
            builder.OpenElement(72, "polyline");
            builder.AddAttribute(73, "points", string.Join(" ", points));
            builder.AddAttribute(74, "class", "sbw-run");
            builder.CloseElement();
            // What the share allows so far, rising from nothing to the budget at the end of the
            // term, then the budget straight across.
            builder.OpenElement(75, "line");
            // The allowance line starts at zero at the left edge.
            builder.AddAttribute(76, "x1", 0);
            builder.AddAttribute(77, "y1", 100);
            builder.AddAttribute(78, "x2", width);
            // ...and ends at the budget's height at the right edge, so at any week it shows share
            // times weeks gone when the budget equals share times term weeks.
            builder.AddAttribute(79, "y2", N(U(term.Budget)));
            builder.AddAttribute(80, "class", "sbw-share");
            builder.CloseElement();
            // The budget is drawn straight across, as a ceiling for the running line.
            builder.OpenElement(81, "line");
            builder.AddAttribute(82, "x1", 0);
            builder.AddAttribute(83, "x2", width);
            builder.AddAttribute(84, "y1", N(U(term.Budget)));
            builder.AddAttribute(85, "y2", N(U(term.Budget)));
            builder.AddAttribute(86, "class", "sbw-budget");
            builder.CloseElement();
        }
        // The today line is left out once the term has ended, and before the first week has
        // passed.
        if (!term.Ended && term.WeeksGone > 0)
        {
            builder.OpenElement(87, "line");
            builder.AddAttribute(88, "x1", term.WeeksGone * 10);
            builder.AddAttribute(89, "x2", term.WeeksGone * 10);
            builder.AddAttribute(90, "y1", 0);
            builder.AddAttribute(91, "y2", 100);
            builder.AddAttribute(92, "class", "sbw-today");
            builder.CloseElement();
        }
        builder.CloseElement();
        // The openers, one per week that has started, each spanning its own column.
        builder.OpenElement(93, "div");
        // The buttons sit in a separate layer over the SVG, one per column in week order, so each
        // click target lines up with its bar.
        builder.AddAttribute(94, "class", "sbw-cols");
        foreach (var w in term.Weeks)
        {
            // Weeks not yet started keep their slot as a hidden, empty placeholder so later
            // columns stay in place, but they cannot be opened.
            if (!w.Reached)
            {
                builder.AddMarkupContent(95, "<span class=\"sbw-col\" aria-hidden=\"true\"></span>");
                continue;
            }
            // A local copy of the loop variable for the click handler below.
            var week = w;
            builder.OpenElement(96, "button");
            builder.AddAttribute(97, "type", "button");
            builder.AddAttribute(98, "class", "sbw-col");
            builder.AddAttribute(99, "title", SpendByWeekRules.BarTitle(w, term.Share));
            builder.AddAttribute(100, "aria-label", SpendByWeekRules.BarTitle(w, term.Share));
            // aria-pressed marks the open week's column, which only happens in the strip.
            builder.AddAttribute(101, "aria-pressed", _open?.Index == w.Index ? "true" : "false");
            // Clicking a column goes through Pick, which checks the week is in range before
            // opening it.
            builder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Pick(week.Index)));
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    /// <summary>
    /// Day number without a leading zero, abbreviated month and four-digit year, in the culture
    /// given by NzCulture.Nz.
    /// </summary>
    private static string Day(DateTime d) => d.ToString("d MMM yyyy", NzCulture.Nz);

    /// <summary>
    /// The claim grid starts sorted by the service-dates column.
    /// </summary>
    private static readonly GridSort _sort = new("service", false);

    /// <summary>
    /// Service dates sort by claim start date; purpose, payee and status can be filtered and
    /// grouped; the amount column shows and sums the amount excluding GST in cents format; a
    /// missing payee shows as "No payee recorded" and a missing reference as the claim id after a
    /// hash.
    /// </summary>
    private static readonly List<GridColumn<ServiceClaimListDto>> _columns =
    [
        new() { Key = "service", Label = "Service dates", Width = "minmax(160px,1.2fr)",
            Value = SpendByWeekRules.ServiceDates, SortValue = c => c.ClaimStartDate,
            SortLabels = ("earliest first", "latest first"), Noun = "service date", Groupable = false },
        new() { Key = "purpose", FilterSection = "Money", Label = "Purpose", Width = "minmax(120px,1fr)",
            Value = c => c.PurposeDisplay, Filter = true, Groupable = true, Noun = "purpose" },
        new() { Key = "payee", FilterSection = "Who", Label = "Payee", Width = "minmax(150px,1.2fr)",
            Value = c => c.PayeeName ?? "No payee recorded", Filter = true, Groupable = true,
            Noun = "payee" },
        new() { Key = "status", FilterSection = "Status", Label = "Status", Width = "110px",
            Value = c => c.StatusDisplay, Filter = true, Groupable = true, Noun = "status" },
        new() { Key = "amount", Label = "Amount", Width = "110px", Align = "end", Mono = true,
            Value = c => FundingText.Cents(c.AmountExcludingGst),
            SortValue = c => c.AmountExcludingGst,
            Sum = true, SumValue = c => c.AmountExcludingGst, SumFormat = FundingText.Cents,
            SumLabel = "spent", Noun = "amount", Groupable = false },
        new() { Key = "claim", Label = "Claim", Width = "185px", Mono = true, Tone = "muted",
            Value = c => c.Reference ?? $"#{c.Id}", Sub = SpendByWeekRules.PaidLine, Noun = "claim",
            Groupable = false },
        GridColumn<ServiceClaimListDto>.RecordId(c => c.Id)
    ];
}
