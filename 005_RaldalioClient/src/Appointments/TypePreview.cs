using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// Every way a roster card can render, built from the same layout the office calendar draws
/// from, for the type preview. A worker's card is the office's card turned for a worker's eye
/// (<see cref="Raldalio.Core.Roster.RosterLayout"/> says so), so this is one card per state a
/// worker can see rather than a mock.
///
/// The stages are the types a staff member really makes and the things that really happen to a
/// card, and the money line is the one the roster writes beneath each. Pure.
/// </summary>
public static partial class TypePreview
{
    public const double ColumnPx = 250;

    /// <summary>The day every stage is set on: anchored so "an hour ago" and "in a few minutes"
    /// read the same every time the page opens (a fixed clock, not the real one).</summary>
    public static readonly DateTime Day = new(2026, 3, 2);
    /// <summary>
    /// Ten o'clock on the fixed day: cards at 7 to 9 are past, 9 to 11 are on now, 11 to 13 are
    /// ahead.
    /// </summary>
    public static readonly DateTime Now = Day.AddHours(10);

    private static readonly (int Id, string Name, string Street, string Suburb)[] People =
    [
        (101, "Grace Bennett", "12 Kauri Street", "Hamilton East"),
        (102, "Leo Grant", "4 Totara Road", "Claudelands"),
        (103, "Mere Tane", "88 Rimu Lane", "Hillcrest"),
    ];

    /// <summary>
    /// One kind, as the reference set holds it for a preview. The card only asks a kind whether
    /// it is its person's and what to call it and what colour to paint it; the money line asks
    /// it most of the rest.
    /// </summary>
    public sealed record Facts(int KindId, string Name, string Colour, WorkCategory Category,
        bool Paid, bool Billable, WorkCheckIn CheckIn, WorkKmPolicy Km, WorkClientRule Clients)
    {
        /// <summary>A kind of the same category that does not come from the office, counted as
        /// somewhere the worker is anyway (nothing in the preview's reference set has one).</summary>
        public bool DoneAtHome { get; init; }
    }

    /// <summary>Which group a stage belongs to (the stage picker groups its buttons by these).</summary>
    public enum Group
    { Day, Outcome, Together }

    /// <summary>
    /// The state one stage shows: no outcome set, then each a worker's rostered shift can end
    /// in. What the block around it says is fixed for now: the card is what the office's
    /// calendar drew.
    /// </summary>
    public sealed record Stage(string Key, Group Group, string Title, string Why,
        IReadOnlyList<LayoutVisit> Visits, IReadOnlyList<string> Money, DateTime From, DateTime To);

    public static string GroupName(Group g) => g switch
    {
        Group.Day => "Through the day",
        Group.Outcome => "When it does not go as rostered",
        _ => "Beside other shifts",
    };

    /// <summary>
    /// Each quarter hour is 14 pixels tall, so an hour is 56.
    /// </summary>
    public static RosterContext Context(CardMetrics metrics) =>
        new() { Now = Now, Side = RosterSide.Staff, QuarterPx = 14, Metrics = metrics };

