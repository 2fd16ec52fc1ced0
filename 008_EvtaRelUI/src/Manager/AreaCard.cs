/*
 * Renders one home-dashboard card as a Blazor component, from a figure that the injected reads
 * service returns for the current scope. OnParametersSetAsync reads again only when the scope or
 * Changed moves on, and it numbers each read so that only the latest result is stored.
 * BuildRenderTree picks a layout from the state it finds: a placeholder until a figure exists, a
 * chart or an in-card level for Wide cards with a chart, a row list for Large cards, and otherwise
 * a single figure. Presses on the card or on chart parts go through OpenAsync and PressedAsync.
 * These either read a level, shown in the card or handed to OnSide, or they navigate. The level
 * fields are shared between the reads and the render, and they decide whether a Wide card shows
 * its chart or its level.
 */
using Raldalio.Client;
using Raldalio.Core.Dashboards;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Manager;

/// <summary>One area card on the home dashboard. It reads its figure for the scope it
/// is given and shows it as a figure, a list of rows or a chart, depending on its size.</summary>
public class AreaCard : ComponentBase
{
    /// <summary>
    /// A Large card lists at most this many rows, and the rest are only counted. For example, 20
    /// rows show the first 12 and "8 more".
    /// </summary>
    private const int MaxRows = 12;

    /// <summary>The <see cref="Changed"/> value the current figure was read for.</summary>
    private int _readChanged;

    /// <summary>
    /// The in-card level and its read state. If any of _level, _levelReading or _levelProblem is
    /// set, a Wide chart card shows the level view instead of the chart.
    /// </summary>
    private AreaLevel? _level;
    /// <summary>
    /// The part whose level is open inside the card. It is kept so that a change of Changed for the
    /// same scope reads that level again.
    /// </summary>
    private string? _levelPart;
    private bool _levelReading;
    private string? _levelProblem;

    /// <summary>
    /// The scope of the last read. It is compared by team ids to decide whether the card has a new
    /// scope.
    /// </summary>
    private DashboardScope? _readFor;
    /// <summary>
    /// Rises by one for each read. A read stores its result only if its number is still the latest,
    /// so a slower earlier read cannot overwrite a newer one.
    /// </summary>
    private int _readNo;
    private bool _read;
    /// <summary>
    /// Stays null until a figure read succeeds, and is reset on a new scope. While it is null the
    /// placeholder shows _problem or the reading text.
    /// </summary>
    private AreaFigure? _figure;
    private string? _problem;

    /// <summary>
    /// Card.Id keys every read, and Card.Home is the address used when the figure gives none.
    /// </summary>
    [Parameter, EditorRequired] public DashboardCardDef Card { get; set; } = null!;
    [Parameter] public DashboardSize Size { get; set; }
    /// <summary>
    /// A quiet card never navigates or opens levels. Goes, Go and Levels each check this flag.
    /// </summary>
    [Parameter] public bool Quiet { get; set; }

    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>Reads the card's figure and the rows behind its parts.</summary>
    [Inject] private AreaCardReads Reads { get; set; } = null!;

    /// <summary>The scope the card is read for.</summary>
    [Parameter] public DashboardScope? Scope { get; set; }

    /// <summary>The gesture that presses the card.</summary>
    [Parameter] public DashboardPress? Press { get; set; }

    /// <summary>A part was pressed and its level is to be shown outside the card.</summary>
    [Parameter] public EventCallback<AreaLevel> OnSide { get; set; }

    /// <summary>A row of the level asks to shift by the given amount.</summary>
    [Parameter] public EventCallback<int> OnShift { get; set; }

    /// <summary>Changes when the card is to be read again for the same scope.</summary>
    [Parameter] public int Changed { get; set; }

    private string Title => Card.Title;

