using Raldalio.Core.Roster;
using static Raldalio.Client.Appointments.RosterGeometry;

namespace Raldalio.Client.Appointments;

/// <summary>Turning a row's visits into what the card shows. No screen state: the same rows in the same window give the same boxes.</summary>
public static class RosterCardModel
{
    /// <summary>
    /// The one of a visit's clients the card is drawn for: the context's own client on the client side,
    /// otherwise the visit's only client, or none where there are several.
    /// </summary>
    public static LayoutClient? DrawnClient(LayoutVisit v, RosterContext ctx)
    {
        // On the client side the context's client is looked up among the visit's clients. If that
        // client is not among them, a lone client still stands in, so a one-client visit always
        // names someone.
        if (ctx.Side == RosterSide.Client && ctx.ClientId is { } id)
            return v.Clients.FirstOrDefault(c => c.Id == id) ?? (v.Clients.Count == 1 ? v.Clients[0] : null);
        // Several clients and no context client give null. Callers then fall back to house or
        // joined names rather than picking one.
        return v.Clients.Count == 1 ? v.Clients[0] : null;
    }

    /// <summary>
    /// Who ended the visit, when the whole visit says so: the visit's own value once it has an outcome, the drawn
    /// client's on the client side, otherwise the clients' value where they all agree.
    /// </summary>
    public static ApptCancelledBy? CancelledByOf(LayoutVisit v, RosterContext ctx)
    {
        // Once the visit as a whole has an outcome, its own CancelledBy decides, even where the
        // clients say otherwise.
        if (v.Outcome != null) return v.CancelledBy;
        if (ctx.Side == RosterSide.Client) return DrawnClient(v, ctx)?.CancelledBy;
        var whos = v.Clients.Select(c => c.CancelledBy).Distinct().ToList(); // the office card: agreeing wins, otherwise null
        // The Count guard keeps a visit with no clients at null. Two clients with different values
        // also give null, and so does every client having null.
        return v.Clients.Count > 0 && whos.Count == 1 ? whos[0] : null;
    }

    public const string LateNotPaidWord = "Late cancellation · not paid";

    public const string ClientAwayWord = "Client away";

    public const string OutsideAvailabilityWord = "Outside availability";

    public const string ReviewWord = "Review";
    public const string MissedWord = "Missed";
    public const string PaidWord = "Paid";

    /// <summary>Below this width a card keeps only its name and time: no money, agency or overage marks.</summary>
    public const double NameOnlyBelowPx = 150;

    /// <summary>Below this width a card drops its over-figure and agency marks.</summary>
    public const double OverDropsBelowPx = 80;

    /// <summary>Below this width a card shows no sign.</summary>
    public const double SignBelowPx = 80;

    public const string HolidayTitle = "Public holiday";

    public const string CannotComeWord = "Cannot come · not paid";

    public const double GhostRoomPx = 7;

    /// <summary>
    /// How a visit ended, for the side it is drawn on: the visit's own outcome, the drawn client's on the
    /// client side, otherwise the only client's, or the clients' outcome where they all agree.
    /// </summary>
    public static VisitOutcome? OutcomeOf(LayoutVisit v, RosterContext ctx)
    {
        // The visit's own outcome always wins over any client's.
        if (v.Outcome is { } whole) return whole;
        if (ctx.Side == RosterSide.Client)
            return DrawnClient(v, ctx) is { Outcome: { } c }
                ? c
                : null;
        // A single client's outcome is returned as it stands, null included, so it needs no
        // agreement check.
        if (v.Clients.Count == 1) return v.Clients[0].Outcome;
        var outcomes = v.Clients.Select(c => c.Outcome).Distinct().ToList();
        // Every client must report the same outcome, null counting as a value. For example, Missed
        // and null together give null.
        return v.Clients.Count > 1 && outcomes.Count == 1 ? outcomes[0] : null;
    }

    /// <summary>
    /// A paid late cancellation only counts as claimed when the organisation did not cause it, by
    /// ShiftRules' reading of the outcome and who cancelled.
    /// </summary>
    public static bool LateClaimed(LayoutVisit v, RosterContext ctx, VisitOutcome? outcome) =>
        outcome == VisitOutcome.LateCancellationPaid && !ShiftRules.OrganisationCancelled(outcome, CancelledByOf(v, ctx));

    /// <summary>The other party of a visit, from the side it is drawn on: the client for someone's day, and the carer for a visit in a client's.</summary>
    public static string OtherParty(LayoutVisit v, RosterContext ctx) =>
        ctx.Side is RosterSide.Client or RosterSide.Place ? Who(v)
        : v.Clients is { Count: > 0 } clients ? clients.Count == 1 ? clients[0].Name : v.HouseName ?? string.Join(" and ", clients.Select(c => c.Name))
        : v.Title;

    /// <summary>
    /// Who a visit belongs to, or what an open shift is, in one phrase: the carer, else the person it was
    /// vacated by, else "Open shift".
    /// </summary>
    public static string Who(LayoutVisit v) =>
        v.OpenLapsed ? OpenShiftCause.Who(v.VacatedName, v.WorkerName)
        : v.WorkerId is null ? v.VacatedName is { } was ? OpenFor(was, v.VacatedLeft) : v.WorkerName ?? "Open shift"
        : v.WorkerName ?? "";

    /// <summary>
    /// What an open shift still waiting says of itself, given the worker it was vacated by and whether
    /// they have left.
    /// </summary>
    public static string OpenFor(string was, bool left) => left ? $"Open · {First(was)} left" : $"Open · for {First(was)}";

    /// <summary>The first name of someone's name; the whole of it when there is only one part.</summary>
    public static string First(string name) => name.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? name;

    /// <summary>The name a card wears and its accessible name speaks: the carer's first name, the client's, or a shift with nobody on it.</summary>
    public static string ShortName(LayoutVisit v, RosterContext ctx) =>
        ctx.Side is RosterSide.Client or RosterSide.Place ? v.WorkerId is null ? Who(v) : First(v.WorkerName ?? "")
        : v.Clients.Count == 1 ? First(v.Clients[0].Name)
        : v.Clients.Count > 1 ? v.HouseName ?? string.Join(" and ", v.Clients.Select(c => First(c.Name))) : v.Title;

