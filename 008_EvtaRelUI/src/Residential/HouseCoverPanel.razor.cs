using System.Globalization;
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Residential;
using Raldalio.Core.Houses;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Residential;

/// <summary>
/// The side panel of a house's roster page, three tabs: Cover (the 24/7 view),
/// Hours (what this week's hours are running at) and Residents. It is a controlled
/// component, the page owns the tab and the window the manager has clicked, so the
/// grid can outline the same window the panel is about.
/// <para>
/// Every figure on it comes from the rules, and from the shifts the grid already
/// shows, so the panel and the grid cannot say different things.
/// </para>
/// </summary>
public class HouseCoverPanel : ComponentBase
{
    /// <summary>
    /// Tab keys. Strings rather than an enum so a restored view state can carry them.
    /// </summary>
    public const string CoverTab = "cover";
    /// <summary>
    /// See <see cref="CoverTab"/>.
    /// </summary>
    public const string HoursTab = "hours";
    /// <summary>
    /// See <see cref="CoverTab"/>.
    /// </summary>
    public const string ResidentsTab = "residents";

    /// <summary>
    /// The cover, staff, hours, pools and absences that make up the week. The same
    /// object the grid reads.
    /// </summary>
    [Parameter, EditorRequired] public ApptHouseRosterDto Roster { get; set; } = default!;

    /// <summary>
    /// The window the manager has clicked, an index into <see cref="Gaps"/> followed
    /// by <see cref="Shorts"/>, or null for none. The page owns it so the grid can
    /// outline that window at the same time.
    /// </summary>
    [Parameter] public int? Selected { get; set; }

    /// <summary>
    /// The shifts the page is showing. The Cover tab names who is on either side of
    /// an empty gap from these, the same rows the grid draws.
    /// </summary>
    [Parameter] public IReadOnlyList<ApptShiftCardDto> Counting { get; set; } = [];

    /// <summary>
    /// The gaps in 24/7 cover this week, worked out on the server so the panel and
    /// the banner on the page say the same thing. Each knows whether it has an open
    /// shift on it.
    /// </summary>
    [Parameter, EditorRequired] public IReadOnlyList<HouseRosterRules.Gap> Gaps { get; set; } = [];

    /// <summary>
    /// Where a resident is short of their own staff this week, listed after the gaps.
    /// </summary>
    [Parameter] public IReadOnlyList<HouseRosterRules.Shortfall> Shorts { get; set; } = [];

    /// <summary>
    /// Shift kinds by id, used only to name an open shift in a gap. An id that is missing reads as
    /// "shift".
    /// </summary>
    [Parameter] public IReadOnlyDictionary<int, ApptKindDto> Kinds { get; set; } = new Dictionary<int, ApptKindDto>();

    /// <summary>
    /// The open tab, one of <see cref="CoverTab"/>, <see cref="HoursTab"/> or
    /// <see cref="ResidentsTab"/>.
    /// </summary>
    [Parameter] public string Tab { get; set; } = CoverTab;

    /// <summary>
    /// Whether the manager can book, for the Fill, Book and resident buttons. The page
    /// decides.
    /// </summary>
    [Parameter] public bool CanBook { get; set; }

    /// <summary>
    /// Fires when a gap or shortfall is clicked, with its index. The page owns the
    /// value and re-renders with it.
    /// </summary>
    [Parameter] public EventCallback<int> OnSelect { get; set; }

    /// <summary>
    /// Fires with the tab key clicked. The page owns Tab and re-renders with it.
    /// </summary>
    [Parameter] public EventCallback<string> OnTab { get; set; }

    /// <summary>
    /// Opens the prompt for the open shift already drawn in the picked gap, so the
    /// manager can fill it.
    /// </summary>
    [Parameter] public EventCallback<ApptShiftCardDto> OnFill { get; set; }

    /// <summary>
    /// Books a carer for the picked window: the person, the window, and the shortfall
    /// it is for, or null when the window is a gap.
    /// </summary>
    public sealed record BookAsk(int WorkerId, DateTime Start, DateTime End, HouseRosterRules.Shortfall For = null);