    /// <summary>
    /// The card is drawn as a clickable button only when it may navigate and has a home address.
    /// </summary>
    private bool Goes => !Quiet && Card.Home != null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Without a figure, whether the read is still running or it failed, only the title and a
        // status line are shown. _problem replaces the reading text once a read has failed.
        if (_figure is not { } figure)
        {
            builder.OpenElement(113, "div");
            builder.AddAttribute(114, "class", "dsb-fig");
            builder.AddAttribute(115, "data-quiet", "1");
            builder.OpenElement(116, "span");
            builder.AddAttribute(117, "class", "dsb-fig-l");
            builder.AddContent(118, Title);
            builder.CloseElement();
            builder.OpenElement(120, "span");
            builder.AddAttribute(121, "class", "dsb-fig-s");
            builder.AddContent(122, _problem ?? "Reading the figures");
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        // A Wide card whose figure has no chart does not match this branch or the Large one. It
        // ends up as a single figure.
        if (Size == DashboardSize.Wide && figure.Chart is { } chart)
        {
            // The level view also covers reading and failed states, so the back button stays
            // reachable until Back clears all three.
            if (_level != null || _levelReading || _levelProblem != null)
                BuildLevel(builder, figure);
            else
                BuildChart(builder, figure, chart);
            return;
        }

        if (Size == DashboardSize.Large)
        {
            BuildRows(builder, figure);
            return;
        }

        // A navigating figure is a button. Its click goes to OpenAsync, which may open a level
        // instead of navigating.
        if (Goes)
        {
            builder.OpenElement(102, "button");
            builder.AddAttribute(103, "type", "button");
            builder.AddAttribute(104, "class", "dsb-fig");
            builder.AddAttribute(105, "data-warn", figure.Warn ? "1" : null);
            builder.AddAttribute(106, "title", "Open " + Title);
            builder.AddAttribute(107, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAsync));
            builder.AddContent(108, Figure(figure));
            builder.CloseElement();
            return;
        }