    // What the card shows under its name: the kind of time, only when every member agrees on it
    // and it does not repeat the title.
    public static string? TypeOf(IEnumerable<string?> kindNames, string title)
    {
        // Blank kind names are dropped before comparing, so one named kind among unnamed ones
        // still shows.
        var types = kindNames.Where(n => !string.IsNullOrWhiteSpace(n)).Distinct().ToList();
        // Ordinal comparison means a kind differing from the title only in case still shows.
        return types.Count == 1 && !string.Equals(types[0], title, StringComparison.Ordinal) ? types[0] : null;
    }

    /// <summary>What a card says about its state, and how loudly.</summary>
    public static (string? Word, WordTone Tone) StateWord(LayoutVisit v, RosterContext ctx)
    {
        // The checks run in order and the first match decides. Moving a line changes which word
        // wins, for example a clash over a missed visit.
        if (v.IsLeave) return (null, WordTone.None); // no sign, ever
        if (v.IsCannotCome) return (CannotComeWord, WordTone.None);
        if (v.Clash) return ("Clash", WordTone.Error);
        // Pending only applies while its time is still in the future. Afterwards the visit falls
        // through to the later checks.
        if (v.PendingUntil is { } pendingUntil && pendingUntil > ctx.Now) return ("Pending", WordTone.Warn);
        if (v.IsOpen)
        {
            if (v.Cleared) return ("Cleared · not needed", WordTone.None);
            if (v.OpenLapsed) return (OpenShiftCause.Word(v.OpenWhy, v.VacatedName, v.WorkerName), WordTone.None);
            if (v.OfferedTo is { } offeredTo) return ("Offered · " + First(offeredTo), WordTone.None);
            if (v.Interested > 0) return ($"{v.Interested} interested", WordTone.None);
            // Critical is reached only after offers and interest, so an offered critical shift
            // reads as offered.
            if (v.Critical) return ("Critical", WordTone.Error); // near start and still open
            // An open shift still names the worker it was vacated by. With no vacated name, it
            // shows "Open shift" only when no worker name is set, otherwise no word.
            return (v.VacatedName is { } w ? v.VacatedLeft ? First(w) + " left" : "For " + First(w) : v.WorkerName is null ? "Open shift" : null, WordTone.None);
        }
        var outcome = OutcomeOf(v, ctx);
        // A paid late cancellation becomes not paid on supervision visits without Paid. This is
        // checked before Missed, so it outranks a missed mark.
        if (outcome == VisitOutcome.LateCancellationPaid)
            return (v.IsSupervision && !v.Paid ? LateNotPaidWord : "Late cancellation · paid", WordTone.None);
        if (v.Missed) return (MissedWord, WordTone.Error);
        if (v.CantCome) return ("Can't come", WordTone.Warn);
        if (v.ArrivingAt is { } eta) return ("Arriving " + RosterView.Clock(eta), WordTone.Warn);
        if (outcome is { } ended) return (RosterView.Short(v.OutcomeWordsOf(ended)), WordTone.None);
        if (v.Phase == VisitPhase.AwaitingReview) return (ReviewWord, WordTone.Warn);
        if (v.ZoneAgreed) return ("Agreed", WordTone.None);
        if (ZoneWordOf(v, ctx) is { } zone) return (zone, WordTone.Warn);
        if (v.LinkKind is not null) return ("Linked · " + (v.LinkRole ?? "lead"), WordTone.None);
        if (v.Handover) return ("Handover", WordTone.None);
        if (v.CoverForName is { } coverFor) return ("Covering · " + First(coverFor), WordTone.None);
        if (v.DuringSupport) return ("During support", WordTone.None);
        // A visit underway shows no word. This hides the public-holiday words below while it runs.
        if (v.Start <= ctx.Now && v.End > ctx.Now) return ((string?)null, WordTone.None);
        if (HolidayDecisions.IsWorked(v.Holiday)) return ("PH Worked", WordTone.None);
        if (v.Holiday is HolidayDecision.Taken) return ("PH Taken", WordTone.None);
        if (v.HolidayUndecided) return ("PH undecided", WordTone.Warn);
        return (null, WordTone.None);
    }

    public static string? ZoneWordOf(LayoutVisit v, RosterContext ctx)
    {
        // Only the client side has the client-away substitutions. Every other side returns the
        // visit's zone word directly.
        string? clientZone = ctx.Side == RosterSide.Client ? v.ZoneWord : null;
        if (clientZone is null) return v.ZoneWord;
        // The worker's own zone word wins. The bare client-away word is dropped here so that the
        // away check below decides it again.
        var zone = v.WorkerZoneWord ?? (clientZone == ClientAwayWord ? null : clientZone);
        if (zone is not null) return zone;
        // Client away is claimed for an away drawn client, or whenever the visit has exactly one
        // client.
        if (DrawnClient(v, ctx) is { } member && (member.Away || v.Clients.Count == 1))
            return ClientAwayWord;
        return null;
    }

    /// <summary>
    /// Early and organisation-unpaid cancellations share the "early" key. No outcome gives an empty
    /// key.
    /// </summary>
    public static string OutcomeKeyOf(VisitOutcome? outcome, bool paid) => outcome is VisitOutcome.ShiftCancelledEarly or VisitOutcome.OrgCancelledUnpaid ? "early" : outcome is null ? "" : paid ? "paid" : "gone";
    /// <summary>
    /// GoneKey is empty exactly where OutcomeKey is "early" or empty. A carer bailing is marked
    /// absent whether or not it is paid.
    /// </summary>
    public static string GoneKeyOf(VisitOutcome? outcome, bool paid) => outcome is null or VisitOutcome.ShiftCancelledEarly or VisitOutcome.OrgCancelledUnpaid ? "" : outcome is VisitOutcome.CarerBailed ? "absent" : paid ? "paid" : "unpaid";

    /// <summary>
    /// Precedence is error, then open, then void, then warn. An open shift with a warn word
    /// therefore takes the open tone.
    /// </summary>
    public static BoxTone ToneOf(WordTone word, bool open, bool voided) =>
        word == WordTone.Error ? BoxTone.Error : open ? BoxTone.Open : voided ? BoxTone.Void : word == WordTone.Warn ? BoxTone.Warn : BoxTone.None;

