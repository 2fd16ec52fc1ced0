/*
 * Turns the state of roster cards and shaded spans into the words of the board's key, and holds
 * the example cards that the key draws. `Entries` is the full key in display order, and `Get`
 * finds an entry in it by id. `ForZone`, `RailLine` and `RailTip` map a span kind to a band entry,
 * to rail words or to tooltip text. `For` reads one card's content and returns its signs as
 * `Line`s in drawing order. `Description` joins those lines into alt text. Shared state is limited
 * to the static `Entries` list and the `NotLeaveWords` set, both built once when the class is
 * first used.
 */
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// The meaning of every mark on the roster board, in one place.
/// </summary>
public static class RosterKey
{
    /// <summary>
    /// The same words also appear as `Name` literals in `Entries` below, so a change to one of
    /// these constants must be made to the matching entry too, or the card lines and the key will
    /// read differently.
    /// </summary>
    public const string HolidayTakenLine = "Gold dashed outline, no fill: public holiday taken";
    public const string HolidayWorkedLine = "Gold frame: PH Worked, works the public holiday";
    public const string HolidayUndecidedLine = "Gold dashed frame: public holiday not yet decided";
    public const string PaidGoneLine = "Grey edge: did not go ahead, still paid";
    public const string UnpaidGoneLine = "Blue dashed edge: did not go ahead, nobody paid";
    public const string AbsentLine = "Brown dotted edge: did not attend";
    public const string ReviewLine = "Hourglass: awaiting review";
    public const string AwayLine = "Green dashed outline: open shift, its staff member is away";
    public const string MissedLine = "Circled !: Missed, nobody checked in";

    /// <summary>
    /// Where on the board an entry's mark appears.
    /// </summary>
    public enum Part
    {
        Card,
        Band,
        Rail,
        /// <summary>
        /// These aliases share the underlying values of `Band` and `Rail`, so `Part.Ruler ==
        /// Part.Band` is true and no code can tell the two apart at runtime.
        /// </summary>
        Ruler = Band,
        Availability = Rail,
    }

    /// <summary>The key entry for an id; the caller passes a known one.</summary>
    public static Entry Get(string id) => Entries.First(e => e.Id == id);

    /// <summary>The key entry a shaded span paints, or none when that span paints no band.</summary>
    public static Entry? ForZone(ZoneKind kind) => kind switch
    {
        ZoneKind.CouldCover => Get("cover"),
        ZoneKind.Unavailable or ZoneKind.NotOffered => Get("unav"),
        ZoneKind.ClientAway => Get("away"),
        ZoneKind.Lunch => Get("lunch"),
        ZoneKind.Leave => Get("band-leave"),
        ZoneKind.LeaveAsked => Get("band-ask"),
        ZoneKind.Holiday or ZoneKind.HolidayMondayised => Get("band-hol"),
        ZoneKind.Reserved => Get("band-hold"),
        _ => null,
    };

    /// <summary>A span's effect on one person's own timeline, as words, or none.</summary>
    public static string? RailLine(ZoneKind kind) => kind switch
    {
        ZoneKind.CouldCover => "Lightly shaded: could cover",
        ZoneKind.Unavailable => "Shaded: cannot work",
        ZoneKind.NotOffered => "Shaded: outside the times they can work, may be asked",
        ZoneKind.ClientAway => "Grey hatch the other way: client away",
        ZoneKind.Lunch => "Grey dots: lunch",
        _ => null,
    };

    /// <summary>The timeline's tooltip for a span: its label, plus what the shading means.</summary>
    public static string RailTip(RosterZones.Band band)
    {
        // `RailLine` gives null for kinds it does not describe, such as `Leave` or `Holiday`, and
        // then the tooltip is just the label. For a `Lunch` band labelled "Break" the result is
        // "Break · Grey dots: lunch".
        var what = RailLine(band.Zone.Kind);
        return what is null ? band.Label : $"{band.Label} · {what}";
    }