    /// <summary>
    /// One stage per state a worker's card can hold, plus the states beside other cards. Only
    /// what follows from the shift's kind is on offer for it, the way staff are offered it.
    /// </summary>
    public static IReadOnlyList<Stage> Stages(Facts f)
    {
        // Any client rule other than None means the kind visits a client, which opens the
        // not-home, ended-early and ghost stages.
        bool visitDone = f.Clients != WorkClientRule.None;
        // Only attended kinds can be late or missed, so review and missed stages exist only for
        // them, and a finished one shows Done rather than Completed.
        bool attended = f.CheckIn == WorkCheckIn.Attended;
        var stages = new List<Stage>
        {
            One(f, "booked", Group.Day, "Booked", visitDone
                    ? "Ahead of today, nothing to say: the card is the type's colour and the client."
                    : "Ahead of today, nothing to say: the card is the type's colour and its name.",
                At(f, 11, 13)),
            One(f, "pending", Group.Day, "Just booked", "Nobody is told for the first 5 minutes, so a mistake can be put right first.",
                At(f, 11, 13) with { PendingUntil = Now.AddMinutes(4) }),
            One(f, "now", Group.Day, "On now", "The border says it is under way. No word is needed.",
                At(f, 9, 11)),
            One(f, "done", Group.Day, attended ? "Checked out" : "Done",
                attended
                    ? "Checked in and out on time: approved automatically, and it says nothing."
                    : "No check-in: it is approved automatically once it ends.",
                At(f, 7, 9) with { Phase = attended ? VisitPhase.Done : VisitPhase.Completed })
        };
        if (attended)
        {
            stages.Add(One(f, "review", Group.Day, "Awaiting review",
                "A late check-in, an early check-out or a tap away from the place sends it to review.",
                At(f, 7, 9) with { Phase = VisitPhase.AwaitingReview }));
            // Placed 9 to 11 so it has started by the fixed 10:00 clock, which a missed check-in
            // needs.
            stages.Add(One(f, "missed", Group.Day, "Missed check-in", "Started, and nobody has checked in.",
                At(f, 9, 11) with { Missed = true }));
        }
        // Clearing both the id and the name is what makes the card read as open.
        stages.Add(One(f, "open", Group.Outcome, "Open shift", "Nobody holds it: a staff member's leave opened it, or it was booked without one.",
            At(f, 11, 13) with { WorkerId = null, WorkerName = null }));
        stages.Add(One(f, "notice", Group.Outcome, "Cancelled with notice", "Told in time: nobody is paid or claimed.",
            Out(f, At(f, 11, 13), VisitOutcome.CancelledNotice)));
        stages.Add(One(f, "short", Group.Outcome, "Late cancellation", "Told too late: it is paid and claimed as rostered.",
            Out(f, At(f, 11, 13), VisitOutcome.CancelledShort)));
        if (visitDone)
        {
            stages.Add(One(f, "nothome", Group.Outcome, "Client not home", "The support worker went, and the client was not there.",
                Out(f, At(f, 7, 9), VisitOutcome.Unsuccessful)));
            stages.Add(One(f, "early", Group.Outcome, "Ended early", "The client ended it part way: paid and claimed to the end of its time.",
                Out(f, At(f, 7, 9), VisitOutcome.LeftEarly)));
        }
        // Overlapping by an hour (11 to 13 against 12 to 14), more than a handover's half hour, so
        // it stays a clash.
        var overlaps = At(f, 11, 13);
        var beside = At(f, 12, 14, tint: true);
        stages.Add(Many(f, "clash", Group.Together, "Clash", "One staff member booked twice at once. Both are red until one moves.",
        [
            overlaps with { Clash = true },
            beside with { Clash = true },
        ]));
        stages.Add(Many(f, "handover", Group.Together, "Handover", "One support worker hands the client to the next. Overlapping by half an hour or less, the two follow one another with a notch.",
        [
            At(f, 9, 11),
            At(f, 10.75, 13) with { Key = "s-handover-2", WorkerId = 2, WorkerName = "Sam Walker", Handover = true },
        ]));
        if (visitDone)
        {
            stages.Add(Many(f, "ghost", Group.Together, "Cancelled, something else in its time", "A shift went ahead in the whole time of one that was cancelled: the cancelled one rides under it.",
            [
                Out(f, At(f, 11, 13), VisitOutcome.CancelledNotice),
                At(f, 11, 13, tint: true),
            ]));
        }
        stages.Add(Many(f, "crowd", Group.Together, "Three at once", "One card drawn as a small stack, with how many and their first names; press it for the list.",
        [
            At(f, 11, 13),
            At(f, 11.5, 13.5, tint: true),
            At(f, 12, 14, consent: true),
        ]));
        return stages;
    }

    /// <summary>The shift ended in <paramref name="outcome"/>, which its facts allow for its
    /// place: an outcome that reaches the client sets theirs, a worker-side one is the
    /// shift's only, the way the office writes one.</summary>
    private static LayoutVisit Out(Facts f, LayoutVisit v, VisitOutcome outcome)
    {
        // A worker-side outcome, or a shift with no clients, sets the shift's own outcome;
        // otherwise only the clients carry it and the shift's stays null. Every client is given
        // the outcome either way.
        bool onShift = OutcomeRules.WorkerSide(outcome) || v.Clients.Count == 0;
        return v with
        {
            Outcome = onShift ? outcome : null,
            Clients = [.. v.Clients.Select(c => c with { Outcome = outcome })],
            Paid = ShiftRules.Paid(f.Paid, v.WorkerId, onShift ? outcome : null,
                v.Clients.Select(_ => ((VisitOutcome?)outcome, false))),
        };
    }

