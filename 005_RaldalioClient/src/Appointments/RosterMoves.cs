
namespace Raldalio.Client.Appointments;

/// <summary>
/// Moving a shift by hand: arithmetic, landing places and prose.
/// Nothing here renders or reads the clock: the clicked page owns Local.
/// </summary>
public static class RosterMoves
{
    /// <summary>Step for a keyboard arrow, Home and End: a quarter of an hour.</summary>
    public const int StepMinutes = 15;

    /// <summary>Title of a movable card on the vertical grid.</summary>
    public const string MoveHint = "Drag to move. Drag the top or bottom edge to change the time.";

    /// <summary>
    /// Title of a drag on the horizontal map: the time sits on the left and
    /// right edges there, as it does on top and bottom vertically.
    /// </summary>
    public const string MoveHintAlong = "Drag to move. Drag the left or right edge to change the time.";

    /// <summary>Words a title carries where now held the move.</summary>
    public const string HeldWords = "cannot start before now";

    /// <summary>The drag a key code names.</summary>
    public static Mode? ModeOf(string code) => code switch
    {
        "m" => Mode.Move,
        "s" => Mode.Start,
        "e" => Mode.End,
        _ => null,
    };

    /// <summary>Whether the seam panel may move a card: a single own shift, nothing else.</summary>
    public static bool Movable(RosterCardModel.Content c, RosterContext ctx) =>
        (c.Kind is RosterCardModel.CardKind.Visit or RosterCardModel.CardKind.Assigned)
        && !c.OpensPopup
        && c.Members.Count == 1
        && !c.Cancelled && !c.Leave && !c.Planned
        && c.Invoiced == null
        && c.Members[0].Phase != VisitPhase.Removed;

    /// <summary>
    /// The cause behind a lit amber seam: the one reason a card cannot
    /// move, or null where none is known.
    /// </summary>
    public static string? NotMovableWhy(RosterCardModel.Content c) => c.Kind switch
    {
        RosterCardModel.CardKind.JoinedShift =>
            "A joined shift is not dragged: open it and change each shift in Edit.",
        RosterCardModel.CardKind.Run or RosterCardModel.CardKind.Overlap or RosterCardModel.CardKind.Together or RosterCardModel.CardKind.Stack =>
            "Several shifts share this card, so it is not dragged: open it to change one.",
        _ => null,
    };

    /// <summary>
    /// A card's title while the cursor sits on it: the drag's hint on
    /// a movable block, the reason it cannot move where one of its visits is
    /// editable, else null.
    /// </summary>
    public static string? Hint(RosterCardModel.Content c, RosterContext ctx, IReadOnlySet<string> editable, bool along = false)
    {
        if (!editable.Contains(c.Key) || !Movable(c, ctx))
            return c.Members.Any(m => editable.Contains(m.Key)) ? NotMovableWhy(c) : null;
        return along ? MoveHintAlong : MoveHint;
    }

    /// <summary>
    /// Which edges of a card the drag may move. A card within one day moves
    /// both; a card running past midnight keeps fixed an edge that the drawn
    /// column cuts off, unless that edge sits on midnight itself.
    /// </summary>
    public static (bool Start, bool End) Edges(RosterCardModel.Content c, double drawnStart, double drawnEnd)
    {
        // A shift within one calendar day lets both edges be dragged.
        if (c.End.AddTicks(-1).Date <= c.Start.Date) return (true, true);
        // The start edge is drawn only where the column shows it; 0.5 minutes tolerates drawing
        // rounding at the column top.
        var start = drawnStart >= 0.5 || c.Start.TimeOfDay == TimeSpan.Zero;
        // Same for the end against the column bottom at 1440 minutes; an end exactly on midnight
        // stays movable.
        var end = drawnEnd <= 1439.5 || c.End.TimeOfDay == TimeSpan.Zero;
        return (start, end);
    }

    /// <summary>
    /// Where a card lands: its own day move, by a whole number of quarter
    /// hours, its length kept while it still fits that day. A shift that has
    /// not started yet is not moved to before the next quarter hour from now.
    /// </summary>
    public static (DateTime Start, DateTime End) Span(DateTime start, DateTime end, Mode mode, DateTime toDay, double deltaMinutes, DateTime? now = null, DateTime? fromDay = null)
    {
        var p = Place(start, end, mode, toDay, deltaMinutes, now, fromDay);
        return (p.Start, p.End);
    }