    /// <summary>The signs on a card, as lines, in the order the card draws them.</summary>
    public static IReadOnlyList<Line> For(RosterCardModel.Content c)
    {
        // Lines are added in the card's drawing order, and `Description` keeps that order when it
        // joins them.
        var lines = new List<Line>();

        // Collects the distinct, non-blank kind names of the members. A type line appears only
        // when there is exactly one such name and the card has a colour: two members both "Day"
        // give one line, while "Day" plus "Night" give none.
        var kinds = c.Members.Select(m => m.KindName).Where(k => !string.IsNullOrWhiteSpace(k)).Distinct().ToList();
        if (c.KindColour.Length > 0 && kinds.Count == 1)
        {
            var kind = kinds[0];
            // The coloured wording is set only for paid cards. `Description` drops the "type" line
            // entirely, so it is used only where lines are shown with colour.
            lines.Add(new Line("type", $"Left edge: {kind}", c.Paid ? $"Colour: {kind}" : null));
        }

        if (c.OnNow)
        {
            lines.Add(new Line("now", "Thick edge: on now"));
        }

        // A Missed life mark whose word is also "Missed" gets its circled-! line further down, so
        // the red line is skipped here rather than naming the same state twice.
        var circled = c.Life == RosterCardModel.LifeMark.Missed && c.Word == "Missed";
        if (c.Tone == RosterCardModel.BoxTone.Error && !circled)
        {
            // When the word itself is tinted as an error, `Reason` gives the red line its wording.
            // Otherwise the generic text applies, for example when one of several grouped shifts
            // is the one in error.
            lines.Add(new Line("err", $"Red: {(c.WordTone == RosterCardModel.WordTone.Error ? Reason(c.Word) : "one of them needs someone now")}"));
        }

        // Only one of these three edges is listed, and the first match wins. `GoneKey` "absent"
        // takes priority over `OutcomeKey` "paid", which in turn takes priority over `GoneKey`
        // "unpaid".
        if (c.GoneKey == "absent")
        {
            lines.Add(new Line("absent", AbsentLine));
        }
        else if (c.OutcomeKey == "paid")
        {
            lines.Add(new Line("paid", PaidGoneLine));
        }
        else if (c.GoneKey == "unpaid")
        {
            lines.Add(new Line("gone", UnpaidGoneLine));
        }

        // Independent of the edge chain above, so an early finish can be listed alongside one of
        // those edges.
        if (c.OutcomeKey == "early")
        {
            lines.Add(new Line("early", "Hatched across the whole card: ended early"));
        }

        // Also a first-match chain: tail, then cannot-come, then void, then planned, then unpaid,
        // so each card gets at most one crossed-out or dashed line. Two branches share the id
        // "void" and two share "hollow".
        if (c.Kind == RosterCardModel.CardKind.Tail)
        {
            lines.Add(new Line("tail", "Crossed out: the rest of a cancelled shift, not covered"));
        }
        else if (c.CannotCome)
        {
            lines.Add(new Line("void", "Crossed out: they cannot come, not paid"));
        }
        else if (c.Tone == RosterCardModel.BoxTone.Void)
        {
            lines.Add(new Line("void", "Crossed out: cancelled, nobody paid"));
        }
        else if (c.Planned)
        {
            lines.Add(new Line("hollow", "Dashed, no fill: blocked-out time, not recorded yet"));
        }
        else if (!c.Paid && !c.Leave)
        {
            // Leave cards are excluded here because the leave block below describes their pay
            // instead.
            lines.Add(new Line("hollow", "Dashed: nobody paid"));
        }

        if (c.Tone == RosterCardModel.BoxTone.Open)
        {
            // The same open tone reads differently when the shift's staff member is away.
            lines.Add(c.Away ? new Line("openaway", AwayLine) : new Line("open", "Dashed outline: open shift"));
        }

        if (c.Leave)
        {
            // Wholly unpaid leave gets no green line, only the unpaid line below.
            if (!c.WhollyUnpaid)
            {
                lines.Add(new Line("leave", "Green: on leave"));
            }

            // The unpaid-from detail is given only for a single-member card, and only when
            // `LeaveWords.KeyLine` returns words for that member. Its id is "unpaid" when the
            // whole leave is unpaid and "part" otherwise.
            if (c.UnpaidFrom is not null && c.Members.Count == 1)
            {
                var kind = LeaveWords.KeyLine(c.Members[0]);
                if (kind is not null)
                {
                    lines.Add(new Line(c.WhollyUnpaid ? "unpaid" : "part", kind));
                }
            }
        }

        // `HolidayKey` uses the codes "1" (taken), "w" (worked) and "u" (undecided). Any other
        // value, including null, adds no holiday line.
        switch (c.HolidayKey)
        {
            case "1": lines.Add(new Line("ph", HolidayTakenLine)); break;
            case "w": lines.Add(new Line("phw", HolidayWorkedLine)); break;
            case "u": lines.Add(new Line("phu", HolidayUndecidedLine)); break;
        }

        if (c.Agency)
        {
            lines.Add(new Line("contractor", "Agency: a rostered contractor, not paid, on the invoice the agency sends"));
        }

        // Each life mark that has a sign adds exactly one line. Any mark not listed here adds
        // nothing.
        switch (c.Life)
        {
            case RosterCardModel.LifeMark.Missed: lines.Add(new Line("missed", MissedLine)); break;
            case RosterCardModel.LifeMark.Review: lines.Add(new Line("review", ReviewLine)); break;
            case RosterCardModel.LifeMark.Approved: lines.Add(new Line("done", "✓ Approved")); break;
            case RosterCardModel.LifeMark.Paid: lines.Add(new Line("payclosed", "$ Paid: pay period closed")); break;
            case RosterCardModel.LifeMark.NotPaid: lines.Add(new Line("notpaid", "Crossed-out $: approved, not paid")); break;
        }

        // Tail cards are not given a ghost line. When several ghosts share one word, that word is
        // shown; mixed words such as "sick" and "no client" fall back to "cancelled".
        if (c.Ghosts.Count > 0 && c.Kind != RosterCardModel.CardKind.Tail)
        {
            var words = c.Ghosts.Select(GhostWordOf).Distinct().ToList();
            lines.Add(new Line("ghost", $"Faded behind: {c.GhostFirstName} was rostered here ({(words.Count == 1 ? words[0] : "cancelled")})"));
        }

        // The in and out handovers are checked separately, so a card with both gets two notch
        // lines, in-edge first.
        foreach (var ledge in new[] { c.HandoverIn, c.HandoverOut })
        {
            if (ledge is not null)
            {
                lines.Add(new Line("handover", $"Notch on the edge: {Lower(ledge)}"));
            }
        }

        // Together and Overlap count members while Stack uses `c.Count`. The `when` guard applies
        // to both shared and joined shifts, so a shift with no segments adds no line.
        switch (c.Kind)
        {
            case RosterCardModel.CardKind.Together:
                lines.Add(new Line("together", $"Two names: {c.Members.Count} staff together"));
                break;
            case RosterCardModel.CardKind.Stack:
                lines.Add(new Line("stack", $"Stacked: {c.Count} shifts at the same time"));
                break;
            case RosterCardModel.CardKind.Overlap:
                lines.Add(new Line("bars", $"Thin bars: {c.Members.Count} shifts too close together to draw apart"));
                break;
            case RosterCardModel.CardKind.SharedShift or RosterCardModel.CardKind.JoinedShift when c.Segments.Count > 0:
                lines.Add(new Line("segments", $"Divided: one shift in {c.Segments.Count} parts"));
                break;
        }

        return lines;
    }