    /// <summary>
    /// Fires only for a window with no open shift, from a candidate who fits and can be booked.
    /// </summary>
    [Parameter] public EventCallback<BookAsk> OnBook { get; set; }

    /// <summary>
    /// Opens the resident prompt for one of this week's resident appointments, to
    /// change it ("resident.time.edit") or remove it ("resident.time.remove").
    /// </summary>
    [Parameter] public EventCallback<(string Op, ApptResidentTimeDto Time)> OnResident { get; set; }

    /// <summary>
    /// Opens the resident appointment prompt to add staff to that appointment.
    /// </summary>
    [Parameter] public EventCallback<ApptResidentTimeDto> OnAddStaff { get; set; }

    /// <summary>
    /// Awake minutes from the server, or else summed over the staff and the visitors.
    /// </summary>
    private int AwakeMinutes => Roster.AwakeMinutes ?? Roster.Staff.Sum(s => s.HouseMinutes) + Roster.Visiting.Sum(s => s.HouseMinutes);

    /// <summary>
    /// This value comes from the server, or else it is summed the same way as AwakeMinutes.
    /// </summary>
    private int SleepoverCount => Roster.SleepoverCount ?? Roster.Staff.Sum(s => s.Sleepovers) + Roster.Visiting.Sum(s => s.Sleepovers);

    private int SleepoverMinutes => Roster.SleepoverMinutes ?? Roster.Staff.Sum(s => s.SleepoverMinutes) + Roster.Visiting.Sum(s => s.SleepoverMinutes);

    /// <summary>
    /// Hidden rows are dropped here rather than on the server.
    /// </summary>
    private static IEnumerable<ApptHouseStaffDto> Listed(IEnumerable<ApptHouseStaffDto> rows)
        => rows.Where(r => !r.Hidden);

    /// <summary>
    /// The gap the manager has clicked, or null. Bounds-checked, an index that has no
    /// gap behind it is no gap.
    /// </summary>
    private HouseRosterRules.Gap PickedGap
        => Selected is int i && i >= 0 && i < Gaps.Count ? Gaps[i] : null;

    /// <summary>
    /// Bounds-checked the same way, over the shortfalls listed after the gaps,
    /// one index space for the pair.
    /// </summary>
    private HouseRosterRules.Shortfall PickedShort
        => Selected is int i && i >= Gaps.Count && i < Gaps.Count + Shorts.Count ? Shorts[i - Gaps.Count] : null;

    /// <summary>
    /// Whatever the manager has picked, a gap or a shortfall, with the gap's open
    /// shift if it has one.
    /// </summary>
    private (DateTime Start, DateTime End, ApptShiftCardDto OpenSeat)? Picked
        => PickedGap is { } gap ? (gap.Start, gap.End, gap.OpenSeat) : PickedShort is { } short_ ? (short_.Start, short_.End, null) : null;