        // A card that does not navigate is a plain div and has no click handler.
        builder.OpenElement(109, "div");
        builder.AddAttribute(110, "class", "dsb-fig");
        builder.AddAttribute(111, "data-warn", figure.Warn ? "1" : null);
        builder.AddContent(112, Figure(figure));
        builder.CloseElement();
    }

    /// <summary>
    /// Has three states: a read level, a failed read, or a read in progress. The last two show a
    /// back button above the error or loading placeholder.
    /// </summary>
    private void BuildLevel(RenderTreeBuilder builder, AreaFigure figure)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dsb-ac dsb-ch");
        builder.AddAttribute(2, "data-level", "1");
        builder.AddContent(3, Head(figure));
        if (_level is { } level)
        {
            builder.OpenComponent<AreaLevelView>(4);
            builder.AddComponentParameter(5, "Level", level);
            builder.AddComponentParameter(6, "OnBack", EventCallback.Factory.Create(this, Back));
            builder.AddComponentParameter(7, "OnRow", EventCallback.Factory.Create<AreaLevelRow>(this, Row));
            builder.AddComponentParameter(8, "OnScreen", EventCallback.Factory.Create<string>(this, Screen));
            // Parts pressed inside the level reach PressedAsync with no address. They open another
            // level when Levels allows it; otherwise Go(null) does nothing.
            builder.AddComponentParameter(9, "OnPart",
                EventCallback.Factory.Create<string>(this, (string p) => PressedAsync(p, null)));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "dsb-lv-top");
            builder.OpenComponent<DsButtonControl>(12);
            builder.AddComponentParameter(13, "Icon", "back");
            builder.AddComponentParameter(14, "Label", "Back to the chart");
            builder.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create(this, Back));
            builder.CloseComponent();
            builder.CloseElement();
            if (_levelProblem is { } problem)
            {
                builder.OpenComponent<DsStateInlineError>(16);
                builder.AddComponentParameter(17, "Title", "The rows behind it were not read");
                builder.AddComponentParameter(18, "Message", problem);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<DsStateLoading>(19);
                builder.AddComponentParameter(20, "Lines", 5);
                builder.AddComponentParameter(21, "Label", "Reading what is behind it");
                builder.CloseComponent();
            }
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Lays out a side column (the big figure and the whole-bar with its legend) next to a main
    /// column (heading, then columns or bars, then a note).
    /// </summary>
    private void BuildChart(RenderTreeBuilder builder, AreaFigure figure, AreaChart chart)
    {
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "dsb-ac dsb-ch");
        builder.AddAttribute(24, "data-warn", figure.Warn ? "1" : null);
        builder.AddContent(25, Head(figure));
        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "dsb-ch-b");

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "dsb-ch-side");
        if (chart.Big is { } big)
        {
            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "class", "dsb-ch-big");
            builder.AddContent(33, big);
            builder.CloseElement();
            builder.OpenElement(35, "span");
            builder.AddAttribute(36, "class", "dsb-ch-word");
            builder.AddContent(37, chart.BigWord);
            builder.CloseElement();
        }
        if (chart.Whole is { } whole)
        {
            builder.OpenComponent<DsChartBars>(38);
            // The single whole bar is wrapped in a one-element array, because the bars component
            // takes a list.
            builder.AddComponentParameter(39, "Bars", (IReadOnlyList<DsChartBar>)new[] { whole });
            builder.AddComponentParameter(40, "Keys", chart.WholeKeys);
            builder.AddComponentParameter(41, "Label", chart.BigWord ?? Title);
            builder.AddComponentParameter(42, "Legend", true);
            builder.AddComponentParameter(43, "LegendCounts", chart.WholeCounts);
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "dsb-ch-main");
        if (chart.Heading is { } heading)
        {
            builder.OpenElement(47, "span");
            builder.AddAttribute(48, "class", "dsb-ch-h");
            builder.AddContent(49, heading);
            builder.CloseElement();
        }
        // Columns win when there are any. The bars are drawn only when the chart has no columns.
        if (chart.Columns.Count > 0)
        {
            builder.OpenComponent<DsChartColumns>(50);
            builder.AddComponentParameter(51, "Columns", chart.Columns);
            builder.AddComponentParameter(52, "Keys", chart.Keys);
            builder.AddComponentParameter(53, "Label", chart.Heading ?? Title);
            builder.AddComponentParameter(54, "Ticks", chart.Ticks);
            builder.AddComponentParameter(55, "Divider", chart.Divider);
            builder.AddComponentParameter(56, "DividerLabel", chart.DividerLabel);
            builder.AddComponentParameter(57, "LineLabel", chart.LineLabel);
            builder.AddComponentParameter(58, "Legend", true);
            // A pressed column passes its part and address on. PressedAsync opens that part's
            // level when it can, and otherwise navigates to the address.
            builder.AddComponentParameter(59, "OnOpen",
                EventCallback.Factory.Create<DsChartColumn>(this, (DsChartColumn c) => PressedAsync(c.Part, c.Opens)));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<DsChartBars>(60);
            builder.AddComponentParameter(61, "Bars", chart.Bars);
            builder.AddComponentParameter(62, "Keys", chart.Keys);
            builder.AddComponentParameter(63, "Label", chart.Heading ?? Title);
            builder.AddComponentParameter(64, "Overlay", chart.Overlay);
            builder.AddComponentParameter(65, "Legend", true);
            builder.AddComponentParameter(66, "OnOpen",
                EventCallback.Factory.Create<DsChartBar>(this, (DsChartBar b) => PressedAsync(b.Part, b.Opens)));
            builder.CloseComponent();
        }
        if (chart.Note is { } note)
        {
            builder.OpenElement(67, "span");
            builder.AddAttribute(68, "class", "dsb-ac-more");
            builder.AddContent(69, note);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
        // The chart's Says text goes in a ds-sr span after the chart body.
        builder.OpenElement(71, "span");
        builder.AddAttribute(72, "class", "ds-sr");
        builder.AddContent(73, chart.Says);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws the header, the counts, and then either the empty message or up to MaxRows rows
    /// followed by a "more" line.
    /// </summary>
    private void BuildRows(RenderTreeBuilder builder, AreaFigure figure)
    {
        builder.OpenElement(74, "div");
        builder.AddAttribute(75, "class", "dsb-ac");
        builder.AddAttribute(76, "data-warn", figure.Warn ? "1" : null);
        builder.AddContent(77, Head(figure));
        builder.AddContent(79, Counts(figure));
        // With no rows, the figure's own Empty text is shown and no list or "more" line is drawn.
        if (figure.Rows.Count == 0)
        {
            builder.OpenElement(80, "span");
            builder.AddAttribute(81, "class", "dsb-ac-none");
            builder.AddContent(82, figure.Empty);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(83, "ul");
            builder.AddAttribute(84, "class", "dsb-ac-rows");
            // Only the first MaxRows rows are drawn. The remainder is reported by the "more" line
            // below.
            foreach (var row in figure.Rows.Take(MaxRows))
            {
                builder.OpenElement(85, "li");
                builder.AddAttribute(86, "class", "dsb-ac-r");
                builder.AddAttribute(87, "data-drop", "4");
                builder.AddAttribute(88, "data-row", "1");
                builder.AddAttribute(89, "data-warn", row.Warn ? "1" : null);
                builder.OpenElement(90, "span");
                builder.AddAttribute(91, "class", "dsb-ac-rt");
                builder.AddContent(92, row.Title);
                builder.CloseElement();
                if (!string.IsNullOrEmpty(row.Note))
                {
                    builder.OpenElement(93, "span");
                    builder.AddAttribute(94, "class", "dsb-ac-rn");
                    builder.AddContent(95, row.Note);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            // The result is negative when there are fewer rows than MaxRows. For example, 5 rows
            // give -7, so data-more is clamped to 0 and the span is hidden. With 30 rows the span
            // shows "18 more".
            var more = figure.Rows.Count - MaxRows;
            builder.OpenElement(97, "span");
            builder.AddAttribute(98, "class", "dsb-ac-more");
            builder.AddAttribute(99, "data-more", Math.Max(0, more));
            builder.AddAttribute(100, "hidden", figure.Rows.Count <= MaxRows);
            builder.AddContent(101, $"{more:N0} more");
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // One read per change of scope or of Changed.
        if (_read && Same(_readFor, Scope) && _readChanged == Changed) return;

        // For the same scope an open level is read again; a new scope closes it.
        var same = _read && Same(_readFor, Scope);
        // These are recorded before any await, so a parameter set that arrives during the read
        // compares against this read.
        _read = true;
        _readFor = Scope;
        _readChanged = Changed;
        // This read's number. Each store below first checks that no later read has started
        // meanwhile.
        var no = ++_readNo;
        // Same compares team ids in order, so a reordered team list counts as a new scope. A new
        // scope drops the old figure and closes any level. For the same scope, an open in-card
        // level is read again first, before the figure.
        if (!same)
        {
            _figure = null;
            Back();
        }
        else if (_levelPart is { } kept) await LevelAsync(kept, true);

        // `_problem` says the card could not be read.
        _problem = null;
        // A refused read and the listed API, HTTP or cancellation errors each set their own
        // message. Other exceptions are not caught here. A failed reread for the same scope keeps
        // the old figure on screen, because _problem shows only while _figure is null.
        try
        {
            var figure = await Reads.ReadAsync(Card.Id, Api, Scope);
            if (no == _readNo) _figure = figure;
        }
        catch (Exception e) when (AreaCardReads.Refused(e))
        {
            if (no == _readNo) _problem = "Not available to you now";
        }
        catch (Exception e)
            when (e is ApiException or HttpRequestException or TaskCanceledException)
        {
            if (no == _readNo) _problem = "Could not be read just now";
        }
    }

    /// <summary>Whether two scopes hold the same teams, compared by team id.</summary>
    private static bool Same(DashboardScope? a, DashboardScope? b)
        => (a?.Teams.Select(t => t.Id) ?? [])
            .SequenceEqual(b?.Teams.Select(t => t.Id) ?? []);

    /// <summary>Marks whose the number is, where the figure says so.</summary>
    private RenderFragment Mark(AreaFigure f) => builder =>
    {
        // Adds the teams icon, titled with Whose, and the same text with a leading comma in a
        // ds-sr span. It adds nothing when the figure has no Whose.
        if (f.Whose is { } whose)
        {
            builder.OpenElement(123, "span");
            builder.AddAttribute(124, "class", "dsb-scope");
            builder.AddAttribute(125, "title", whose);
            builder.AddAttribute(126, "aria-hidden", "true");
            builder.OpenComponent<DsStrokeIcon>(127);
            builder.AddComponentParameter(128, "Kind", "teams");
            builder.AddComponentParameter(129, "Size", "13");
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(131, "span");
            builder.AddAttribute(132, "class", "ds-sr");
            builder.AddContent(133, ", " + whose);
            builder.CloseElement();
        }
    };

    /// <summary>Goes to the given address unless the card is quiet.</summary>
    private void Go(string? where)
    {
        // A null address does nothing, so parts without an address are inert unless they open a
        // level.
        if (!Quiet && where is { }) Nav.NavigateTo(where);
    }

    /// <summary>Whether this card can open a level: it is not quiet, the gesture is one
    /// that opens levels, and the card has one.</summary>
    private bool Levels
        => !Quiet
            && Press is DashboardPress.InCard or DashboardPress.Side
            && DashboardAreaCards.HasLevel(Card.Id);

    /// <summary>
    /// Handles presses on chart columns and bars and on parts inside a level.
    /// </summary>
    private async Task PressedAsync(string? part, string? opens)
    {
        // Levels requires a non-quiet card, the InCard or Side gesture, and a card that has
        // levels. A part id is also needed.
        if (Levels && part != null)
        {
            // A part opens inside the card only for the InCard gesture on a Wide card. Every other
            // gesture or size hands the level to OnSide.
            await LevelAsync(part, Press.GetValueOrDefault() == DashboardPress.InCard && Size == DashboardSize.Wide);
            return;
        }
        Go(opens);
    }

    /// <summary>
    /// Only wired to buttons drawn when Goes is true, so the card is not quiet whenever this runs.
    /// </summary>
    private async Task OpenAsync()
    {
        // Wide cards and figures without a part skip the level. Other cards that can open levels
        // hand the level to OnSide, since inCard is false here.
        if (Levels && _figure?.Part is { } part && Size != DashboardSize.Wide)
        {
            await LevelAsync(part, false);
            return;
        }
        // The figure's own address comes first, and the card's home address is the fallback.
        var target = _figure?.Go ?? Card.Home;
        if (target != null) Nav.NavigateTo(target);
    }

    /// <summary>Reads the level behind a part, either to show inside the card or to hand
    /// to <see cref="OnSide"/>.</summary>
    private async Task LevelAsync(string part, bool inCard)
    {
        // Only in-card reads keep the part for rereads and show the loading state. A side read
        // clears the part and shows no reading state.
        _levelPart = inCard ? part : null;
        _levelProblem = null;
        _levelReading = inCard;
        // The scope is captured before the awaits, so the check after them can tell whether a new
        // scope arrived meanwhile.
        var scope = Scope;
        AreaLevel? level = null;
        try
        {
            // The scope is copied with MyId set from MeAsync, and a null scope becomes a new
            // default one. A failure in MeAsync is caught by the same handlers as the level read.
            level = await Reads.LevelAsync(Card.Id, part, Api, (Scope ?? new()) with { MyId = await Reads.MeAsync(Api) });
        }
        catch (Exception e) when (AreaCardReads.Refused(e))
        {
            _levelProblem = "Not available to you now.";
        }
        catch (Exception e)
            when (e is ApiException or HttpRequestException or TaskCanceledException)
        {
            _levelProblem = "It could not be read just now. Try again in a moment.";
        }
        // A new scope has closed the level meanwhile, so a level read for the old one is dropped.
        if (!Same(scope, Scope)) return;
        // Past this point the read belongs to the current scope. A null level with no error
        // becomes the "nothing behind it" message.
        _levelReading = false;
        if (level == null && _levelProblem == null)
            _levelProblem = "There is nothing behind it to show.";

        // In the card, a null level leaves the problem on show. For a side read, a found level
        // goes to OnSide; a missing one, whether empty or failed, clears the problem. A side read
        // therefore never leaves level state that would switch a Wide card to the level view.
        if (inCard) _level = level;
        else if (level != null) await OnSide.InvokeAsync(level);
        else _levelProblem = null;
        // Requests a render after the level read finishes, whether it was started by a press or by
        // a parameter set.
        StateHasChanged();
    }

    /// <summary>
    /// Clearing all four fields returns a Wide card to its chart. It is also used when a new scope
    /// arrives.
    /// </summary>
    private void Back()
    {
        _level = null;
        _levelPart = null;
        _levelProblem = null;
        _levelReading = false;
    }

    /// <summary>
    /// A row's shift takes precedence, but only when a parent listens to OnShift. Otherwise the row
    /// navigates to its address, and a row with neither does nothing.
    /// </summary>
    private async Task Row(AreaLevelRow row)
    {
        if (row.Shift is { } shift && OnShift.HasDelegate)
        {
            await OnShift.InvokeAsync(shift);
            return;
        }
        if (row.Opens is { } opens) Nav.NavigateTo(opens);
    }

    /// <summary>
    /// Level views can ask for another screen by address, and this navigates there even for a quiet
    /// card.
    /// </summary>
    private void Screen(string to) => Nav.NavigateTo(to);

    /// <summary>
    /// The content of a single-figure card: the title with its mark and the number. Every size
    /// except Small also shows the line and the counts.
    /// </summary>
    private RenderFragment Figure(AreaFigure f) => builder =>
    {
        builder.OpenElement(134, "span");
        builder.AddAttribute(135, "class", "dsb-fig-l");
        builder.AddContent(136, Title);
        builder.AddContent(137, Mark(f));
        builder.CloseElement();
        builder.OpenElement(139, "span");
        builder.AddAttribute(140, "class", "dsb-fig-n");
        builder.AddContent(141, f.Number);
        builder.CloseElement();
        if (Size != DashboardSize.Small)
        {
            builder.OpenElement(142, "span");
            builder.AddAttribute(143, "class", "dsb-fig-s");
            builder.AddAttribute(144, "data-drop", "2");
            builder.AddContent(145, f.Line);
            builder.CloseElement();
            builder.AddContent(146, Counts(f));
        }
    };

    /// <summary>
    /// The header shared by the chart, level and row layouts. It is a button that goes to OpenAsync
    /// when Goes is true, and a plain span otherwise. The figure's line follows it in both cases.
    /// </summary>
    private RenderFragment Head(AreaFigure f) => builder =>
    {
        if (Goes)
        {
            builder.OpenElement(147, "button");
            builder.AddAttribute(148, "type", "button");
            builder.AddAttribute(149, "class", "dsb-ac-h");
            builder.AddAttribute(150, "title", "Open " + Title);
            builder.AddAttribute(151, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAsync));
            builder.OpenElement(152, "span");
            builder.AddAttribute(153, "class", "dsb-fig-l");
            builder.AddContent(154, Title);
            builder.AddContent(155, Mark(f));
            builder.CloseElement();
            builder.OpenElement(157, "span");
            builder.AddAttribute(158, "class", "dsb-ac-n");
            builder.AddContent(159, f.Number);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(160, "span");
            builder.AddAttribute(161, "class", "dsb-ac-h");
            builder.OpenElement(162, "span");
            builder.AddAttribute(163, "class", "dsb-fig-l");
            builder.AddContent(164, Title);
            builder.AddContent(165, Mark(f));
            builder.CloseElement();
            builder.OpenElement(167, "span");
            builder.AddAttribute(168, "class", "dsb-ac-n");
            builder.AddContent(169, f.Number);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(170, "span");
        builder.AddAttribute(171, "class", "dsb-fig-s");
        builder.AddAttribute(172, "data-drop", "2");
        builder.AddContent(173, f.Line);
        builder.CloseElement();
    };

    /// <summary>
    /// Draws nothing when the figure has no counts. Otherwise each count is its number in bold,
    /// then its word, with data-warn set on counts that warn.
    /// </summary>
    private RenderFragment Counts(AreaFigure f) => builder =>
    {
        if (f.Counts.Count == 0) return;
        builder.OpenElement(174, "span");
        builder.AddAttribute(175, "class", "dsb-ac-cs");
        builder.AddAttribute(176, "data-drop", "3");
        foreach (var count in f.Counts)
        {
            builder.OpenElement(177, "span");
            builder.AddAttribute(178, "class", "dsb-ac-c");
            builder.AddAttribute(179, "data-warn", count.Warn ? "1" : null);
            builder.OpenElement(180, "b");
            builder.AddContent(181, count.Number);
            builder.CloseElement();
            builder.AddContent(182, " ");
            builder.AddContent(183, count.Word);
            builder.CloseElement();
        }
        builder.CloseElement();
    };
}
