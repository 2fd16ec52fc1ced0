using Raldalio.Application.DTOs.AppointmentCentre;

namespace Raldalio.Client.Appointments;

/// Month timeline geometry: pure arithmetic over measured values, so it is testable without a browser.
public static class GridCards
{
    /// Narrowest the span between a card's start line and its name can be, set in em.
    public const int MonthStartEmFrom = 5;

    /// <summary>
    /// Widest the span between a card's start line and its name can be, set in em; longer time and
    /// word pairs are cut off at this value.
    /// </summary>
    public const int MonthStartEmTo = 30;

    /// Width of the month header name, set in em.
    public const double MonthNameEm = 1.8;

    /// <summary>
    /// The span is rounded up to a multiple of this, so cards with nearly equal text share one
    /// start column.
    /// </summary>
    public const double MonthStartEmStep = 0.25;

    /// Where a click on a card opens it.
    public enum Opens
    {
        Popup, // a card that opens through the popup
        Shift, // a whole shared shift
        Visit, // anything else
        Menu = Popup,
    }

    /// <summary>
    /// Order matters: a popup card opens through the popup even when it is a shared shift.
    /// </summary>
    public static Opens OpenOf(RosterCardModel.Content c) =>
        c.OpensPopup ? Opens.Popup :
        c.Kind == RosterCardModel.CardKind.SharedShift ? Opens.Shift :
        Opens.Visit;

    /// Whether a card can join the group being gathered.
    public static bool Pickable(RosterCardModel.Content c, RosterContext ctx) => WhyNotPickable(c, ctx) is null;

    /// Why a card cannot join the group being gathered, or null when it can. A member is a
    /// single named shift on a staff member's roster.
    public static string? WhyNotPickable(RosterCardModel.Content c, RosterContext ctx)
    {
        // The checks run from broadest to narrowest, so the reason given is the first one that
        // applies.
        if (ctx.Side != RosterSide.Staff)
            return "A group is made on the staff member's roster, not a client's";
        if (c.Kind == RosterCardModel.CardKind.SharedShift)
            return "A shared shift is a group already";
        if (c.Kind == RosterCardModel.CardKind.JoinedShift)
            return "That is a joined shift already";
        // Checked before Members[0] is read below, which guarantees that exactly one member
        // exists.
        if (c.Kind != RosterCardModel.CardKind.Shift || c.Members.Count != 1)
            return "Pick one shift at a time";
        if (c.Leave)
            return "That shift is taken by leave";
        if (c.CannotCome)
            return "The staff member cannot come to that shift";
        if (c.Planned)
            return "That is blocked-out time, not a shift";
        if (c.Outlook)
            return "That is in Outlook, not a shift";
        if (c.Members[0].WorkerId is null)
            return "An open shift has no staff member to group by";
        if (c.Cancelled)
            return "That shift is cancelled";
        // A shift that has begun cannot be joined any more than one the day has left behind.
        if (c.Start <= ctx.Now)
            return "That shift is under way: it cannot be grouped now";
        // Reaching here means every bar above was passed.
        return null;
    }

    /// What a card says when spoken: its tip, with each mark it carries as its own segment.
    public static string AccessibleName(RosterCardModel.Content c, bool picked)
    {
        var parts = new List<string> { c.Tip };
        var word = c.Word;
        // The word leads the spoken name, but only when the tip does not already say it, so it is
        // never read twice.
        if (!string.IsNullOrEmpty(word) && !c.Tip.Contains(word, StringComparison.Ordinal)) parts.Insert(0, word);
        if (c.Routines && c.RoutinesTip is { } routines) parts.Add(routines);
        if (c.Over && c.OverTip is { } over) parts.Add(over);
        if (c.Agency) parts.Add("Agency");
        if (RosterTwoPlaces.Spoken(c) is { } twoPlaces) parts.Add(twoPlaces);
        if (!c.Paid) parts.Add("Unpaid");
        if (c.Approved || c.NotPaidMark) parts.Add("Approved");
        if (c.PayClosed) parts.Add("Paid");
        // A tail card carries ghosts but takes no Shift+Enter, so the hint is left off it.
        if (c.Ghosts.Count > 0 && c.Kind != RosterCardModel.CardKind.Tail) parts.Add("Shift+Enter shows what happened");
        if (picked) parts.Add("Picked for a group");
        return string.Join(" · ", parts);
    }

    /// The heading of a card's right-click menu: what the card is, then its date and who it concerns.
    public static (string Title, string Sub) MenuHead(RosterCardModel.Content c, RosterContext ctx)
    {
        var date = c.Start.ToString("ddd d MMM", RosterView.En);
        // On a client's roster a shared shift falls through and is headed by its first member like
        // any other card.
        if (c.Kind == RosterCardModel.CardKind.SharedShift && ctx.Side == RosterSide.Staff) return ("Shared shift", date);
        var v = c.Members.Count > 0 ? c.Members[0] : null;
        if (v is null) return (c.Title + " · " + c.Time, date);
        var title = ctx.Side == RosterSide.Client
            ? (RosterCardModel.DrawnClient(v, ctx)?.Name ?? c.Title) + " · " + c.Time
            : c.Title + " · " + c.Time;
        var sub = string.Join(" · ", new[] { date, RosterCardModel.Who(v), v.KindName }.Where(x => !string.IsNullOrEmpty(x)));
        return (title, sub);
    }