    /// <summary>A worker's shift of this kind on the fixed day, between two hours: with the first
    /// person, or the second for a card <paramref name="tint"/>ed beside it, or the third for
    /// <paramref name="consent"/>. A kind that takes no client has none and shows its own name.</summary>
    private static LayoutVisit At(Facts f, double from, double to, bool tint = false, bool consent = false)
    {
        var who = People[consent ? 2 : tint ? 1 : 0];
        var start = Day.AddHours(from);
        var end = Day.AddHours(to);
        var client = f.Clients != WorkClientRule.None;
        return new LayoutVisit
        {
            Key = $"s-{f.KindId}-{who.Id}-{from}-{to}",
            Start = start,
            End = end,
            WorkerId = 1,
            WorkerName = "Jo Harris",
            Title = client ? who.Name : f.Name,
            Clients = client ? [new LayoutClient { Id = who.Id, Name = who.Name, Service = f.Name }] : [],
            KindName = f.Name,
            KindColour = f.Colour,
            Sleepover = f.Category == WorkCategory.Sleepover,
            Place = client ? who.Street : null,
            Suburb = client ? who.Suburb : null,
            Paid = f.Paid,
            Phase = end <= Now ? VisitPhase.Finished : start <= Now ? VisitPhase.Confirmed : VisitPhase.Planned,
        };
    }

    private static Stage One(Facts f, string key, Group group, string title, string why, LayoutVisit v) =>
        Many(f, key, group, title, why, [v]);

    private static Stage Many(Facts f, string key, Group group, string title, string why,
        IReadOnlyList<LayoutVisit> visits)
    {
        // The money lines describe only the last visit in the list, so in a clash, handover, ghost
        // or crowd stage the last card listed is the one the lines speak for.
        var money = MoneyOf(f, visits[^1]);
        // The frame runs a quarter hour either side of the earliest start and latest end. For a 7
        // to 9 card it spans 06:45 to 09:15, two and a half hours.
        return new Stage(key, group, title, why, visits, money,
            From: visits.Min(v => v.Start).AddMinutes(-15),
            To: visits.Max(v => v.End).AddMinutes(15));
    }

    /// <summary>
    /// What a shift says about what it costs, in the order a page reads down: paid, then
    /// claimed while someone was with them, then the travel when the kind pays for kilometres
    /// and someone turned up (a clash or a handover pays it once, to its driver).
    /// </summary>
    public static IReadOnlyList<string> MoneyOf(Facts f, LayoutVisit v)
    {
        // Claiming is per client, because a daily support list keeps the checkbox a client
        // sets: the office's claim wins it last (nothing), else the shift's, else its own.
        var outcomes = v.Clients.Select(c => c.Outcome).ToList();
        bool paid = ShiftRules.Paid(f.Paid, v.WorkerId, v.Outcome,
            v.Clients.Select(c => ((VisitOutcome?)c.Outcome, false)));
        var money = new List<string> { paid ? "Paid" : "Not paid" };
        // A shift with no clients writes no claim line at all, not "Not claimed".
        if (v.Clients.Count > 0)
        {
            // The claim follows the first client only; with several clients the others do not
            // change this line. The client's own CancelledBy wins over the shift's when set.
            money.Add(TimesheetRules.Charged(f.Billable, v.WorkerId, v.Outcome,
                    v.Clients.FirstOrDefault()?.Outcome, false, false,
                    v.Clients.FirstOrDefault()?.CancelledBy ?? v.CancelledBy)
                ? "Claimed"
                : "Not claimed");
        }
        // Whether anyone turned up, taken from the shift's outcome and every client's outcome; a
        // gone shift never starts a journey.
        bool gone = JourneyRules.Gone(v.Outcome, [.. v.Clients.Select(c => c.Outcome)]);
        // An open shift has no worker, so it never gets a travel line; pay and claim lines are
        // still written.
        if (v.WorkerId is not null)
        {
            // When the shift has no outcome of its own, the first client's outcome stands in for
            // it, so a late cancellation set on clients still counts as driven. onVisit passes the
            // number of clients.
            var km = OutcomeRules.KmWords(
                f.Km, start: !gone, drove: (v.Outcome ?? outcomes.FirstOrDefault()) == VisitOutcome.CancelledShort, onVisit: v.Clients.Count);
            if (km is not null)
            {
                money.Add(km);
            }
        }
        return money;
    }

    public static IReadOnlyList<RosterLayout.PlacedCard> Cards(Stage s, RosterContext ctx) =>
        RosterLayout.Column(Day, s.Visits, ctx, ColumnPx);

    public static double OffsetPx(Stage s, RosterContext ctx) =>
        RosterGeometry.TopPx((s.From - Day).TotalMinutes, ctx.QuarterPx);

    public static double HeightPx(Stage s, RosterContext ctx) =>
        RosterGeometry.HeightPx((s.To - s.From).TotalMinutes, ctx.QuarterPx);
}