    public static bool IsApproved(VisitPhase p) => p is VisitPhase.Approved or VisitPhase.ApprovedAutomatically or VisitPhase.PayPeriodClosed or VisitPhase.Billed;

    public static bool IsPayClosed(VisitPhase p) => p is VisitPhase.PayPeriodClosed or VisitPhase.Billed;

    public static string? SignWords(LifeMark m) => m switch
    {
        LifeMark.Review => "Awaiting review",
        LifeMark.Missed => "Missed: nobody checked in",
        LifeMark.Approved => "Approved",
        LifeMark.Paid => "Paid: pay period closed",
        LifeMark.NotPaid => "Approved, not paid",
        _ => null,
    };

    public static string PhaseWords(VisitPhase p) => p switch
    {
        VisitPhase.AwaitingReview => "Awaiting review",
        VisitPhase.Approved => "Approved",
        VisitPhase.ApprovedAutomatically => "Approved automatically",
        VisitPhase.PayPeriodClosed => "Approved · pay period closed",
        VisitPhase.Billed => "Approved · billed",
        VisitPhase.Removed => "Removed",
        _ => "Planned",
    };

    /// <summary>
    /// The series mark one visit earns by itself: one-off without a series, and Changed only where this one
    /// differs from its series (reassigned, covering, vacated or moved).
    /// </summary>
    public static (SeriesMark Mark, string Tip) SeriesOf(LayoutVisit v)
    {
        if (!v.IsSeries) return (SeriesMark.OneOff, "One-off");
        var changed = v.ReassignedFromName is not null ? "another staff member (was " + First(v.ReassignedFromName) + "'s)"
            : v.CoverForName is not null ? "covering for " + First(v.CoverForName)
            : v.IsOpen && v.VacatedName is { } was ? (v.OpenLapsed ? "was " : "open shift (was ") + First(was) + "'s" + (v.OpenLapsed ? "" : ")")
            : v.Moved || v.MovedFromSeries ? "moved" : null;
        var tip = "Repeats" + (string.IsNullOrEmpty(v.SeriesRule) ? "" : " · " + v.SeriesRule)
            + (v.SeriesSince is { } since ? " · since " + SinceWords(since, v.Start) : "")
            + (changed is null ? "" : " · this one changed: " + changed);
        return (changed is null ? SeriesMark.Series : SeriesMark.Changed, tip);
    }


    /// <summary>A series' start date in the card's voice: without the year while it is the visit's year.</summary>
    public static string SinceWords(DateTime since, DateTime visit) =>
        since.ToString(since.Year == visit.Year ? "d MMM" : "d MMM yyyy", RosterView.En);

    public static string RoutinesTip(LayoutRoutines r) =>
        r.ToDo + " of " + r.Count + " routines to do" + (r.Names.Count > 0 ? ": " + string.Join(", ", r.Names) : "");

    public static string OverTip(LayoutFunding f) =>
        (f.LeftToCover is { } left ? BookingRules.LeftToCoverWords(left) + ". " : "")
        + f.Service + (f.Used > f.Authorised + 1e-6 ? " over: " : ": ") + Tenth(f.Used) + " of " + Tenth(f.Authorised)
        + (f.Used > f.Authorised + 1e-6 ? " h" : " h with staff on them")
        + " this claim period (" + f.From.ToString("d MMM", RosterView.En) + " – " + f.To.ToString("d MMM", RosterView.En) + ")";

    /// <summary>Hours rounded to a tenth, so sums show no floating-point dust.</summary>
    private static string Tenth(double h) => Math.Round(h, 1, MidpointRounding.AwayFromZero).ToString("0.#", RosterView.En);

    public static Content Visit(Piece p, RosterContext ctx)
    {
        var v = p.Visit;
        // Leave, cannot-come, planned and Outlook visits build their own cards and skip the state
        // and pay logic below.
        if (v.IsLeave) return LeaveVisit(v, ctx);
        if (v.IsCannotCome) return CannotComeVisit(v, ctx);
        if (v.IsPlanned) return PlannedVisit(v, ctx);
        if (v.IsOutlook) return OutlookVisit(v, ctx);
        var client = DrawnClient(v, ctx);
        var outcome = OutcomeOf(v, ctx);
        var (word, wordTone) = StateWord(v, ctx);

        // A lapsed open shift counts as cancelled even without an outcome.
        bool cancelled = LayoutVisit.IsCancellation(outcome) || v.OpenLapsed,
            claimable = !cancelled || LateClaimed(v, ctx, outcome),
            paid = v.IsOpen && !v.OpenLapsed
                || (v.Paid || v.Contractor && claimable) && (ctx.Side != RosterSide.Client || claimable),
            onNow = v.Start <= ctx.Now && v.End > ctx.Now,
            past = v.End <= ctx.Now;
        var title = OtherParty(v, ctx);

        var holiday = v.Holiday == HolidayDecision.Taken && ctx.Side != RosterSide.Client;
        // The holiday title already says the holiday is taken, so repeating it as the word is
        // dropped. The word's tone is left as it was.
        if (holiday && word == "PH Taken") word = null;

        var (series, seriesTip) = SeriesOf(v);
        // The routines mark only appears on visits that are not past, are still going ahead, and
        // have routines left to do.
        var rt = !past && GoesAhead(v, outcome) && client?.Routines is { ToDo: > 0 } routines ? routines : null;
        // The funding-over mark is withheld from cancellations that cannot be claimed.
        var fu = claimable && client?.Funding is { Over: true } funding ? funding : null;

        Content content = new()
        {
            Kind = CardKind.Visit, Key = v.Key,
            Title = holiday ? HolidayTitle : title, AtHouse = v.AtHouse && ctx.Side != RosterSide.Place && !holiday,
            FirstName = holiday ? HolidayTitle : ShortName(v, ctx), Start = v.Start, End = v.End,
            Time = RosterView.Span(v.Start, v.End), StartTime = RosterView.Clock(v.Start),
            Word = word, WordTone = wordTone, Tone = ToneOf(wordTone, v.IsOpen && !v.OpenLapsed, cancelled && !paid),
            Away = v.IsOpen && v.WorkerAway, Paid = paid, Cancelled = cancelled, OutcomeKey = OutcomeKeyOf(v.OpenLapsed ? VisitOutcome.OrgCancelledPaid : outcome, paid), GoneKey = GoneKeyOf(v.OpenLapsed ? VisitOutcome.OrgCancelledPaid : outcome, paid), Past = past,
            OnNow = onNow, Selected = ctx.OpenKey != null && ctx.OpenKey == v.Key,
            KindColour = v.KindColour, Type = holiday ? title : TypeOf([v.KindName], title),
            Place = holiday ? null : v.Place, Suburb = holiday ? null : v.Suburb,
            Holiday = holiday, HolidayKey = HolidayKeyOf(v, holiday),
            Routines = rt is not null, RoutinesAmber = rt?.MustOpen == true, RoutinesTip = rt is null ? null : RoutinesTip(rt),
            Over = fu is not null, OverTip = fu is null ? null : OverTip(fu), OverTag = fu?.LeftToCover is { } left ? BookingRules.LeftToCoverTag(left) : null,
            Agency = v.Contractor,
            Invoiced = v.Invoiced,
            Series = series, Shape = ctx.SeriesShape, SeriesTip = seriesTip,
            Tip = (holiday ? "Public holiday taken · " : "") + TipOf(v, ctx, title, client, outcome, onNow) + " · " + seriesTip
                + (v.Invoiced is { } invoice ? " · " + invoice : ""),
            OpenAsClient = ctx.Side == RosterSide.Client,
            Members = [v],
        };
        return content;
    }

