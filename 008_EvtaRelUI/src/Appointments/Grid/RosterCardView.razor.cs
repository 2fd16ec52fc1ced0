/*
 * Renders one roster grid card as a button. Its data attributes carry the card's state for
 * styling. Inside it are handover, unpaid, kind-bar and segment marks, then either a multi-line or
 * a one-line body chosen by the card's face, then resize handles, a life sign or pick tick, and a
 * hover template. Content and face come from the PlacedCard parameter, and moving rules and
 * group-linking arrive by cascade. Clicks and right-clicks go through ClickAsync and MenuAsync to
 * the OnOpen, OnPick and OnContext callbacks, and the ghost pill and chip open the ghost story
 * instead. Small static helpers turn empty strings and false flags into null so those attributes
 * are left off.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

using Raldalio.Client.Appointments;
using CM = Raldalio.Client.Appointments.RosterCardModel;

namespace EvtaRel.UI.Appointments.Grid;

/// <summary>
/// A card rendered in the roster grid.
///
/// Like the other grid cards it is a <c>&lt;button&gt;</c> with
/// <c>data-key</c>, so grid chrome such as double-click to open works
/// unchanged.
/// </summary>
public partial class RosterCardView : ComponentBase
{
    /// <summary>
    /// The first argument of each builder call is a Blazor sequence number, which must stay fixed
    /// for its place in the code so the renderer's diff can match frames between renders. New
    /// markup should take new numbers rather than shift existing ones, and the loops below reuse
    /// the same numbers on every pass, as Blazor expects.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Content and face are read once here: attributes and text come from c and layout choices
        // from f. Card must be set, since its default is null and reading Content from it would
        // throw.
        var c = Card.Content;
        var f = Card.Face;

        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "type", "button");
        __builder.AddAttribute(2, "class", "vc");
        __builder.AddAttribute(3, "data-key", c.Key);
        __builder.AddAttribute(4, "style", Card.Style);
        __builder.AddAttribute(5, "title", "");
        // Attr and Flag return null for empty text or false, and Blazor leaves out an attribute
        // whose value is null, so an unselected card has no data-sel at all rather than an empty
        // or zero value, and style rules can test for presence alone.
        __builder.AddAttribute(6, "data-kc", Attr(c.KindColour));
        __builder.AddAttribute(7, "data-tone", Attr(c.ToneKey));
        __builder.AddAttribute(8, "data-oc", Attr(c.OutcomeKey));
        __builder.AddAttribute(9, "data-gn", Attr(c.GoneKey));
        __builder.AddAttribute(10, "data-pay", RosterMarks.On(c.Paid));
        __builder.AddAttribute(11, "data-past", RosterMarks.On(c.Past));
        __builder.AddAttribute(12, "data-now", Flag(c.OnNow));
        __builder.AddAttribute(13, "data-sel", Flag(c.Selected));
        __builder.AddAttribute(14, "data-gsel", Flag(c.GroupSiblingOpen));
        __builder.AddAttribute(15, "data-gk", Attr(c.GroupKey));
        __builder.AddAttribute(16, "data-rep", Attr(c.RepKey));
        // The series mark: "notch", "stack" or "icon", read off the view's series shape.
        __builder.AddAttribute(17, "data-rs", Shape);
        // Bars gives null for fewer than two bars and caps the count at six, formatted with the
        // invariant culture: one bar leaves data-nb off, three give "3" and nine give "6",
        // matching the loop below that draws at most six.
        __builder.AddAttribute(18, "data-nb", Bars(c));
        __builder.AddAttribute(19, "data-picked", Flag(Picked));
        __builder.AddAttribute(20, "data-mv", Flag(Movable));
        __builder.AddAttribute(21, "data-lv", Flag(c.Leave));
        __builder.AddAttribute(22, "data-up", c.UnpaidKey);
        __builder.AddAttribute(23, "data-ph", c.HolidayKey);
        __builder.AddAttribute(24, "data-away", Flag(c.Away));
        __builder.AddAttribute(25, "data-ta", Flag(c.TailAfter));
        __builder.AddAttribute(26, "data-ol", Flag(c.Outlook));
        __builder.AddAttribute(27, "aria-label", GridCards.AccessibleName(c, Picked));
        __builder.AddAttribute(28, "aria-description", RosterKey.Description(RosterKey.For(c)));
        // Every click on the card body goes through ClickAsync, which chooses between opening,
        // picking and the ghost story.
        __builder.AddAttribute(29, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, ClickAsync));
        // The browser's own menu offers nothing worth letting through; ours
        // is the affordance.
        __builder.AddAttribute(30, "oncontextmenu", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, MenuAsync));
        // Preventing the default is what keeps the native menu from appearing. It is
        // unconditional, so the native menu stays hidden even when MenuAsync ends up doing
        // nothing.
        __builder.AddEventPreventDefaultAttribute(31, "oncontextmenu", true);

        // The two handover marks are independent, so a card can show one at data-e "s", one at
        // "e", both or neither, using the same edge values as the resize handles further down.
        if (c.HandoverIn != null)
            __builder.AddMarkupContent(32, "<span class=\"rgd-ho\" data-e=\"s\" aria-hidden=\"true\"></span>");
        if (c.HandoverOut != null)
            __builder.AddMarkupContent(33, "<span class=\"rgd-ho\" data-e=\"e\" aria-hidden=\"true\"></span>");
        // The unpaid line is drawn only when unpaid time starts partway through the card, and a
        // wholly unpaid card gets no line. UnpaidFrom is a fraction of the card's height, so 0.75
        // sets top to Pct(75), three quarters of the way down.
        if (c.UnpaidFrom is { } unpaidFrom && !c.WhollyUnpaid)
        {
            __builder.OpenElement(34, "span");
            __builder.AddAttribute(35, "class", "rgd-us");
            __builder.AddAttribute(36, "style", "top:" + RosterMarks.Pct(unpaidFrom * 100));
            __builder.AddAttribute(37, "aria-hidden", "true");
            __builder.CloseElement();
        }

        // Only the first six bars are drawn and any later ones are dropped, so the drawing and
        // data-nb agree on the capped count.
        for (var i = 0; i < c.Bars.Count && i < 6; i++)
        {
            var b = c.Bars[i];
            __builder.OpenElement(38, "span");
            __builder.AddAttribute(39, "class", "obar");
            __builder.AddAttribute(40, "data-kc", Attr(b.KindColour));
            // BarStyle places bar i at 4 + 5 × i from the left and spans From to To of the height
            // as percentages, so bar 2 with From 0.25 and To 0.75 gets left Css(14), top Pct(25)
            // and height Pct(50).
            __builder.AddAttribute(41, "style", BarStyle(i, b));
            __builder.CloseElement();
        }
        // Segments have no cap: each is drawn with its own kind colour, first, sleepover and
        // cancelled marks.
        foreach (var s in c.Segments)
        {
            __builder.OpenElement(42, "span");
            __builder.AddAttribute(43, "class", "gseg");
            __builder.AddAttribute(44, "data-kc", Attr(s.KindColour));
            __builder.AddAttribute(45, "data-first", RosterMarks.On(s.First));
            __builder.AddAttribute(46, "data-sl", Flag(s.Sleepover));
            __builder.AddAttribute(47, "data-x", Flag(s.Cancelled));
            // SegmentStyle turns the segment's From and To fractions into top and height
            // percentages, so From 0.5 and To 1 gives top Pct(50) and height Pct(50).
            __builder.AddAttribute(48, "style", SegmentStyle(s));
            __builder.CloseElement();
        }

        // The face chooses between this multi-line body and the one-line body in the else branch.
        // Both repeat the link icon, title, count and marks, so a change to one usually needs the
        // same change in the other.
        if (!f.OneLine)
        {
            // <span class="ln"> not <div>: each child is an inline word cut.
            __builder.OpenElement(49, "span");
            __builder.AddAttribute(50, "class", "ln");
            if (c.LinkMark)
            {
                __builder.OpenElement(51, "span");
                __builder.AddAttribute(52, "class", "lki");
                __builder.AddAttribute(53, "title", c.LinkTip);
                __builder.AddMarkupContent(54, "<svg viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.7\" stroke-linecap=\"round\" aria-hidden=\"true\"><path d=\"M6.5 9.5l3-3M7 4.5l1-1a2.8 2.8 0 014 4l-1 1M9 11.5l-1 1a2.8 2.8 0 01-4-4l1-1\"></path></svg>");
                __builder.CloseElement();
            }
            __builder.OpenElement(55, "span");
            __builder.AddAttribute(56, "class", "tt");
            // data-tl is set only when the face asks for exactly two title lines, and any other
            // TitleLines value leaves it off.
            __builder.AddAttribute(57, "data-tl", f.TitleLines == 2 ? "2" : null);
            __builder.AddContent(58, f.Name);
            __builder.CloseElement();
            // The whitespace markup between title, count and marks keeps a space between these
            // inline pieces in the rendered text.
            __builder.AddMarkupContent(59, "\r\n            ");
            __builder.AddContent(60, Count(c));
            __builder.AddMarkupContent(61, "\r\n            ");
            __builder.AddContent(62, Marks(c, f));
            // WordOnName puts the word tag inside the title line, while WordLine below gives it a
            // line of its own. They are separate flags, so the face decides whether the tag
            // appears once, twice or not at all.
            if (f.WordOnName)
            {
                __builder.OpenElement(63, "span");
                __builder.AddAttribute(64, "class", "tag");
                __builder.AddAttribute(65, "data-t", Attr(c.WordKey));
                __builder.AddContent(66, c.Word);
                __builder.CloseElement();
            }
            __builder.CloseElement();

            // The type line is drawn only when the face shows the type, marked with data-ty so it
            // can be styled apart from other kd lines.
            if (f.ShowType)
            {
                __builder.OpenElement(67, "span");
                __builder.AddAttribute(68, "class", "kd");
                __builder.AddAttribute(69, "data-ty", "1");
                __builder.AddContent(70, c.Type);
                __builder.CloseElement();
            }
            if (f.WordLine)
            {
                __builder.OpenElement(71, "span");
                __builder.AddAttribute(72, "class", "kd");
                __builder.AddAttribute(73, "data-wd", "1");
                __builder.OpenElement(74, "span");
                __builder.AddAttribute(75, "class", "tag");
                __builder.AddAttribute(76, "data-t", Attr(c.WordKey));
                __builder.AddContent(77, c.Word);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            string? suburb;
            // With a suburb, the place and suburb share one kd line as two spans, "Main Hall,"
            // then " Northside". With a null suburb the place stands alone with no trailing comma.
            if (f.ShowPlace)
            {
                suburb = c.Suburb;
                if (suburb != null)
                {
                    // Place and suburb on one line.
                    __builder.OpenElement(78, "span");
                    __builder.AddAttribute(79, "class", "kd");
                    __builder.AddAttribute(80, "data-sb", "1");
                    __builder.OpenElement(81, "span");
                    __builder.AddAttribute(82, "class", "rgd-pl");
                    __builder.AddContent(83, c.Place + ",");
                    __builder.CloseElement();
                    __builder.OpenElement(84, "span");
                    __builder.AddAttribute(85, "class", "rgd-sb");
                    __builder.AddContent(86, " " + suburb);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(87, "span");
                    __builder.AddAttribute(88, "class", "kd");
                    __builder.AddContent(89, c.Place);
                    __builder.CloseElement();
                }
            }
            // The time is wrapped in its own ln span, which sets it apart from the kd lines above
            // it.
            if (f.ShowTime)
            {
                __builder.OpenElement(90, "span");
                __builder.AddAttribute(91, "class", "ln");
                __builder.OpenElement(92, "span");
                __builder.AddAttribute(93, "class", "tm");
                __builder.AddContent(94, c.Time);
                __builder.CloseElement();
                __builder.CloseElement();
            }

            // In this layout only the OneLine and Full fits draw the pill. The Chip fit belongs to
            // the one-line body, and any other fit draws no ghost. data-one marks the one-line
            // fit, and Full adds GhostWord after the name.
            if (f.Ghost is CM.GhostFit.OneLine or CM.GhostFit.Full)
            {
                __builder.OpenElement(95, "span");
                __builder.AddAttribute(96, "class", "rgd-gh");
                __builder.AddAttribute(97, "data-one", Flag(f.Ghost == CM.GhostFit.OneLine));
                __builder.AddAttribute(98, "data-roomy", Flag(f.GhostRoomy));
                __builder.AddAttribute(99, "title", GhostTip);
                __builder.AddAttribute(100, "aria-hidden", "true");
                // The pill opens the story of what happened rather than the
                // card itself.
                __builder.AddAttribute(101, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, GhostAsync));
                // Stopping propagation keeps the pill's click from reaching the button's onclick,
                // so a pill click runs GhostAsync alone and not ClickAsync as well.
                __builder.AddEventStopPropagationAttribute(102, "onclick", true);
                __builder.OpenElement(103, "b");
                __builder.AddContent(104, c.GhostName);
                __builder.CloseElement();
                if (f.Ghost == CM.GhostFit.Full)
                {
                    __builder.OpenElement(105, "span");
                    __builder.AddContent(106, c.GhostWord);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
        }
        else
        {
            // One-line body: the same link icon, title, count and marks as the multi-line body,
            // with no data-tl on the title, followed by a single time slot and an optional word
            // tag.
            __builder.OpenElement(107, "span");
            __builder.AddAttribute(108, "class", "ln");
            if (c.LinkMark)
            {
                __builder.OpenElement(109, "span");
                __builder.AddAttribute(110, "class", "lki");
                __builder.AddAttribute(111, "title", c.LinkTip);
                __builder.AddMarkupContent(112, "<svg viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.7\" stroke-linecap=\"round\" aria-hidden=\"true\"><path d=\"M6.5 9.5l3-3M7 4.5l1-1a2.8 2.8 0 014 4l-1 1M9 11.5l-1 1a2.8 2.8 0 01-4-4l1-1\"></path></svg>");
                __builder.CloseElement();
            }
            __builder.OpenElement(113, "span");
            __builder.AddAttribute(114, "class", "tt");
            __builder.AddContent(115, f.Name);
            __builder.CloseElement();
            __builder.AddMarkupContent(116, "\r\n            ");
            __builder.AddContent(117, Count(c));
            __builder.AddMarkupContent(118, "\r\n            ");
            __builder.AddContent(119, Marks(c, f));
            // ShowType wins over ShowStart, so when both are set only the type appears, in the
            // start-time slot with the same classes.
            if (f.ShowType)
            {
                __builder.OpenElement(120, "span");
                __builder.AddAttribute(121, "class", "tm rgd-st");
                __builder.AddAttribute(122, "data-ty", "1");
                __builder.AddContent(123, c.Type);
                __builder.CloseElement();
            }
            else if (f.ShowStart)
            {
                __builder.OpenElement(124, "span");
                __builder.AddAttribute(125, "class", "tm rgd-st");
                __builder.AddContent(126, c.StartTime);
                __builder.CloseElement();
            }
            if (f.ShowWord)
            {
                __builder.OpenElement(127, "span");
                __builder.AddAttribute(128, "class", "tag");
                __builder.AddAttribute(129, "data-t", Attr(c.WordKey));
                __builder.AddContent(130, c.Word);
                __builder.CloseElement();
            }

            // On a one-line card the ghost is a small chip carrying the first
            // name; clicking it opens the story like the pill.
            if (f.Ghost == CM.GhostFit.Chip)
            {
                __builder.OpenElement(131, "span");
                __builder.AddAttribute(132, "class", "rgd-gh");
                __builder.AddAttribute(133, "data-chip", "1");
                __builder.AddAttribute(134, "title", GhostTip);
                __builder.AddAttribute(135, "aria-hidden", "true");
                __builder.AddAttribute(136, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, GhostAsync));
                // As with the pill, stopping propagation stops a chip click from also running
                // ClickAsync on the card.
                __builder.AddEventStopPropagationAttribute(137, "onclick", true);
                __builder.OpenElement(138, "b");
                __builder.AddContent(139, c.GhostFirstName);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        // Handles appear only when the move scope allows this card. Edges compares the card with
        // its drawn start and end to decide which ends get a handle, so either, both or neither
        // may appear.
        if (Movable)
        {
            var (showStart, showEnd) = RosterMoves.Edges(c, Card.DrawnStart, Card.DrawnEnd);
            if (showStart)
                __builder.AddMarkupContent(140, "<span class=\"rgd-rz\" data-e=\"s\" aria-hidden=\"true\" title=\"Drag to change the start\"></span>");
            if (showEnd)
                __builder.AddMarkupContent(141, "<span class=\"rgd-rz\" data-e=\"e\" aria-hidden=\"true\" title=\"Drag to change the end\"></span>");
        }

        // The life sign and the pick tick exclude each other: a picked card shows the tick in
        // place of the sign even when the face asks for the sign.
        if (f.ShowSign && !Picked)
        {
            __builder.OpenComponent<LifeSign>(142);
            __builder.AddComponentParameter(143, nameof(LifeSign.Mark), c.Life);
            __builder.CloseComponent();
        }
        if (Picked)
        {
            __builder.AddMarkupContent(144, "<span class=\"rgd-pk\" aria-hidden=\"true\"><svg viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.4\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M3.5 8.5l3 3 6-7\"></path></svg></span>");
        }

        // The hover gets the card's travel rows from Spares, a footer only on Exited cards, and a
        // drag hint that is null when no move scope cascades.
        __builder.OpenComponent<RosterHoverTemplate>(145);
        __builder.AddComponentParameter(146, nameof(RosterHoverTemplate.Hover), WithTravel(RosterHover.Of(c, Context), Spares, c));
        __builder.AddComponentParameter(147, nameof(RosterHoverTemplate.Foot), c.Kind == CM.CardKind.Exited ? "Click to see what happened" : null);
        __builder.AddComponentParameter(148, nameof(RosterHoverTemplate.Drag), Moves?.Hint(c, Context, false));
        __builder.CloseComponent();

        __builder.CloseElement();
    }

    /// <summary>
    /// Card and Context are required: the default! only quiets nullable warnings, and rendering
    /// without them fails when Card.Content or Context.SeriesShape is read.
    /// </summary>
    [Parameter, EditorRequired] public RosterLayout.PlacedCard Card { get; set; } = default!;
    [Parameter, EditorRequired] public RosterContext Context { get; set; } = default!;
    /// <summary>
    /// Picked comes from the parent. It sets data-picked, swaps the life sign for a tick and is
    /// passed into the accessible name.
    /// </summary>
    [Parameter] public bool Picked { get; set; }

    /// <summary>
    /// The card's hover with its travel rows appended, taken from the
    /// staff supply bands that overlap the card.
    /// </summary>
    internal static RosterHover.Hover WithTravel(RosterHover.Hover h,
                                                 System.Collections.Generic.IReadOnlyList<Raldalio.Client.Appointments.GridSpare.Band> spares,
                                                 Raldalio.Client.Appointments.RosterCardModel.Content c)
    {
        // HoverRows is asked for bands overlapping the card's start and end. A null or empty
        // result returns the hover unchanged. Otherwise the with-expression builds a new hover
        // whose rows are the existing rows followed by the travel rows, leaving h itself as it
        // was.
        var travel = GridSpare.HoverRows(spares, c.Start, c.End);
        if (travel == null || travel.Count == 0) return h;
        return h with { Rows = [.. h.Rows, .. travel] };
    }
    /// <summary>Opens a card.</summary>
    [Parameter] public Microsoft.AspNetCore.Components.EventCallback<RosterCardModel.Content> OnOpen { get; set; }
    /// <summary>Picks a card into the selection.</summary>
    [Parameter] public Microsoft.AspNetCore.Components.EventCallback<RosterCardModel.Content> OnPick { get; set; }
    /// <summary>
    /// OnContext receives the request built in MenuAsync. With no handler bound, a right-click does
    /// nothing unless the card opens a popup.
    /// </summary>
    [Parameter] public Microsoft.AspNetCore.Components.EventCallback<RosterMenuRequest> OnContext { get; set; }
    /// <summary>Group-link is on: a plain click picks rather than opens.</summary>
    [Microsoft.AspNetCore.Components.CascadingParameter(Name = "RosterGrouping")]
    public bool Grouping { get; set; }

    /// <summary>
    /// The view's moving rules, reached through a cascade rather than a
    /// parameter so every view shares one wiring. Null where the view moves
    /// nothing.
    /// </summary>
    [Microsoft.AspNetCore.Components.CascadingParameter(Name = "RosterMoves")]
    public RosterMoveScope? Moves { get; set; }

    /// <summary>
    /// A null move scope makes the call yield null, and the comparison with true turns that into
    /// false, so no scope means no handles and no data-mv.
    /// </summary>
    private bool Movable => Moves?.Can(Card.Content, Context) == true;

    /// <summary>How the series mark is drawn, read off the view's series shape.</summary>
    private string Shape => Context.SeriesShape switch
    {
        SeriesShape.Stacked => "stack",
        SeriesShape.Mixed => "icon",
        _ => "notch",
    };

    /// <summary>
    /// The fragment is never null, but it adds nothing unless the card's kind is Clients, in which
    /// case it shows the count hidden from assistive technology.
    /// </summary>
    private static Microsoft.AspNetCore.Components.RenderFragment? Count(CM.Content c) => b =>
    {
        if (c.Kind != CM.CardKind.Clients) return;
        b.OpenElement(149, "span");
        b.AddAttribute(150, "class", "rgd-cnt");
        b.AddAttribute(151, "aria-hidden", "true");
        b.AddContent(152, c.Count);
        b.CloseElement();
    };

    /// <summary>
    /// Marks draws the inline icons in a fixed order: residential, the two-place mark, repeat,
    /// routines, over, agency, then the padlock. The two-place mark is always handed the card, and
    /// its own component decides what to draw. Both bodies share this fragment, so icons look the
    /// same in either layout.
    /// </summary>
    private static Microsoft.AspNetCore.Components.RenderFragment Marks(CM.Content c, CM.Face f) => b =>
    {
        if (c.AtHouse)
            b.AddMarkupContent(153, "<span class=\"hse-i\" title=\"Residential\"><svg viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.7\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M2.5 7.5 8 3l5.5 4.5V13a.5.5 0 0 1-.5.5H9.8V10H6.2v3.5H3a.5.5 0 0 1-.5-.5z\"></path></svg></span>");
        b.OpenComponent<TwoPlaceMark>(154);
        b.AddComponentParameter(155, nameof(TwoPlaceMark.Card), c);
        b.CloseComponent();
        if (c.RepeatIcon)
        {
            b.OpenElement(156, "span");
            b.AddAttribute(157, "class", "rpt-i");
            // data-t is "chg" only when ChangedDot is set; otherwise the attribute is left off.
            b.AddAttribute(158, "data-t", c.ChangedDot ? "chg" : null);
            b.AddAttribute(159, "title", c.SeriesTip);
            b.AddMarkupContent(160, "<svg viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.7\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M2.8 7.2A5.2 5.2 0 0 1 12 4.6l1.2 1.2M13.2 2.6v3.2H10M13.2 8.8A5.2 5.2 0 0 1 4 11.4l-1.2-1.2M2.8 13.4v-3.2H6\"></path></svg>");
            b.CloseElement();
        }
        if (f.ShowRoutines)
        {
            // The shift's routines, marked as a warning while some are pending.
            b.OpenElement(161, "span");
            b.AddAttribute(162, "class", "rti");
            b.AddAttribute(163, "data-t", c.RoutinesAmber ? "warn" : null);
            b.AddAttribute(164, "title", c.RoutinesTip);
            b.AddMarkupContent(165, "<svg viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.7\" stroke-linecap=\"round\" aria-hidden=\"true\"><path d=\"M2 4l1.2 1.2L5.5 3M2 10l1.2 1.2L5.5 9M8 4.2h6M8 10.2h6\"></path></svg>");
            b.CloseElement();
        }
        if (f.ShowOver)
        {
            b.OpenElement(166, "span");
            b.AddAttribute(167, "class", "ovr");
            b.AddAttribute(168, "title", c.OverTip);
            // The over label shows OverTag when there is one and falls back to the word "Over"
            // when it is null.
            if (c.OverTag is { } overTag)
                b.AddContent(169, overTag);
            else
                b.AddContent(170, "Over");
            b.CloseElement();
        }
        if (f.ShowAgency)
        {
            // The marker for a contractor arrangement, inline with the title.
            b.OpenElement(171, "span");
            b.AddAttribute(172, "class", "agt");
            b.AddAttribute(173, "title", "Rostered contractor: an agency sends its own staff");
            b.AddContent(174, "Agency");
            b.CloseElement();
        }
        if (c.Invoiced is { } billed)
        {
            // Invoiced cards carry a padlock titled with the invoice.
            b.OpenElement(175, "span");
            // The padlock reuses the agency class "agt", and its title and aria-label both carry
            // the invoice text from Invoiced.
            b.AddAttribute(176, "class", "agt");
            b.AddAttribute(177, "title", billed);
            b.AddAttribute(178, "aria-label", billed);
            b.AddMarkupContent(179, "<svg width=\"10\" height=\"10\" viewBox=\"0 0 16 16\" aria-hidden=\"true\"><rect x=\"3\" y=\"7\" width=\"10\" height=\"7\" rx=\"1.5\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\"></rect><path d=\"M5.5 7V5a2.5 2.5 0 0 1 5 0v2\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\"></path></svg>");
            b.CloseElement();
        }
    };

    /// <summary>
    /// The checks run in order and the first that matches wins. A shift-click on a card with ghosts
    /// opens the story. With group-linking on, any click picks, including a ctrl-click, without
    /// consulting Pickable. A ctrl or meta click picks only if Pickable agrees. With no OnPick
    /// handler, both pick branches are skipped and the card opens.
    /// </summary>
    private System.Threading.Tasks.Task ClickAsync(Microsoft.AspNetCore.Components.Web.MouseEventArgs e)
    {
        // Shift-click on a card with ghosts opens the story of what
        // happened; a card with no ghosts falls through to normal handling.
        if (e.ShiftKey && Card.Content.Ghosts.Count > 0)
            return GhostAsync();
        // With group-linking on, a plain click picks a card rather than
        // opening it, unless the card opens a popup of its own.
        if (Grouping && OnPick.HasDelegate && !Card.Content.OpensPopup)
            return OnPick.InvokeAsync(Card.Content);
        // Ctrl-click picks any card the grid lets be picked.
        if ((e.CtrlKey || e.MetaKey) && OnPick.HasDelegate
            && GridCards.Pickable(Card.Content, Context))
            return OnPick.InvokeAsync(Card.Content);
        // Every click not sent to the story or picked opens the card, including a shift-click on a
        // card with no ghosts.
        return OnOpen.InvokeAsync(Card.Content);
    }

    /// <summary>Opens the card's story of what happened.</summary>
    private System.Threading.Tasks.Task GhostAsync() => OnOpen.InvokeAsync(RosterGhosts.Story(Card.Content));

    /// <summary>Tip naming what the pill covers.</summary>
    private string GhostTip => RosterGhosts.TipOf(Card.Content.Ghosts) + " · choose to see what happened";

    private System.Threading.Tasks.Task MenuAsync(Microsoft.AspNetCore.Components.Web.MouseEventArgs e)
    {
        // The menu follows the same order on every right-click: a popup card opens, a card with no
        // handler or with NoMenu does nothing, and any other card raises a menu request.
        var c = Card.Content;
        // A card that opens a popup of its own opens it on right-click too.
        if (c.OpensPopup)
            return OnOpen.InvokeAsync(c);
        // Returning a completed task lets the event finish quietly, and preventDefault still keeps
        // the native menu hidden.
        if (!OnContext.HasDelegate || c.NoMenu) return System.Threading.Tasks.Task.CompletedTask;
        // MenuHead supplies the who and when headings, and the request carries the pointer's
        // client coordinates so the menu can open at the click.
        var (who, when) = GridCards.MenuHead(c, Context);
        // SharedShift is set only for a Placement card seen from the Outside side, OpenSeat only
        // when the card has exactly one member and that member is open, and AsClientId carries
        // Context.ClientId only when OpenAsClient is set.
        return OnContext.InvokeAsync(new RosterMenuRequest(
            c.Key, default(System.DateTime?), default(int?),
            e.ClientX, e.ClientY, who, when,
            SharedShift: c.Kind == CM.CardKind.Placement && Context.Side == RosterSide.Outside,
            OpenSeat: c.Members.Count == 1 && c.Members[0].IsOpen,
            AsClientId: c.OpenAsClient ? Context.ClientId : null));
    }

    /// <summary>
    /// Null and empty text both become null, so an attribute with an empty value is never rendered.
    /// The null! only silences the nullable warning; the returned value really is null.
    /// </summary>
    private static string Attr(string? value) => string.IsNullOrEmpty(value) ? null! : value;
    /// <summary>
    /// True becomes "1" and false becomes null, so a flag attribute is either present with "1" or
    /// absent.
    /// </summary>
    private static string Flag(bool on) => on ? "1" : null!;

    /// <summary>
    /// Only a card with two or more kind bars is marked, counting at most six.
    /// </summary>
    private static string Bars(CM.Content c) => c.Bars.Count >= 2 ? System.Math.Min(6, c.Bars.Count).ToString(System.Globalization.CultureInfo.InvariantCulture) : null!;

    /// <summary>
    /// Kind bars sit side by side from the card's left edge, each spanning
    /// its own share of the card's height.
    /// </summary>
    private static string BarStyle(int i, CM.Bar b) => "left:" + RosterGeometry.Css(4 + i * 5) + ";top:" + RosterMarks.Pct(b.From * 100) + ";height:" + RosterMarks.Pct((b.To - b.From) * 100);

    /// <summary>A segment spans its own share of the card's height.</summary>
    private static string SegmentStyle(CM.Segment s) => "top:" + RosterMarks.Pct(s.From * 100) + ";height:" + RosterMarks.Pct((s.To - s.From) * 100);

    /// <summary>
    /// Staff supply bands; their travel rows are added to the card's hover.
    /// </summary>
    [Parameter] public System.Collections.Generic.IReadOnlyList<Raldalio.Client.Appointments.GridSpare.Band> Spares { get; set; } = [];
}