    /// <summary>
    /// What a faded echo is called in the key: its own word, lowercased, unless it is a handover
    /// whose word is none of the non-leave reasons, which reads as "on leave".
    /// </summary>
    public static string GhostWordOf(RosterCardModel.Ghost g) =>
        !g.Handover || NotLeaveWords.Contains(g.Word) ? Lower(g.Word) : "on leave";

    /// <summary>The ghost word of every open reason except sick leave.</summary>
    private static readonly HashSet<string> NotLeaveWords = Enum.GetValues<OpenReason>()
        .Where(r => r != OpenReason.OffSick)
        .Select(r => OffSickRules.GhostWord(r))
        .ToHashSet(StringComparer.Ordinal);

    /// <summary>The key under a board, as the alt text its image carries, or none when there is nothing but the type line.</summary>
    public static string? Description(IEnumerable<Line> lines)
    {
        // Every line except the "type" one is kept, in order. For example, lines "now" and "open"
        // give "Key: Thick edge: on now; Dashed outline: open shift", and a card with only a type
        // line yields null.
        var rest = lines.Where(l => l.Id != "type").Select(l => l.Text).ToList();
        return rest.Count == 0 ? null : $"Key: {string.Join("; ", rest)}";
    }

    /// <summary>
    /// What the key names a board's card word. A word it does not know is shown lowercased.
    /// </summary>
    public static string Reason(string word) => word switch
    {
        "" or null => "needs someone",
        "Review" => "awaiting review",
        "Pending" => "pending, nobody told yet",
        "Critical" => "critical open shift",
        "Missed" => "check-in missed",
        "Can't come" => "cannot come",
        "PH undecided" => "public holiday not decided",
        _ => Lower(word),
    };