    /// <summary>The key of a visit's holiday mark: taken, worked, or still undecided.</summary>
    public static string? HolidayKeyOf(LayoutVisit v, bool taken) => taken ? "1" : HolidayDecisions.IsWorked(v.Holiday) ? "w" : v.HolidayUndecided ? "u" : null;


    public static Content LeaveVisit(LayoutVisit v, RosterContext ctx)
    {
        var leave = v.Leave;
        // What the leave leaves unpaid, as a share of the shift from its start.
        var hours = (v.End - v.Start).TotalMinutes;
        // Wholly unpaid gives 0. Otherwise the value is the unpaid start as a share of the shift:
        // a 09:00–13:00 shift unpaid from 11:00 gives 120/240 = 0.5. A zero-length shift gives
        // null rather than dividing by zero.
        var unpaid = v.LeaveWhollyUnpaid ? 0
            : v.UnpaidFromWithin is { } from && hours > 0 ? (from - v.Start).TotalMinutes / hours : (double?)null;
        var (series, seriesTip) = SeriesOf(v);
        // The leave card is also lit when its own shift, LeaveOf, is the open one.
        var lit = ctx.OpenKey != null && (ctx.OpenKey == v.Key || ctx.OpenKey == v.LeaveOf);
        return new Content
        {
            Kind = CardKind.Visit, Key = v.Key, Title = leave, FirstName = leave,
            Start = v.Start, End = v.End, Time = RosterView.Span(v.Start, v.End), StartTime = RosterView.Clock(v.Start),
            Past = v.End <= ctx.Now, Selected = lit, KindColour = v.KindColour,
            Series = series, Shape = ctx.SeriesShape, SeriesTip = seriesTip,
            Tip = LeaveTipOf(v, leave), Leave = true, UnpaidFrom = unpaid,
            Members = [v],
        };
    }

    public static Content CannotComeVisit(LayoutVisit v, RosterContext ctx)
    {
        var who = OtherParty(v, ctx);
        var (series, seriesTip) = SeriesOf(v);
        var covered = v.CoveredBy.Count == 0 ? null
            : "Covered by " + string.Join("; ", v.CoveredBy.Select(l => l.Start == v.Start && l.End == v.End ? l.Title
                : l.Title + ", " + RosterView.SpanBeside(v.Start, l.Start, l.End)).Distinct());
        return new Content
        {
            Kind = CardKind.Visit, Key = v.Key, Title = who, FirstName = ShortName(v, ctx),
            Start = v.Start, End = v.End, Time = RosterView.Span(v.Start, v.End), StartTime = RosterView.Clock(v.Start),
            Word = CannotComeWord, Tone = BoxTone.Void, Paid = false, Cancelled = true,
            OutcomeKey = "gone", GoneKey = "unpaid",
            Past = v.End <= ctx.Now, Selected = ctx.OpenKey != null && (ctx.OpenKey == v.Key || ctx.OpenKey == v.CannotComeOf),
            KindColour = v.KindColour, Type = TypeOf([v.KindName], who), Place = v.Place, Suburb = v.Suburb,
            AtHouse = v.AtHouse && ctx.Side != RosterSide.Place, Series = series, Shape = ctx.SeriesShape, SeriesTip = seriesTip,
            Tip = string.Join(" · ", new[] { who, v.Start.ToString("ddd d MMM", RosterView.En) + " " + RosterView.Span(v.Start, v.End),
                string.Equals(v.KindName, who, StringComparison.Ordinal) ? null : v.KindName, RosterView.PlaceLine(v.Place, v.Suburb),
                CannotComeWord,
                covered ?? "Open for cover" }.Where(x => !string.IsNullOrEmpty(x))) + " · " + seriesTip,
            CannotCome = true, Members = [v],
        };
    }


    /// <summary>A planned shift: not yet recorded, never paid.</summary>
    public static Content PlannedVisit(LayoutVisit v, RosterContext ctx) => new()
    {
        Kind = CardKind.Visit, Key = v.Key, Title = v.Title, FirstName = v.Title,
        Start = v.Start, End = v.End, Time = RosterView.Span(v.Start, v.End), StartTime = RosterView.Clock(v.Start),
        Paid = false, Past = v.End <= ctx.Now, Selected = ctx.OpenKey != null && ctx.OpenKey == v.Key,
        KindColour = v.KindColour, Type = "Planned · not recorded", Shape = ctx.SeriesShape,
        Tip = string.Join(" · ", new[] { v.Title, v.Start.ToString("ddd d MMM", RosterView.En) + " " + RosterView.Span(v.Start, v.End), "Planned · not recorded", v.Note }.Where(x => !string.IsNullOrEmpty(x))),
        Planned = true, Members = [v],
    };