    /// The heading of one visit's right-click menu.
    public static (string Title, string Sub) MenuHead(LayoutVisit v, RosterContext ctx)
    {
        var span = RosterView.Span(v.Start, v.End);
        var party = ctx.Side != RosterSide.Client
            ? RosterCardModel.OtherParty(v, ctx)
            : RosterCardModel.DrawnClient(v, ctx)?.Name ?? RosterCardModel.OtherParty(v, ctx);
        var sub = string.Join(" · ", new[] { v.Start.ToString("ddd d MMM", RosterView.En), RosterCardModel.Who(v), v.KindName }.Where(x => !string.IsNullOrEmpty(x)));
        return (party + " · " + span, sub);
    }

    /// The heading for empty time on a day.
    public static (string Month, string Date) SlotHead(DateTime day) =>
        (day.ToString("dddd d MMMM", RosterView.En), "Empty time");

    /// Where a drag in hand sits on a day's timeline and what it says to the person, or null
    /// when it does not touch that day.
    public static DraftPiece? Draft(DateTime day, DateTime start, DateTime end, IEnumerable<LayoutVisit> sameWorker)
    {
        var from = day.Date;
        // A drag of zero or negative length, or one wholly outside the day, yields null.
        if (end <= start || end <= from || start >= from.AddDays(1)) return null;
        // Minutes from midnight of the drag's own start date, which can be the day before for a
        // drag crossing midnight.
        var a = (start - start.Date).TotalMinutes;
        var label = RosterGeometry.DragLabel(start.Date, a, a + (end - start).TotalMinutes, sameWorker);
        return new DraftPiece(RosterGeometry.MinutesInto(from, start), RosterGeometry.MinutesInto(from, end), label,
            label.Contains(" · overlaps ", StringComparison.Ordinal));
    }

    /// 8px margin from each window edge, keeping the coordinates inside the visible area.
    public static (double X, double Y) Clamp(double x, double y, double width, double height, double windowWidth, double windowHeight) =>
        (Math.Max(8, Math.Min(x, windowWidth - width - 8)), Math.Max(8, Math.Min(y, windowHeight - height - 8)));

    /// Up to two decimal places in the invariant culture, which is the only form CSS reads.
    public static string MonthStartAttr(double em) => em.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);

    /// Where a card's name should start, in em, from the measured widths of its time and word.
    public static double MonthStartEm(string start, string word, bool repeat)
    {
        // The fixed terms are em widths of the padding and gaps around the time; the name width is
        // always included.
        var clearance = 1.0714285714285714 + TextEm(start, false) + 0.35714285714285715 + MonthNameEm;
        if (repeat) clearance += 1.1571428571428573;
        if (!string.IsNullOrEmpty(word)) clearance += 0.35714285714285715 + TextEm(word, true);
        // Rounded up to the next step, with a small tolerance so a value that lands exactly on a
        // step stays there.
        var step = Math.Ceiling(clearance / MonthStartEmStep - 1e-09) * MonthStartEmStep;
        return Math.Clamp(step, MonthStartEmFrom, MonthStartEmTo);
    }

    /// <summary>
    /// An estimate of rendered width from rough per-character widths, in em. Arm order matters: 'm'
    /// and the unbolded 'a' must come before the letter ranges. For example, "10:30" is 0.6·4 + 0.3
    /// = 2.7 em.
    /// </summary>
    internal static double TextEm(string s, bool bold)
    {
        if (string.IsNullOrEmpty(s)) return 0;
        var em = 0.0;
        foreach (var c in s)
        {
            em += c switch
            {
                >= '0' and <= '9' => 0.6,
                'I' or 'f' or 'i' or 'j' or 'l' or 'r' or 't' => 0.34,
                'M' or 'W' or 'w' => 0.9,
                'm' => bold ? 0.9 : 0.87,
                'a' when !bold => 0.53,
                >= 'A' and <= 'Z' => 0.7,
                >= 'a' and <= 'z' => 0.56,
                '.' or ':' or ',' or '\'' => 0.3,
                ' ' => 0.28,
                '·' => 0.36,
                _ => 0.6,
            };
        }
        // Bold text is taken as 6% wider overall.
        return em * (bold ? 1.06 : 1);
    }

    /// A drag in hand on a day's timeline, in minutes from the day's start.
    public sealed record DraftPiece(double Start, double End, string Label, bool Overlaps)
    {
        public double TopPx(double quarterPx) => RosterGeometry.TopPx(Start, quarterPx);
        public double HeightPx(double quarterPx) => RosterGeometry.HeightPx(End - Start, quarterPx);
    }
}