    /// <summary>
    /// Lowercases only a capitalised first letter followed by a lowercase one, so "Sick" becomes
    /// "sick", while "PH undecided", "A" and "" come back unchanged.
    /// </summary>
    static string Lower(string s) => s.Length > 1 && char.IsUpper(s[0]) && char.IsLower(s[1])
        ? char.ToLowerInvariant(s[0]) + s[1..]
        : s;

    /// <summary>
    /// One thing the board shows, named, and a card that shows it.
    /// </summary>
    public sealed record Entry(string Id, Part Part, string Name, Sample Sample);

    /// <summary>
    /// Every entry of the key, in the order it is shown.
    /// </summary>
    public static readonly IReadOnlyList<Entry> Entries =
    [
        new("type", Part.Card, "Shift type",
            new() { KindColour = "blue", Paid = true }),
        new("now", Part.Card, "On now",
            new() { Now = true }),
        new("err", Part.Card, "Red: needs someone now",
            new() { Tone = "err" }),
        new("paid", Part.Card, "Grey edge: did not go ahead, still paid",
            new() { Outcome = "paid", Gone = "paid" }),
        new("gone", Part.Card, "Blue dashed edge: did not go ahead, nobody paid",
            new() { Paid = false, Outcome = "gone", Tone = "void", Gone = "unpaid" }),
        new("absent", Part.Card, "Brown dotted edge: did not attend",
            new() { Paid = false, Outcome = "gone", Gone = "absent" }),
        new("early", Part.Card, "Hatched across the whole card: ended early",
            new() { Outcome = "early" }),
        new("hollow", Part.Card, "Dashed: nobody paid",
            new() { Paid = false, Outcome = "gone" }),
        new("void", Part.Card, "Crossed out: cancelled",
            new() { Paid = false, Outcome = "gone", Tone = "void" }),
        new("open", Part.Card, "Dashed outline: open shift",
            new() { Tone = "open" }),
        new("openaway", Part.Card, "Green dashed outline: open shift, its staff member is away",
            new() { Tone = "open", Away = true }),
        new("leave", Part.Card, "Green: on leave",
            new() { Leave = true }),
        new("part", Part.Card, "Grey foot: leave unpaid from then",
            new() { Leave = true, UnpaidPart = true }),
        new("ph", Part.Card, "Gold dashed outline, no fill: public holiday taken",
            new() { Holiday = "1" }),
        new("phw", Part.Card, "Gold frame: PH Worked, works the public holiday",
            new() { Holiday = "w" }),
        new("phu", Part.Card, "Gold dashed frame: public holiday not yet decided",
            new() { Holiday = "u" }),
        new("contractor", Part.Card, "Agency: a rostered contractor, not paid, on the invoice the agency sends",
            new()),
        new("review", Part.Card, "Hourglass: awaiting review",
            new() { Sign = RosterCardModel.LifeMark.Review }),
        new("missed", Part.Card, "Circled !: Missed, nobody checked in",
            new() { Tone = "err", Sign = RosterCardModel.LifeMark.Missed }),
        new("done", Part.Card, "✓ Approved",
            new() { Sign = RosterCardModel.LifeMark.Approved }),
        new("payclosed", Part.Card, "$ Paid: pay period closed",
            new() { Sign = RosterCardModel.LifeMark.Paid }),
        new("notpaid", Part.Card, "Crossed-out $: approved, not paid",
            new() { Paid = false, Sign = RosterCardModel.LifeMark.NotPaid }),
        new("ghost", Part.Card, "Faded behind: a cancelled shift in that time",
            new() { Ghost = true }),
        new("tail", Part.Card, "Crossed out: the rest of a cancelled shift, not covered",
            new() { Paid = false, Outcome = "gone", Tone = "void", Group = "tail" }),
        new("handover", Part.Card, "Notch on the edge: handover",
            new() { Handover = true }),
        new("together", Part.Card, "Two names: staff together",
            new() { Group = "together" }),
        new("stack", Part.Card, "Several at once",
            new() { Group = "stack", Count = 3, KindColour = "" }),
        new("bars", Part.Card, "Thin bars: shifts too close together to draw apart",
            new() { Group = "over", Bars = 2, KindColour = "" }),
        new("segments", Part.Card, "Divided: one shift in parts, hatched if a sleepover or cancelled",
            new() { Group = "shared", Segments = true }),

        new("band-leave", Part.Band, "Leave", new() { Zone = "leave" }),
        new("band-ask", Part.Band, "Leave requested", new() { Zone = "ask" }),
        new("band-hol", Part.Band, "Public holiday", new() { Zone = "hol" }),
        new("band-hold", Part.Band, "Reserved", new() { Zone = "hold" }),

        new("cover", Part.Rail, "Could cover", new() { Zone = "cover" }),
        new("unav", Part.Rail, "Cannot work", new() { Zone = "unav" }),
        new("away", Part.Rail, "Client away", new() { Zone = "away" }),
        new("lunch", Part.Rail, "Lunch", new() { Zone = "lunch" }),
    ];