    /// <summary>An Outlook appointment shown beside the shifts: not a shift, never paid.</summary>
    public static Content OutlookVisit(LayoutVisit v, RosterContext ctx) => new()
    {
        Kind = CardKind.Visit, Key = v.Key, Title = v.Title, FirstName = v.Title,
        Start = v.Start, End = v.End, Time = RosterView.Span(v.Start, v.End), StartTime = RosterView.Clock(v.Start),
        Paid = false, Past = v.End <= ctx.Now, Selected = ctx.OpenKey != null && ctx.OpenKey == v.Key,
        KindColour = v.KindColour, Type = "Outlook", Shape = ctx.SeriesShape,
        Tip = string.Join(" · ", new[] { v.Title, v.Start.ToString("ddd d MMM", RosterView.En) + " " + RosterView.Span(v.Start, v.End), "In Outlook, not a shift", v.Note }.Where(x => !string.IsNullOrEmpty(x))),
        Outlook = true, Members = [v],
    };

    private static string LeaveTipOf(LayoutVisit v, string title) => string.Join(" · ", new[] {
        title, v.Start.ToString("ddd d MMM", RosterView.En) + " " + RosterView.Span(v.Start, v.End),
        v.Clients.Count != 0 ? v.HouseName ?? string.Join(" and ", v.Clients.Select(c => c.Name)) : null,
        v.KindName, LeaveWords.Tip(v), "the leave took this shift",
        v.CoveredBy.Count == 0 ? null : "covered by " + string.Join("; ", v.CoveredBy.Select(l => l.Start == v.Start && l.End == v.End ? l.Title
            : l.Title + ", " + RosterView.SpanBeside(v.Start, l.Start, l.End)).Distinct()),
    }.Where(s => !string.IsNullOrEmpty(s)));

    /// <summary>An ordinary visit still going ahead: not open, missed or moved, and no outcome that ends it.</summary>
    private static bool GoesAhead(LayoutVisit v, VisitOutcome? outcome) =>
        !v.IsOpen && !v.Missed && !v.Moved && outcome is null or VisitOutcome.ShiftCancelledEarly or VisitOutcome.OrgCancelledUnpaid;

    /// <summary>A visit card's hover text, in one place so every draw of it agrees.</summary>
    private static string TipOf(LayoutVisit v, RosterContext ctx, string title, LayoutClient? client, VisitOutcome? outcome, bool onNow)
    {
        var clientSide = ctx.Side == RosterSide.Client;
        var service = client?.Service
            ?? (clientSide ? null : string.Join(", ", v.Clients.Select(c => c.Service).Where(s => !string.IsNullOrEmpty(s)).Distinct()));
        return string.Join(" · ", new[] {
            title, clientSide ? client?.Name : null,
            v.Start.ToString("ddd d MMM", RosterView.En) + " " + RosterView.Span(v.Start, v.End),
            onNow ? "On now" : null,
            string.Equals(v.KindName, title, StringComparison.Ordinal) ? null : v.KindName,
            RosterView.PlaceLine(v.Place, v.Suburb),
            clientSide || ctx.Side == RosterSide.Place ? null : Who(v),
            service,
            v.IsOpen && v.OpenWhy is { } why ? why + (!v.OpenLapsed && v.OpenSince is { } since ? " · since " + since.ToString("d MMM", RosterView.En) : "") : null,
            v.CoverWhy is { } cover ? "Covering · " + cover : null,
            v.LinkKind is { } link ? "Linked shifts · " + link : null,
            v.Cleared ? "Cleared · not needed" : outcome is { } ended ? v.OutcomeWordsOf(ended) : PhaseWords(v.Phase),
        }.Where(x => !string.IsNullOrEmpty(x)));
    }

    /// <summary>
    /// Consecutive visits folded into one run card: their names, one colour where they share it, and the
    /// cancelled visits it leaves out counted in its tip and listed among its members.
    /// </summary>
    public static Content Run(IReadOnlyList<Content> run, IReadOnlyList<Content> uncounted, RosterContext ctx)
    {
        var names = string.Join(" · ", run.Select(c => c.FirstName));
        var colours = run.Select(c => c.KindColour).Distinct().ToList();
        // The first card's start and the last card's end are taken as the run's span, so the run
        // must arrive ordered by time and must not be empty.
        DateTime start = run[0].Start, end = run[^1].End;
        // Ghosts shared by several run members are counted and listed once, by visit key.
        var ghosts = run.SelectMany(c => c.Ghosts.Select(g => g.Visit)).DistinctBy(v => v.Key).ToList();
        // Both the uncounted cards and the ghosts count as hidden cancellations in the tip.
        var hidden = uncounted.Count + ghosts.Count;
        return new Content
        {
            Kind = CardKind.Run, Key = "run-" + run[0].Key, Title = names, FirstName = names,
            Start = start, End = end, Time = RosterView.Span(start, end), StartTime = RosterView.Clock(start),
            Word = run.Count + " shifts", KindColour = colours.Count == 1 ? colours[0] : "",
            Past = run.All(c => c.Past), OnNow = run.Any(c => c.OnNow), Selected = run.Any(c => c.Selected),
            Shape = ctx.SeriesShape,
            Tip = string.Join(" · ", run.Select(c => c.StartTime + " " + c.Title))
                + (hidden > 0 ? " · " + hidden + " cancelled, not counted" : "") + " · choose to list them",
            OpensPopup = true,
            Members = run.Concat(uncounted).OrderBy(c => c.Start).ThenBy(c => c.Cancelled)
                .SelectMany(c => c.Members).Concat(ghosts).OrderBy(v => v.Start).ToList(),
            Uncounted = hidden,
        };
    }