    /// <summary>
    /// The window to book or fill is the open shift's own times when there is one, and otherwise
    /// the gap or shortfall.
    /// </summary>
    private static (DateTime Start, DateTime End) Window(
        (DateTime Start, DateTime End, ApptShiftCardDto OpenSeat) g)
        => g.OpenSeat is { } s ? (s.Start, s.End) : (g.Start, g.End);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Every sequence number in this component is a literal, and no two call sites share one.
        // The render-tree diff matches frames by these numbers, so reusing a number in another
        // branch or loop makes it mismatch siblings. New elements need numbers that no other call
        // site uses.
        builder.OpenElement(0, "aside");
        builder.AddAttribute(1, "class", "hp rs-cvp");
        builder.AddAttribute(2, "aria-label", "Cover and hours");
        BuildTabs(builder);
        builder.AddMarkupContent(31, "\n");
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "rs-cvp-b");
        if (Tab == CoverTab)
        {
            BuildCover(builder);
        }
        else if (Tab == ResidentsTab)
        {
            BuildResidents(builder);
        }
        else
        {
            BuildHours(builder);
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildTabs(RenderTreeBuilder builder)
    {
        var coverCount = Gaps.Count + Shorts.Count;
        var residentCount = Roster.ResidentTimes.Count;

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "sdt");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "hp-tabs");
        builder.AddAttribute(7, "role", "tablist");
        builder.AddAttribute(8, "aria-label", "Panel");

        builder.OpenElement(9, "button");
        builder.AddAttribute(10, "type", "button");
        builder.AddAttribute(11, "role", "tab");
        builder.AddAttribute(12, "aria-selected", Tab == CoverTab ? "true" : "false");
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTab.InvokeAsync(CoverTab)));
        builder.AddMarkupContent(14, "\nCover");
        // The Cover count is gaps plus shortfalls, the same number of buttons the Cover tab lists.
        // Nothing is shown when it is zero.
        builder.AddContent(15, coverCount > 0 ? $" ({coverCount})" : "");
        builder.CloseElement();
        builder.AddMarkupContent(16, "\n");

        builder.OpenElement(17, "button");
        builder.AddAttribute(18, "type", "button");
        builder.AddAttribute(19, "role", "tab");
        builder.AddAttribute(20, "aria-selected", Tab == HoursTab ? "true" : "false");
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTab.InvokeAsync(HoursTab)));
        builder.AddContent(22, "Hours");
        builder.CloseElement();
        builder.AddMarkupContent(23, "\n");

        builder.OpenElement(24, "button");
        builder.AddAttribute(25, "type", "button");
        builder.AddAttribute(26, "role", "tab");
        builder.AddAttribute(27, "aria-selected", Tab == ResidentsTab ? "true" : "false");
        builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTab.InvokeAsync(ResidentsTab)));
        builder.AddMarkupContent(29, "\nResidents");
        builder.AddContent(30, residentCount > 0 ? $" ({residentCount})" : "");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The selected state and click of a gap or shortfall button, by its index.
    /// </summary>
    private void SelectAttributes(RenderTreeBuilder builder, int seq, int index)
    {
        // Selected and index share one space: 0 to Gaps.Count - 1 are gaps, then the shortfalls
        // follow. With 3 gaps and 2 shortfalls, index 4 is the second shortfall. Whoever changes
        // the order in which gaps and shortfalls are listed must change PickedGap and PickedShort
        // to match.
        var on = Selected == index;
        builder.AddAttribute(seq, "data-sel", on ? "1" : "0");
        builder.AddAttribute(seq + 1, "aria-pressed", on ? "true" : "false");
        // The lambda captures index by value as a parameter, so each button reports its own
        // position rather than the loop's last value.
        builder.AddAttribute(seq + 2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSelect.InvokeAsync(index)));
    }

    private static void Chip(RenderTreeBuilder builder, int seq, string label, string tone)
    {
        builder.OpenComponent<DsChip>(seq);
        builder.AddComponentParameter(seq + 1, "Label", label);
        builder.AddComponentParameter(seq + 2, "Tone", tone);
        builder.CloseComponent();
    }

    private void BuildCover(RenderTreeBuilder builder)
    {
        // With no gaps the panel confirms full cover. It names the minimum only when it is above
        // one, where "somebody" would understate it.
        if (Gaps.Count == 0)
        {
            builder.OpenElement(34, "p");
            builder.AddAttribute(35, "class", "rs-k");
            builder.AddContent(36, Roster.MinOnSite > 1
                ? $"Covered all week: at least {Roster.MinOnSite} are rostered on the site at every hour."
                : "Covered all week: somebody is rostered at every hour.");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(37, "span");
            builder.AddAttribute(38, "class", "rs-cvp-h");
            builder.AddContent(39, Gaps.Count == 1 ? "1 gap" : $"{Gaps.Count} gaps");
            builder.AddContent(40, " in 24/7 cover this week");
            builder.AddContent(41, Roster.MinOnSite > 1 ? $", {Roster.MinOnSite} on the site at all times" : "");
            builder.CloseElement();

            for (var g = 0; g < Gaps.Count; g++)
            {
                var gap = Gaps[g];
                builder.OpenElement(42, "button");
                builder.AddAttribute(43, "type", "button");
                builder.AddAttribute(44, "class", "rs-cvp-gap");
                SelectAttributes(builder, 45, g);
                builder.OpenElement(48, "b");
                builder.AddContent(49, HouseRosterRules.When(gap.Start, gap.End));
                builder.CloseElement();
                builder.AddMarkupContent(50, "\n");
                Chip(builder, 51, HouseRosterRules.Length(gap.Minutes), "bad");
                builder.AddMarkupContent(54, "\n");
                builder.OpenElement(55, "span");
                builder.AddAttribute(56, "class", "rs-k");
                builder.AddContent(57, GapLine(gap));
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        if (Shorts.Count > 0)
        {
            builder.AddMarkupContent(58, "<span class=\"rs-cvp-h\">Own staff short this week</span>");
            for (var k = 0; k < Shorts.Count; k++)
            {
                var shortfall = Shorts[k];
                builder.OpenElement(59, "button");
                builder.AddAttribute(60, "type", "button");
                builder.AddAttribute(61, "class", "rs-cvp-gap");
                // The shortfall's index is offset by Gaps.Count so it does not collide with a gap
                // index. PickedShort subtracts the same offset back.
                SelectAttributes(builder, 62, Gaps.Count + k);
                builder.OpenElement(65, "b");
                builder.AddContent(66, shortfall.Resident.Name);
                builder.AddMarkupContent(67, " · ");
                builder.AddContent(68, HouseRosterRules.When(shortfall.Start, shortfall.End));
                builder.CloseElement();
                builder.AddMarkupContent(69, "\n");
                Chip(builder, 70, HouseRosterRules.Length(shortfall.Minutes), "warn");
                builder.AddMarkupContent(73, "\n");
                builder.OpenElement(74, "span");
                builder.AddAttribute(75, "class", "rs-k");
                builder.AddContent(76, HouseRosterRules.ShortWords(shortfall));
                builder.AddContent(77, " with them");
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        // The picked window is resolved from the current Gaps and Shorts on each render. If the
        // lists shrink and Selected now points past them, Picked is null and the list of who can
        // take it is left out rather than throwing.
        if (Picked is { } picked)
        {
            BuildWhoCanTake(builder, picked);
        }
    }

    /// <summary>
    /// Who can take the picked window: a Fill button for an open shift already in it,
    /// then the house's staff, fewest hours first, each with a Book button where they
    /// fit and the window has no open shift.
    /// </summary>
    private void BuildWhoCanTake(RenderTreeBuilder builder, (DateTime Start, DateTime End, ApptShiftCardDto OpenSeat) picked)
    {
        // When the picked gap already has an open shift, the shift's own times are used rather
        // than the gap's. Candidates are then checked against, and shown for, the shift that would
        // actually be filled. The gap and the shift need not line up.
        var (from, to) = Window(picked);
        // This is null for a gap, so the heading and the Book label add " with ..." only for a
        // shortfall.
        var with = PickedShort?.Resident.Name;

        builder.OpenElement(78, "span");
        builder.AddAttribute(79, "class", "rs-cvp-h");
        builder.AddContent(80, "Who can take ");
        builder.AddContent(81, HouseRosterRules.When(from, to));
        builder.AddContent(82, with == null ? "" : " with " + with);
        builder.CloseElement();

        var seat = picked.OpenSeat;
        // When a gap has an open shift, the manager fills that shift instead of booking a new one,
        // so a Book button never appears beside a Fill button. The check on seat further down
        // keeps these two paths apart.
        if (seat is not null && CanBook)
        {
            builder.OpenElement(83, "button");
            builder.AddAttribute(84, "type", "button");
            builder.AddAttribute(85, "class", "ds-btn-primary");
            builder.AddAttribute(86, "data-size", "band");
            builder.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnFill.InvokeAsync(seat)));
            builder.AddContent(88, "Fill the open shift");
            builder.CloseElement();
        }

        builder.OpenElement(89, "span");
        builder.AddAttribute(90, "class", "rs-k");
        builder.AddContent(91, "Only staff assigned to ");
        builder.AddContent(92, Roster.IsSite ? "the site's houses" : "this house");
        builder.AddContent(93, ", fewest hours first.");
        builder.CloseElement();
        builder.AddMarkupContent(94, "\n");

        builder.OpenElement(95, "div");
        builder.AddAttribute(96, "class", "rs-cvp-list");
        // Candidates are checked against the house's own shifts and the site's shifts together. A
        // carer already working elsewhere on the site in that window is then not offered as free.
        // Hidden staff are dropped before the check, so they never show as candidates.
        foreach (var c in HouseRosterRules.WhoCanTake(from, to, Listed(Roster.Staff), [.. Roster.Shifts, .. Roster.SiteShifts], Roster.Absences))
        {
            builder.OpenElement(97, "div");
            builder.AddAttribute(98, "class", "rs-cvp-who");
            builder.AddAttribute(99, "data-k", CoverTab);
            builder.OpenElement(100, "b");
            builder.AddContent(101, c.Staff.Name);
            builder.CloseElement();
            builder.AddMarkupContent(102, "\n");
            builder.OpenElement(103, "span");
            builder.AddAttribute(104, "class", "rs-k");
            builder.AddContent(105, HouseRosterRules.Rostered(c.Staff));
            builder.CloseElement();
            builder.AddMarkupContent(106, "\n");
            builder.OpenElement(107, "span");
            builder.AddAttribute(108, "class", "rs-cvp-fit");
            Chip(builder, 109, c.Words, FitTone(c.Fit));

            // Only a Rostered or Overtime fit gets a Book button. Any other fit is shown with its
            // chip but cannot be booked from here.
            var fits = c.Fit is HouseRosterRules.Fit.Rostered or HouseRosterRules.Fit.Overtime;
            if (fits && seat is null && CanBook && c.Staff.Bookable)
            {
                builder.OpenElement(112, "button");
                builder.AddAttribute(113, "type", "button");
                builder.AddAttribute(114, "class", "ds-btn-text rs-cvp-book");
                builder.AddAttribute(115, "aria-label", $"Book {c.Staff.Name}, {HouseRosterRules.When(from, to)}{(with == null ? "" : " with " + with)}");
                // The captured from, to and PickedShort are read when the click fires, not when
                // the button is built. PickedShort is a property read again in the handler, so it
                // reflects Selected at the time of the click.
                builder.AddAttribute(116, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnBook.InvokeAsync(new BookAsk(c.Staff.UserId, from, to, PickedShort))));
                builder.AddContent(117, "Book");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void BuildResidents(RenderTreeBuilder builder)
    {
        builder.OpenElement(118, "span");
        builder.AddAttribute(119, "class", "rs-k");
        builder.AddContent(120, "Appointments with no staff, and time away. They do not count for cover.");
        // The hint names the ways to add an appointment. It shows only when the manager can book
        // and there is at least one resident and one reason to choose, since either list being
        // empty leaves nothing to add with.
        builder.AddContent(121, CanBook && Roster.AppointmentResidents.Count > 0 && Roster.ResidentReasons.Count > 0
            ? " Add one with Resident appointment at the top, or drag along a day's Residents row."
            : "");
        builder.CloseElement();
        builder.AddMarkupContent(122, "\n");
        builder.AddMarkupContent(123, "<span class=\"rs-cvp-h\">The residents this week</span>");
        // The empty message goes before the list, and the list wrapper is still emitted, so the
        // element structure is the same whether or not there are appointments.
        if (Roster.ResidentTimes.Count == 0)
        {
            builder.AddMarkupContent(124, "<p class=\"rs-k\">No appointments or time away this week.</p>");
        }

        builder.OpenElement(125, "div");
        builder.AddAttribute(126, "class", "rs-cvp-list");
        foreach (var time in Roster.ResidentTimes)
        {
            builder.OpenElement(127, "div");
            builder.AddAttribute(128, "class", "rs-cvp-who");
            builder.OpenElement(129, "b");
            builder.AddContent(130, time.Name);
            builder.CloseElement();
            builder.AddMarkupContent(131, "\n");
            Chip(builder, 132, time.Away ? "Away" : "No staff", time.Away ? "warn" : "neutral");
            builder.AddMarkupContent(135, "\n");
            builder.OpenElement(136, "span");
            builder.AddAttribute(137, "class", "rs-k");
            builder.AddContent(138, HouseFlows.ResidentTimeLine(time));
            builder.CloseElement();

            if (time.Note is { Length: > 0 } note)
            {
                builder.OpenElement(139, "span");
                builder.AddAttribute(140, "class", "rs-k rs-cvp-note");
                builder.AddContent(141, note);
                builder.CloseElement();
            }

            // Time away gets no actions here, only appointments the server marks as changeable.
            // The Change and Remove buttons pass the operation keys that the resident prompt
            // dispatches on.
            if (time.CanChange && !time.Away)
            {
                builder.OpenElement(142, "span");
                builder.AddAttribute(143, "class", "rs-cvp-acts");

                builder.OpenElement(144, "button");
                builder.AddAttribute(145, "type", "button");
                builder.AddAttribute(146, "class", "ds-btn-text");
                builder.AddAttribute(147, "aria-label", "Add staff to " + time.Name + "'s appointment, " + HouseFlows.ResidentTimeLine(time));
                builder.AddAttribute(148, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAddStaff.InvokeAsync(time)));
                builder.AddContent(149, "Add staff");
                builder.CloseElement();
                builder.AddMarkupContent(150, "\n");

                builder.OpenElement(151, "button");
                builder.AddAttribute(152, "type", "button");
                builder.AddAttribute(153, "class", "ds-btn-text");
                builder.AddAttribute(154, "aria-label", "Change " + time.Name + "'s appointment");
                builder.AddAttribute(155, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnResident.InvokeAsync(("resident.time.edit", time))));
                builder.AddContent(156, "Change");
                builder.CloseElement();
                builder.AddMarkupContent(157, "\n");

                builder.OpenElement(158, "button");
                builder.AddAttribute(159, "type", "button");
                builder.AddAttribute(160, "class", "ds-btn-text");
                builder.AddAttribute(161, "aria-label", "Remove " + time.Name + "'s appointment");
                builder.AddAttribute(162, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnResident.InvokeAsync(("resident.time.remove", time))));
                builder.AddContent(163, "Remove");
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void BuildHours(RenderTreeBuilder builder)
    {
        // Pool numbers 164–194 sit in BuildPool between this wrapper and the totals that start at
        // 195, so the numbers still rise in the order the elements are output.
        if (Roster.Pools.Count > 0)
        {
            builder.OpenElement(164, "div");
            builder.AddAttribute(165, "class", "rs-pools");
            foreach (var pool in Roster.Pools)
            {
                BuildPool(builder, pool);
            }
            builder.CloseElement();
        }

        builder.OpenElement(195, "div");
        builder.AddAttribute(196, "class", "rs-cvp-tot");

        builder.OpenElement(197, "div");
        builder.OpenElement(198, "b");
        builder.AddContent(199, HouseRosterRules.Hours(AwakeMinutes));
        builder.CloseElement();
        builder.AddMarkupContent(200, "<span class=\"rs-k\">Awake</span>");
        builder.CloseElement();
        builder.AddMarkupContent(201, "\n");

        builder.OpenElement(202, "div");
        builder.OpenElement(203, "b");
        builder.AddContent(204, SleepoverCount);
        builder.CloseElement();
        builder.OpenElement(205, "span");
        builder.AddAttribute(206, "class", "rs-k");
        builder.AddContent(207, SleepoverCount == 1 ? "Sleepover" : "Sleepovers");
        builder.AddContent(208, SleepoverMinutes > 0 ? " (" + HouseRosterRules.Hours(SleepoverMinutes) + ")" : "");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(209, "\n");

        builder.OpenElement(210, "div");
        builder.OpenElement(211, "b");
        builder.AddContent(212, HouseRosterRules.Hours(AwakeMinutes + SleepoverMinutes));
        builder.CloseElement();
        builder.AddMarkupContent(213, "<span class=\"rs-k\">Total hours, awake and sleepover</span>");
        builder.CloseElement();
        builder.AddMarkupContent(214, "\n");

        builder.OpenElement(215, "div");
        builder.OpenElement(216, "b");
        // Open shifts are the house's own unassigned shifts that the grid draws. Site shifts are
        // not counted here.
        builder.AddContent(217, Roster.Shifts.Count(c => c.WorkerId is null && HouseRosterRules.Drawn(c)));
        builder.CloseElement();
        builder.AddMarkupContent(218, "<span class=\"rs-k\">Open shifts</span>");
        builder.CloseElement();

        builder.CloseElement();

        // The single awake-hours budget chip appears only when there are no pools, since pools
        // carry their own funded and used figures. The weekly budget is passed only for a site.
        // For a single house it is null, which leaves it to Budget whether there is anything to
        // show.
        if (Roster.Pools.Count == 0
            && HouseRosterRules.Budget(AwakeMinutes, Roster.IsSite ? Roster.WeeklyBudgetHours : null) is { } budget)
        {
            builder.OpenElement(219, "div");
            builder.AddAttribute(220, "class", "rs-cvp-bud");
            builder.AddMarkupContent(221, "<span class=\"rs-k\">Awake hours this week</span>\n");
            // Item2 marks the budget as exceeded and turns the chip to a warning.
            Chip(builder, 222, budget.Item1, budget.Item2 ? "warn" : "neutral");
            builder.CloseElement();
        }

        builder.OpenElement(225, "span");
        builder.AddAttribute(226, "class", "rs-cvp-h");
        builder.AddContent(227, "The ");
        builder.AddContent(228, Roster.IsSite ? "site's" : "house's");
        builder.AddContent(229, " staff this week");
        builder.CloseElement();
        builder.AddMarkupContent(230, "\n");

        builder.OpenElement(231, "div");
        builder.AddAttribute(232, "class", "rs-cvp-list");
        foreach (var staff in HouseRosterRules.ByHours(Listed(Roster.Staff)))
        {
            builder.OpenElement(233, "div");
            builder.AddAttribute(234, "class", "rs-cvp-who");
            builder.AddAttribute(235, "data-k", HoursTab);
            builder.OpenElement(236, "b");
            builder.AddContent(237, staff.Name);
            builder.CloseElement();
            builder.AddMarkupContent(238, "\n");
            builder.OpenElement(239, "span");
            builder.AddAttribute(240, "class", "rs-k");
            builder.AddContent(241, HouseRosterRules.Rostered(staff));
            builder.CloseElement();
            builder.CloseElement();
        }
        // This checks all staff rows, hidden ones included. A house whose staff are all hidden
        // shows an empty list without this message.
        if (Roster.Staff.Count == 0)
        {
            builder.OpenElement(242, "p");
            builder.AddAttribute(243, "class", "rs-k");
            builder.AddContent(244, "Nobody is on ");
            builder.AddContent(245, Roster.IsSite ? "the staff of the site's houses. Add them in each house's" : "this house's staff. Add them in the");
            builder.AddContent(246, " Staff tab.");
            builder.CloseElement();
        }
        builder.CloseElement();

        // Visitors count toward the site's hours through AwakeMinutes and the sleepover totals, so
        // they are listed here even though they are not offered as candidates to take a gap.
        if (Listed(Roster.Visiting).Any())
        {
            builder.AddMarkupContent(247, "<span class=\"rs-cvp-h\">Others on shifts that count toward the site's hours</span>\n");
            builder.OpenElement(248, "div");
            builder.AddAttribute(249, "class", "rs-cvp-list");
            foreach (var visitor in HouseRosterRules.ByHours(Listed(Roster.Visiting)))
            {
                builder.OpenElement(250, "div");
                builder.AddAttribute(251, "class", "rs-cvp-who");
                builder.AddAttribute(252, "data-k", HoursTab);
                builder.OpenElement(253, "b");
                builder.AddContent(254, visitor.Name);
                builder.CloseElement();
                builder.AddMarkupContent(255, "\n");
                builder.OpenElement(256, "span");
                builder.AddAttribute(257, "class", "rs-k");
                builder.AddContent(258, HouseRosterRules.Rostered(visitor));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }

    /// <summary>
    /// One hour pool: its title and what is left, a bar of used and over, and its lines.
    /// </summary>
    private void BuildPool(RenderTreeBuilder builder, ApptHourPoolDto pool)
    {
        // Whether the pool is over decides the warn tone on the whole card. The bar draws its
        // overrun as a separate segment.
        var over = HourPoolRules.Over(pool.FundedMinutes, pool.UsedMinutes);
        var (figure, unit) = HouseRosterRules.PoolLeft(pool);
        var (usedWidth, overWidth) = HouseRosterRules.PoolBar(pool);
        var (line, small) = HouseRosterRules.PoolLines(pool);

        builder.OpenElement(166, "div");
        builder.AddAttribute(167, "class", "rs-pool");
        // A null value leaves data-t off when the pool is not over, so the selector sees no
        // attribute rather than an empty one.
        builder.AddAttribute(168, "data-t", over ? "warn" : null);

        builder.OpenElement(169, "div");
        builder.AddAttribute(170, "class", "rs-pool-hd");
        builder.OpenElement(171, "b");
        builder.AddContent(172, HouseRosterRules.PoolTitle(pool, Roster.IsSite));
        builder.CloseElement();
        builder.OpenElement(173, "span");
        builder.AddAttribute(174, "class", "rs-pool-fig");
        builder.OpenElement(175, "b");
        builder.AddContent(176, figure);
        builder.CloseElement();
        builder.AddContent(177, " ");
        builder.AddContent(178, unit);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(179, "\n");

        builder.OpenElement(180, "span");
        builder.AddAttribute(181, "class", "rs-pool-bar");
        builder.AddAttribute(182, "role", "img");
        builder.AddAttribute(183, "aria-label", HouseRosterRules.PoolBarLabel(pool));
        builder.OpenElement(184, "span");
        // Widths are written with the invariant culture. In a culture that uses a decimal comma,
        // 12.5 would become "12,5%", which CSS ignores.
        builder.AddAttribute(185, "style", "width:" + usedWidth.ToString(CultureInfo.InvariantCulture) + "%");
        builder.CloseElement();
        if (overWidth > 0d)
        {
            builder.OpenElement(186, "span");
            builder.AddAttribute(187, "data-k", "over");
            builder.AddAttribute(188, "style", "width:" + overWidth.ToString(CultureInfo.InvariantCulture) + "%");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(189, "\n");

        builder.OpenElement(190, "span");
        builder.AddAttribute(191, "class", "rs-pool-line");
        builder.AddContent(192, line);
        if (small != null)
        {
            builder.OpenElement(193, "small");
            builder.AddContent(194, small);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// What to say about a gap: the open shift already in it, how many are on the site
    /// when it is short rather than empty, and otherwise who is rostered either side.
    /// </summary>
    private string GapLine(HouseRosterRules.Gap g)
    {
        if (g.OpenSeat is { } seat)
        {
            return "Open shift: " + (Kinds.GetValueOrDefault(seat.KindId)?.Name ?? "shift") + ", " + HouseRosterRules.When(seat.Start, seat.End);
        }
        // A gap with some people on site is short of the minimum, not empty, so the line gives the
        // headcount against MinOnSite, for example "1 of 2 on the site", rather than neighbours.
        if (g.On > 0)
        {
            return $"{g.On} of {Roster.MinOnSite} on the site";
        }

        // The neighbours come from the shifts the page shows, so the names match the grid. Before
        // is the covering shift that ends latest at or before the gap starts. After is the one
        // that starts earliest at or after the gap ends. If either is missing, such as a gap at
        // the edge of the week, the line reads "Nobody rostered".
        var before = Counting.Where(c => HouseRosterRules.Covers(c) && c.End <= g.Start).MaxBy(c => c.End);
        var after = Counting.Where(c => HouseRosterRules.Covers(c) && c.Start >= g.End).MinBy(c => c.Start);
        return before is not null && after is not null
            ? $"Between {First(before.WorkerName)} (to {SeriesRules.Clock(before.End)}) and {First(after.WorkerName)} (from {SeriesRules.Clock(after.Start)})"
            : "Nobody rostered";
    }

    /// <summary>
    /// The first word of a name keeps the gap line short: "Ana Silva" becomes "Ana". A null name,
    /// such as a shift with no worker name, reads as "someone".
    /// </summary>
    private static string First(string name) => name?.Split(' ', 2)[0] ?? "someone";

    /// <summary>
    /// Only Rostered and Overtime get a coloured tone, matching the fits that can be booked. Every
    /// other fit is neutral.
    /// </summary>
    private static string FitTone(HouseRosterRules.Fit fit) => fit switch
    {
        HouseRosterRules.Fit.Rostered => "info",
        HouseRosterRules.Fit.Overtime => "warn",
        _ => "neutral",
    };
}