    /// <summary>
    /// How the example card of a key entry is drawn.
    /// </summary>
    public sealed record Sample
    {
        /// <summary>
        /// The defaults of a blue, paid card let each entry set only what differs from it. The
        /// stack and bars samples set `KindColour` to "" so they draw no type colour.
        /// </summary>
        public string KindColour { get; init; } = "blue";
        /// <summary>
        /// `Tone`, `Outcome`, `Gone` and `Holiday` carry the same short codes the entries use, such
        /// as "err", "void", "open", "gone" and "1".
        /// </summary>
        public string? Tone { get; init; }
        public string? Outcome { get; init; }
        public string? Gone { get; init; }
        public bool Paid { get; init; } = true;
        public bool Leave { get; init; }
        public string? Holiday { get; init; }
        public bool Away { get; init; }
        public bool Now { get; init; }
        public string? Group { get; init; }
        /// <summary>
        /// Left at the enum's default for entries that show no life sign.
        /// </summary>
        public RosterCardModel.LifeMark Sign { get; init; }
        public bool Ghost { get; init; }
        public bool Handover { get; init; }
        public bool UnpaidPart { get; init; }
        /// <summary>
        /// `Bars` and `Count` give how many thin bars or stacked shifts the bars and stack samples
        /// draw.
        /// </summary>
        public int Bars { get; init; }
        public int Count { get; init; }
        public bool Segments { get; init; }
        /// <summary>
        /// The short span code used by the band and rail entries, for example "leave" or "cover";
        /// card entries leave it null.
        /// </summary>
        public string? Zone { get; init; }
    }

    /// <summary>One key line: its entry id, its words, and its words when coloured.</summary>
    public sealed record Line(string Id, string Text, string? Coloured = null);
}