    /// <summary>
    /// Coinciding visits piled into one overlap card, with one distance bar per visit (at most six) over
    /// the drawn span, and the cancelled ones counted apart.
    /// </summary>
    public static Content Overlap(IReadOnlyList<(Content Card, double From, double To)> members, double drawnStart, double drawnEnd, RosterContext ctx)
    {
        var cards = members.Select(m => m.Card).ToList();
        var names = string.Join(" · ", cards.Select(c => c.FirstName));
        var colours = cards.Select(c => c.KindColour).Distinct().ToList();
        DateTime start = cards.Min(c => c.Start), end = cards.Max(c => c.End);
        // A span of at least one minute keeps the fraction finite when the drawn start and end
        // coincide.
        var span = Math.Max(1, drawnEnd - drawnStart);
        // Fractions are clamped to 0..1, so bars outside the drawn span sit at its edges.
        double At(double minute) => Math.Clamp((minute - drawnStart) / span, 0, 1);
        var ghosts = cards.SelectMany(c => c.Ghosts.Select(g => g.Visit)).DistinctBy(v => v.Key).ToList();
        var live = cards.Count(c => !c.Cancelled);
        var hidden = cards.Count - live + ghosts.Count;
        return new Content
        {
            Kind = CardKind.Overlap, Key = "ov-" + cards[0].Key, Title = names, FirstName = names,
            Start = start, End = end, Time = RosterView.Span(start, end), StartTime = RosterView.Clock(start),
            Word = live >= 2
                ? live + (AnyAtOnce(cards.Where(c => !c.Cancelled).Select(c => (c.Start, c.End))) ? " at once" : " shifts")
                : hidden + " cancelled",
            Tone = cards.Any(c => c.Tone == BoxTone.Warn) ? BoxTone.Warn : BoxTone.None,
            KindColour = colours.Count == 1 ? colours[0] : "",
            Past = cards.All(c => c.Past), OnNow = cards.Any(c => c.OnNow), Selected = cards.Any(c => c.Selected),
            Shape = ctx.SeriesShape,
            Bars = members.Take(6).Select(m => new Bar(At(m.From), At(Math.Max(m.To, m.From + 15)), m.Card.KindColour)).ToList(),
            Tip = string.Join(" · ", cards.Select(c => c.Time + " " + c.Title))
                + (live >= 2 && hidden > 0 ? " · " + hidden + " cancelled, not counted" : "") + " · choose to list them",
            OpensPopup = true,
            Members = cards.SelectMany(c => c.Members).Concat(ghosts).ToList(),
        };
    }

    public static bool AnyAtOnce(IEnumerable<(DateTime Start, DateTime End)> spans)
    {
        // This is a sweep over spans sorted by start, keeping the latest end seen. An empty or
        // single input gives false.
        var seen = DateTime.MinValue;
        foreach (var (start, stop) in spans.OrderBy(s => s.Start))
        {
            // The comparison is strict, so shifts that only touch do not count. 09:00–10:00 and
            // 10:00–11:00 give false, while 09:00–11:00 and 10:00–12:00 give true.
            if (start < seen) return true;
            if (stop > seen) seen = stop;
        }
        return false;
    }

    /// <summary>
    /// For a 200 px column, one lane gives 181 px and two lanes give (200 − 14) / 2 − 4 = 89 px
    /// each.
    /// </summary>
    public static double CardPx(double columnPx, int lanes) =>
        lanes > 1 ? (columnPx - 14) / lanes - 4 : columnPx - 19;

    /// <summary>
    /// What a card showing <paramref name="drawnMinutes"/> of time in a <paramref name="cardPx"/>-wide
    /// tile, <paramref name="lanes"/> across, can show without spilling outside itself.
    /// </summary>
    public static Face FaceOf(Content c, double drawnMinutes, int lanes, double cardPx, RosterContext ctx)
    {
        // Spans shorter than 15 minutes are measured as 15, so tiny cards still get a usable
        // height.
        var usable = Px(Math.Max(15, drawnMinutes), ctx.QuarterPx) - ctx.Metrics.PadPx;
        var line = ctx.Metrics.LinePx;
        int fit = (int)Math.Floor(usable / line);
        // Client-side cards in three or more lanes are always held to one line, whatever their
        // height.
        bool oneLine = fit < 2 || (ctx.Side == RosterSide.Client && !(lanes < 3)),
            sideBySide = lanes > 1, namesOnly = cardPx < NameOnlyBelowPx;
        GhostFit ghost = GhostFit.None;
        if (c.Ghosts.Count > 0 && c.Kind != CardKind.Tail)
            ghost = oneLine ? GhostFit.Chip
                : usable >= 2 * line + GhostFullPx(line) ? GhostFit.Full
                : usable >= line + GhostLinePx(line) ? GhostFit.OneLine
                : GhostFit.Chip;
        // A ghost that only fits as a chip also forces the card onto one line.
        oneLine = oneLine || ghost == GhostFit.Chip;
        var nameOnly = oneLine && sideBySide;

        bool showSign = c.HasSign && !oneLine && cardPx >= SignBelowPx;
        var word = showSign && SignSaysWord(c) ? null : c.Word;
        bool wordWanted = word is not null, typeWanted = c.Type is not null, placeWanted = word is null && c.Place is not null;
        var reserve = ghost switch { GhostFit.OneLine => GhostLinePx(line), GhostFit.Full => GhostFullPx(line), _ => 0 };
        // One line is kept for the title. For example, usable 100 px, line 20 and no reserve give
        // floor(5) − 1 = 4 spare lines.
        var spare = oneLine ? 0 : Math.Max(0, (int)Math.Floor((usable - reserve) / line) - 1);
        // Spare is only decremented when the item is wanted, so an unwanted item costs no line.
        // Once spare reaches zero it can go negative without effect.
        bool Take(bool wanted) => wanted && spare-- > 0; // left to right, the order they are earned: word, then type, then place
        bool wordLine = Take(wordWanted), showType = Take(typeWanted), showPlace = Take(placeWanted);
        // Time is asked for last, so it is the first thing to go on short cards.
        bool showTime = Take(true);
        bool showStart = oneLine && !nameOnly && !namesOnly;
        // The title only wraps to two lines when a line is still spare after everything else has
        // been placed.
        int titleLines = !oneLine && !c.LinkMark && spare > 0 ? 2 : 1;
        double writtenPx = reserve + line * (titleLines + new[] { wordLine, showType, showPlace, showTime }.Count(x => x));
        // The ghost area counts as roomy only when GhostRoomPx of space is left over after all the
        // written lines and the reserve.
        var ghostRoomy = ghost == GhostFit.Full && usable - writtenPx >= GhostRoomPx;
        // When the word is wanted but did not get a line of its own, it rides beside the name.
        bool wordOnName = !oneLine && wordWanted && !wordLine;
        return new Face
        {
            Fit = Math.Max(0, fit), OneLine = oneLine, SideBySide = sideBySide,
            Name = nameOnly ? c.FirstName : c.Title, TitleLines = titleLines, ShowTime = showTime, ShowStart = showStart && c.Type == null,
            NameOnly = oneLine && (nameOnly || namesOnly), ShowWord = word is not null && !nameOnly && !wordLine, WordLine = wordLine,
            ShowRoutines = c.Routines && !nameOnly, ShowOver = c.Over && cardPx >= OverDropsBelowPx, ShowAgency = c.Agency && cardPx >= OverDropsBelowPx,
            ShowType = showType || showStart && c.Type != null, ShowPlace = showPlace, WidthPx = cardPx, Ghost = ghost, GhostRoomy = ghostRoomy, WordOnName = wordOnName,
            ShowSign = showSign,
        };
    }