    /// <summary>
    /// <see cref="Span"/> with whether now held it, so the page can say the
    /// shift <c>cannot start before now</c> once. A drag across lanes passes the day the
    /// card's own lane shows as <paramref name="fromDay"/>, so the minutes carry across the days it passes.
    /// </summary>
    public static Placed Place(DateTime start, DateTime end, Mode mode, DateTime toDay, double deltaMinutes, DateTime? now = null, DateTime? fromDay = null)
    {
        // Rounds the drag to whole quarter hours: 22 minutes becomes 15, 23 becomes 30. Math.Round
        // uses banker's rounding, so exactly 7.5 minutes rounds to 0 and 22.5 to 30.
        var shift = TimeSpan.FromMinutes(Math.Round(deltaMinutes / StepMinutes) * StepMinutes);
        var men = TimeSpan.FromMinutes(StepMinutes);
        var day = start.Date;
        // The last day the shift covers: one tick back from the end, so a shift ending exactly at
        // midnight counts as within its start day.
        var last = end.AddTicks(-1).Date;
        // Only a shift that starts after now is held; one already started may move freely. The
        // floor is the next quarter hour, but never later than the shift's own start, so a drag
        // that leaves it in place is never pushed forward.
        DateTime? keepEnd = now is { } n && start > n ? Earlier(NextStep(n), start) : null;
        switch (mode)
        {
            case Mode.Start:
                // A start may go no earlier than the start day's midnight and must leave at least
                // a quarter hour before the end.
                var t = Clamp(start + shift, day, end - men);
                // When now holds the start, only the start moves to the floor; the end stays, so
                // the shift shortens.
                return keepEnd is { } k1 && t < k1 ? new Placed(k1, end, true) : new Placed(t, end, false);
            case Mode.End:
                // An end keeps at least a quarter hour after the start and goes no later than
                // midnight after the last covered day.
                var e = Clamp(end + shift, start + men, last.AddDays(1));
                return new Placed(start, e, false);
            default: // Move
                var length = end - start; // what the card is long
                var grid = fromDay.GetValueOrDefault(day).Date;
                // The landing day shifted back by however many days the dragged lane sits from the
                // card's own start day, so a card drawn in a later lane keeps its offset. With
                // equal days this is toDay itself.
                var left = toDay.Date - (grid - day);
                // The latest start allowed. A shift within one day must end by midnight of the
                // landing day; one running past midnight may start as late as a quarter hour
                // before that midnight.
                var midnight = last > day ? left.AddDays(1) - men : left.AddDays(1) - length;
                var t2 = Clamp(left + (start - day) + shift, left, midnight);
                // A held move keeps the length, so both edges land past the floor.
                return keepEnd is { } k2 && t2 < k2 ? new Placed(k2, k2 + length, true) : new Placed(t2, t2 + length, false);
        }
    }

    /// <summary>The quarter hour a drag may land on: <paramref name="t"/> itself where it sits on one, else the next.</summary>
    public static DateTime NextStep(DateTime t)
    {
        var step = TimeSpan.FromMinutes(StepMinutes).Ticks;
        // Ticks remainder against a quarter hour; the Kind is carried over so a local or UTC time
        // keeps its kind.
        var extra = t.Ticks % step;
        return extra == 0 ? t : new DateTime(t.Ticks - extra + step, t.Kind);
    }

    /// <summary>
    /// The title a dropped card reads as: the day it lands on where
    /// that is not its own, the drag label against the worker's other
    /// visits, and the held words where now held it.
    /// </summary>
    public static string Label(LayoutVisit visit, DateTime start, DateTime end, IEnumerable<LayoutVisit> sameWorker, bool held = false)
    {
        var day = start.Date;
        // The worker's other visits exclude this one, so a card never reports overlapping itself.
        var label = RosterGeometry.DragLabel(day, (start - day).TotalMinutes, (end - day).TotalMinutes, sameWorker.Where(v => v.Key != visit.Key));
        // The day prefix appears only when the card lands on a day other than its own start day.
        return (day == visit.Start.Date ? "" : RosterView.DayHead(day) + " · ") + label + (held ? " · " + HeldWords : "");
    }

    /// <summary>
    /// Where a move ends across lanes: a move into another lane of
    /// the same row lands on that lane's day, any other drag stays on the
    /// lane it started in. Null where the visit or its lane is unknown.
    /// </summary>
    public static Landing? OnLane(string key, Mode mode, string fromLane, string toLane, double a, double b, IReadOnlyList<LayoutVisit> visits, DateTime? now = null)
    {
        if (visits.FirstOrDefault(x => x.Key == key) is not { } v || TeamLanes.Lane(fromLane) is not (var origin, var originRow)) return null;
        var lane = fromLane;
        var fromDay = origin;
        // Only a move to a lane in the same row changes the day; start and end drags, and drops
        // into another row, stay on the original lane.
        if (mode == Mode.Move && toLane != fromLane && TeamLanes.Lane(toLane) is (var toDay, var toRow) && toRow == originRow) (lane, fromDay) = (toLane, toDay);
        // The fractions a and b are parts of a day; times 1440 gives minutes, so a drag of 0.25 is
        // 360 minutes.
        var p = Place(v.Start, v.End, mode, fromDay, (b - a) * TimeSpan.FromDays(1).TotalMinutes, now, origin);
        // A visit without a worker is checked against no others, so its label never shows an
        // overlap.
        var sameWorker = v.WorkerId is { } w ? visits.Where(x => x.WorkerId == w) : System.Array.Empty<LayoutVisit>();
        return new Landing(v, p.Start, p.End, lane, Label(v, p.Start, p.End, sameWorker, p.Held));
    }

    /// <summary>Whether a dropped card's title says it crossed another.</summary>
    public static bool Overlaps(string label) => label.Contains(" · overlaps ", StringComparison.Ordinal);

    /// <summary>The note shown once a moved shift is saved.</summary>
    public static string Saved(string title, DateTime start, DateTime end) =>
        "Moved " + title + " to " + start.ToString("ddd d MMM", RosterView.En) + ", " + RosterView.Span(start, end);

    private static DateTime Earlier(DateTime a, DateTime b) => a < b ? a : b;

    private static DateTime Clamp(DateTime t, DateTime lo, DateTime hi) => t < lo ? lo : t > hi ? hi : t;

    /// <summary>
    /// Where a card lands before it is written: the visit, where it
    /// lands, the lane and the title it carries.
    /// </summary>
    public sealed record Landing(LayoutVisit Visit, DateTime Start, DateTime End, string Lane, string Label)
    {
        public bool Overlaps => RosterMoves.Overlaps(Label);

        /// <summary>Whether the visit lands where it already was.</summary>
        public bool Unchanged => Start == Visit.Start && End == Visit.End;
    }

    /// <summary>Where a card lands, and whether now held it.</summary>
    public sealed record Placed(DateTime Start, DateTime End, bool Held);

    /// <summary>What a moved shift asked for: M anywhere, S or E at the edges alone.</summary>
    public enum Mode { Move, Start, End }
}