    /// <summary>Whether a sign already says the card's word: "Review" says nothing a Review sign does not.</summary>
    private static bool SignSaysWord(Content c) => c.Life == LifeMark.Review && c.Word == ReviewWord;

    /// <summary>
    /// For a 20 px line, a full ghost reserves 47 px and a one-line ghost reserves 24 px.
    /// </summary>
    public static double GhostFullPx(double line) => 2 * line + GhostRoomPx;

    public static double GhostLinePx(double line) => line + 4;

    /// <summary>What a drawn bar shows: the same facts as a card, with no limit on width.</summary>
    public static Face BarFace(Content c)
    {
        bool signWanted = c.HasSign;
        var word = signWanted && SignSaysWord(c) ? null : c.Word;
        bool wordWanted = word is not null, more = wordWanted || c.Place is not null;
        return new Face
        {
            Fit = 3, Name = c.Title, ShowTime = c.Type == null || !more,
            WordLine = word is not null, ShowSign = signWanted,
            ShowRoutines = c.Routines, ShowOver = c.Over, ShowAgency = c.Agency,
            ShowType = c.Type is not null, ShowPlace = word is null && c.Place is not null, WidthPx = double.PositiveInfinity,
        };
    }

    /// <summary>A visit a card stands for without drawing it, with the words it is named by.</summary>
    public sealed record Ghost(LayoutVisit Visit, string Name, string FirstName, string Word, string Time, IReadOnlyList<LayoutVisit> InPlace, bool Handover = false);

    public sealed record Segment(double From, double To, string KindColour, bool Sleepover, bool Cancelled, bool First);

    /// <summary>A band in the head's distance bar, fractions of the drawn span: one shift's span and colour.</summary>
    public sealed record Bar(double From, double To, string KindColour);

    /// <summary>Shift, Single, Span, Accepted, Pending, Assigned and Transport are other names
    /// the packing, hover, moves and ghosts read for the one-visit card.</summary>
    public enum CardKind
    {
        Visit, SharedShift, JoinedShift, Run, Overlap, Story, Tail, Together, Stack, Lesson, Clients, Exited, Placement,
        Shift = Visit, Single = Visit, Span = Visit, Accepted = Visit, Pending = Visit, Assigned = Visit, Transport = Visit,
    }

    public enum WordTone { None, Warn, Error, Link, Done, Attention = Warn, Quiet = None }

    /// <summary>A card's own edge tone.</summary>
    public enum BoxTone { None, Warn, Error, Open, Void, Attn }

    public enum SeriesMark { None, OneOff, Series, Changed }

    public enum GhostFit { None, Full, OneLine, Chip }

    public enum LifeMark { None, Review, Missed, Approved, Paid, NotPaid, Done = Approved }

    public sealed record Content
    {
        public required CardKind Kind { get; init; }

        /// <summary>The <c>LayoutVisit.Key</c> (or composed group key) the host uses for selection and tests.</summary>
        public required string Key { get; init; }

        public required string Title { get; init; }
        public required string FirstName { get; init; }
        public required DateTime Start { get; init; }
        public required DateTime End { get; init; }

        public required string Time { get; init; }
        public required string StartTime { get; init; }
        public string? Word { get; init; }
        public WordTone WordTone { get; init; }
        public BoxTone Tone { get; init; }

        public bool Paid { get; init; } = true;

        public bool Cancelled { get; init; }

        public string OutcomeKey { get; init; } = "";

        public string GoneKey { get; init; } = "";

        public bool Past { get; init; }

        /// <summary>The lifecycle mark a card wears, said once for the card and the legend. None = no sign at all.</summary>
        public LifeMark Life
        {
            get
            {
                // Leave, holiday, open and void cards, and cards with no members, never wear a
                // sign.
                if (Leave || Holiday || Tone is BoxTone.Open or BoxTone.Void || Members.Count == 0) return LifeMark.None;
                if (Members.Any(m => m.Missed)) return LifeMark.Missed;
                // Review yields to an error tone, whereas Missed above overrides it.
                if (Tone != BoxTone.Error && Members.Any(m => m.Phase == VisitPhase.AwaitingReview)) return LifeMark.Review;
                // Approval marks need a past card with a plain or warn tone, no gone outcome, and
                // every member approved.
                if (!Past || Tone is not (BoxTone.None or BoxTone.Warn) || OutcomeKey is not ("" or "early") || !Members.All(m => IsApproved(m.Phase))) return LifeMark.None;
                // Not paid is judged on the members. Paid below also needs the card's own Paid
                // flag.
                if (!Members.Any(m => m.Paid)) return LifeMark.NotPaid;
                if (!Paid) return LifeMark.None;
                return Members.All(m => IsPayClosed(m.Phase)) ? LifeMark.Paid : LifeMark.Approved;
            }
        }

        public bool Approved => Life == LifeMark.Approved;
        public bool PayClosed => Life == LifeMark.Paid;
        public bool NotPaidMark => Life == LifeMark.NotPaid;
        public bool HasSign => Life != LifeMark.None;

        public bool AwaitingReview => Life == LifeMark.Review;
        public bool MissedMark => Life == LifeMark.Missed;

        public bool OnNow { get; init; }
        public bool Selected { get; init; }

        public bool GroupSiblingOpen { get; init; }

        public string KindColour { get; init; } = "";
        public string? Type { get; init; }
        public string? Place { get; init; }

        public string? Suburb { get; init; }

        public bool LinkMark { get; init; }

        public string? LinkTip { get; init; }

        public bool Routines { get; init; }
        public bool RoutinesAmber { get; init; }
        public string? RoutinesTip { get; init; }

        public bool AtHouse { get; init; }

        public bool Over { get; init; }
        public bool Agency { get; init; }

        public string? Invoiced { get; init; }

        public string? OverTip { get; init; }
        public string? OverTag { get; init; }

        public SeriesMark Series { get; init; }
        public SeriesShape Shape { get; init; }

        public string SeriesTip { get; init; } = "";
        public required string Tip { get; init; }

        public IReadOnlyList<Segment> Segments { get; init; } = [];

        /// <summary>Each shift's band in an overlap card's distance bar. Empty for every other kind.</summary>
        public IReadOnlyList<Bar> Bars { get; init; } = [];

        /// <summary>Whether a click on the card opens the members list rather than one shift.</summary>
        public bool OpensPopup { get; init; }

        public bool OpenAsClient { get; init; }

        /// <summary>Every visit this card stands for.</summary>
        public IReadOnlyList<LayoutVisit> Members { get; init; } = [];

        /// <summary>Visits a card stands for that it does not count: the cancelled and the undrawn ones.</summary>
        public int Uncounted { get; init; }

        public IReadOnlyList<Ghost> Ghosts { get; init; } = [];

        public string GhostName => string.Join(" · ", Ghosts.Select(g => g.Name).Distinct());
        public string GhostFirstName => string.Join(" · ", Ghosts.Select(g => g.FirstName).Distinct());
        /// <summary>
        /// With no ghosts the distinct count is zero, so "Cancelled" is returned and the list is
        /// never indexed.
        /// </summary>
        public string GhostWord => Ghosts.Select(g => g.Word).Distinct().Count() == 1 ? Ghosts[0].Word : "Cancelled";

        public string? GroupId { get; init; }

        public string? GroupLabel { get; init; }

        public bool Struck => Tone == BoxTone.Void;

        public string ToneKey => Tone switch
        {
            BoxTone.Warn => "warn",
            BoxTone.Error => "err",
            BoxTone.Open => "open",
            BoxTone.Void => "void",
            _ => "",
        };

        public string WordKey => WordTone switch { WordTone.Warn => "warn", WordTone.Error => "err", WordTone.Link => "lk", _ => "" };

        /// <summary>What a shift's left edge says about its own series: one-off, series, or changed.</summary>
        public string RepKey => Series switch { SeriesMark.OneOff => "o", SeriesMark.Series => "s", SeriesMark.Changed => "c", _ => "" };

        public string GroupKey => Kind switch { CardKind.SharedShift => "shared", CardKind.JoinedShift => "joined", CardKind.Overlap => "over", CardKind.Tail => "tail", CardKind.Together => "together", CardKind.Stack => "stack", _ => "" };

        public bool Notch => Shape == SeriesShape.Line && Series == SeriesMark.OneOff;

        public bool Stacked => Shape == SeriesShape.Stack && Series is SeriesMark.Series or SeriesMark.Changed;

        public bool RepeatIcon => Shape == SeriesShape.Icon && Series is SeriesMark.Series or SeriesMark.Changed;

        public bool ChangedDot => Series == SeriesMark.Changed;

        /// <summary>
        /// Two bars inset the text by 17 px. With fewer than two there is no inset.
        /// </summary>
        public double TextInsetPx => Bars.Count >= 2 ? 7 + 5 * Bars.Count : 0;
        public bool Leave { get; init; }
        public bool Holiday { get; init; }

        public string? HolidayKey { get; init; }

        /// <summary>Where within the shift the leave stops being paid: 0 the whole shift is unpaid, null all of it is paid, otherwise the share from its start.</summary>
        public double? UnpaidFrom { get; init; }

        public bool WhollyUnpaid => Leave && UnpaidFrom == 0;

        public string? UnpaidKey => Leave && UnpaidFrom.HasValue ? WhollyUnpaid ? "1" : "p" : null;

        public bool CannotCome { get; init; }

        public bool Away { get; init; }

        public bool StandsIn => Leave || CannotCome;

        public bool NoMenu => CannotCome || Planned || Outlook;

        public bool Planned { get; init; }

        public bool Outlook { get; init; }

        /// <summary>
        /// A key of at least two characters starting with 'l' is rewritten to start with 's', so
        /// "l42" opens "s42". All other keys pass through unchanged.
        /// </summary>
        public static string? OpensKeyOf(string? key) =>
            key is { Length: >= 2 } k && k[0] == 'l' ? "s" + k[1..] : key;

        /// <summary>
        /// A single leave or cannot-come member opens the shift it stands in for. Any other card
        /// opens its own key.
        /// </summary>
        public string? OpensKey => Members.Count == 1 && (Members[0].LeaveOf ?? Members[0].CannotComeOf) is { } key ? key : Key;

        public string? HandoverIn { get; init; }

        public string? HandoverOut { get; init; }

        public bool TailAfter { get; init; }

        public int Count { get; init; }
    }

    /// <summary>What a card's face shows, decided once from its size.</summary>
    public sealed record Face
    {
        public int Fit { get; init; }
        public bool OneLine { get; init; }
        public bool SideBySide { get; init; }
        public string Name { get; init; } = "";
        public int TitleLines { get; init; } = 1;
        public bool ShowTime { get; init; }
        public bool ShowStart { get; init; }
        public bool NameOnly { get; init; }
        public bool ShowWord { get; init; }
        public bool WordLine { get; init; }
        public bool ShowRoutines { get; init; }
        public bool ShowOver { get; init; }
        public bool ShowAgency { get; init; }
        public bool ShowType { get; init; }
        public bool ShowPlace { get; init; }
        public double WidthPx { get; init; }
        public GhostFit Ghost { get; init; }
        public bool GhostRoomy { get; init; }
        public bool WordOnName { get; init; }
        public bool ShowSign { get; init; }
    }
}
