using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Houses;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Residential;

/// <summary>
/// The house roster, put into words the staff can act on.
///
/// Drawing the roster and editing one are old work. What this adds is the way of looking at a whole
/// house: how well each stretch of hours is covered, where the staffing falls short, and who could
/// take a shift that is still open.
/// </summary>
public static class HouseRosterRules
{
    /// <summary>
    /// The shortest a resident block is taken to be when packing lanes, so a short block still has
    /// room for its words and the next block on its lane does not crowd it.
    /// </summary>
    public const double ResidentWordsHours = 3;

    /// <summary>
    /// Nobody on the roster when the visit did not go ahead or is over.
    ///
    /// Everyone else counts, awake or asleep, for that question is asked on its own.
    /// </summary>
    /// <param name="o">The outcome of the shift, none if nobody has entered one.</param>
    private static bool NobodyWorks(VisitOutcome? o) => o is
        VisitOutcome.ClientHospitalised or VisitOutcome.ClientGone
        or VisitOutcome.Cancelled or VisitOutcome.Discharged or VisitOutcome.Refused;

    /// <summary>
    /// The shifts built for this picture, the house's own roster and any visit of either kind by
    /// anyone. A shift removed has never been the house's staffing.
    /// </summary>
    public static bool Drawn(ApptShiftCardDto c) => c.State != ShiftState.Removed;

    /// <summary>
    /// The question a card is meant to answer, who is working this shift. A shift with nobody on
    /// it, removed, or whose visit did not go ahead is not coverage, so it is neither drawn green
    /// nor something a cover balance is counted on.
    /// </summary>
    public static bool Covers(ApptShiftCardDto c) => c.WorkerId is not null && Drawn(c) && !NobodyWorks(c.Outcome);

    /// <summary>
    /// Whether a kind's visits are meant to be covered.
    ///
    /// <see cref="HouseRosterKinds.CountsForCover"/> is the rule, this the one that can hand over a
    /// kind it has not met. An unknown kind is not counted for.
    /// </summary>
    public static bool CountsForCover(ApptKindDto? kind) => kind is not null
        && HouseRosterKinds.CountsForCover(kind.AtHouse, kind.CountsTowardSite);

    /// <summary>The shifts in this list the kind says are meant to be covered.</summary>
    /// <param name="cards">Every shift in it.</param>
    /// <param name="counts">Whether a kind counts for cover.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="cards"/> or <paramref name="counts"/> is null.</exception>
    public static IReadOnlyList<ApptShiftCardDto> Counting(
        IEnumerable<ApptShiftCardDto> cards, Func<int, bool> counts)
        => cards.Where(c => counts(c.KindId)).ToList();

    /// <summary>
    /// The shifts on a site's roster that cover hours the site's own staff leave bare.
    ///
    /// <paramref name="site"/> is every shift the site is covered by, its own staff and the house's too.
    /// </summary>
    /// <param name="from">Start of the window, typically the current hour.</param>
    /// <param name="end">End of the window.</param>
    /// <param name="own">Shifts in the window worked by the site's own staff.</param>
    /// <param name="site">Shifts in the window on the site, everyone's.</param>
    /// <param name="asleep">Which work kinds are asleep.</param>
    /// <exception cref="ArgumentNullException"><paramref name="own"/> or <paramref name="site"/> is null.</exception>
    public static IReadOnlyList<ApptShiftCardDto> FromSite(DateTime from, DateTime end,
        IReadOnlyList<ApptShiftCardDto> own, IReadOnlyList<ApptShiftCardDto> site, Func<int, bool> asleep)
    {
        // Bare stretches are judged only on the site's own staff with the default floor of one, so
        // a stretch anyone of theirs covers, even asleep, is not bare.
        var bare = CoverOf(from, end, own, asleep).Where(r => r.Level == Cover.None).ToList();
        // A site shift is kept where it touches any bare stretch even for a moment, and the whole
        // shift is kept, not only its bare hours.
        return site.Where(c => Covers(c) && bare.Any(r => c.Start < r.End && c.End > r.Start))
                   .OrderBy(c => c.Start).ToList();
    }

    /// <summary>
    /// The same shifts with the ones the site's own staff work taken back out.
    ///
    /// Over a window, the site's view is the house's view less the site's own staff, for the site
    /// was rostered separately and hours are not counted twice.
    /// </summary>
    public static IReadOnlyList<ApptShiftCardDto> ForSite(
        IEnumerable<ApptShiftCardDto> counting, IEnumerable<ApptOwnStaffDto> own)
    {
        // Matching is by shift key, so a shift shows here unless one of the site's staff lists its
        // key.
        var theirs = own.SelectMany(o => o.ShiftKeys).ToHashSet();
        return counting.Where(c => !theirs.Contains(c.Key)).ToList();
    }

    /// <summary>
    /// The hours of a window split at every mark, each with how many are on it awake and asleep.
    /// One walk of the marks, for <see cref="CoverOf"/> and <see cref="Gaps"/> want a run per
    /// stretch however many shifts make it, and <see cref="Shortfalls"/> adds marks of its own.
    /// </summary>
    private static IEnumerable<(DateTime S, DateTime E, int Awake, int Asleep)> Pieces(
        DateTime from, DateTime end, IReadOnlyList<ApptShiftCardDto> covering, Func<int, bool> asleep,
        IEnumerable<DateTime>? more = null)
    {
        // Marks outside the open window are dropped and the window's own ends are added back, so
        // the first piece starts at from and the last ends at end. Distinct stops two shifts
        // meeting at one time from making a piece of no length.
        var marks = covering.SelectMany(c => new[] { c.Start, c.End }).Concat(more ?? [])
                            .Where(t => t > from && t < end).Append(from).Append(end).Distinct().Order().ToList();
        for (var i = 0; i + 1 < marks.Count; i++)
        {
            var (s, e) = (marks[i], marks[i + 1]);
            // A shift counts for a piece only where it spans the whole of it. Every start and end
            // inside the window is a mark, so no shift can begin or end partway through a piece. A
            // shift running into the window from before it still spans the first piece, since its
            // start is not kept as a mark.
            var on = covering.Where(c => c.Start <= s && c.End >= e).ToList();
            var awake = on.Count(c => !asleep(c.KindId));
            yield return (s, e, awake, on.Count - awake);
        }
    }

    /// <summary>
    /// What the shifts put on a house, over a window.
    ///
    /// Cut at every time a shift begins or ends, so a run is exactly a stretch those start and end
    /// times do not change inside. Each run says how many are awake on it, whether only sleepers
    /// are, and whether fewer are on than the house's floor.
    /// </summary>
    /// <param name="from">Start of the window, often the current hour alone.</param>
    /// <param name="end">End of the window.</param>
    /// <param name="cards">Every shift shown, over this window and around it.</param>
    /// <param name="asleep">Which work kinds are asleep.</param>
    /// <param name="floor">How many must be on, awake or asleep, at least one.</param>
    public static IReadOnlyList<CoverRun> CoverOf(DateTime from, DateTime end,
        IEnumerable<ApptShiftCardDto> cards, Func<int, bool> asleep, int floor = 1)
    {
        if (end <= from) return [];

        var counted = cards.Where(c => Covers(c) && c.End > from && c.Start < end).ToList();

        var runs = new List<CoverRun>();
        foreach (var (s, e, awake, sleeping) in Pieces(from, end, counted, asleep))
        {
            // Asleep is given only where nobody is awake, so one awake and two asleep reads as
            // One, not Asleep. The floor is judged apart from the level.
            var level = awake >= 2 ? Cover.Two : awake == 1 ? Cover.One : sleeping > 0 ? Cover.Asleep : Cover.None;

            // Fewer on than the floor, awake or asleep, whatever the level says.
            var isShort = awake + sleeping < Math.Max(1, floor);

            // A run is extended only when level, shortness and adjacency all match, so two
            // stretches at the same level but on either side of the floor stay apart. Pieces
            // always yields touching stretches, so the End check holds on every step after the
            // first.
            if (runs.Count > 0 && runs[^1].Level == level && runs[^1].Short == isShort && runs[^1].End == s)
                runs[^1] = runs[^1] with { End = e }; // Same as the stretch before it.
            else runs.Add(new CoverRun(s, e, level, isShort));
        }

        return runs;
    }

    /// <summary>
    /// The hours of a window where fewer are on than the house's floor, each with the first open
    /// shift already drawn over it and the fewest that were on at any point of it.
    /// </summary>
    public static IReadOnlyList<Gap> Gaps(DateTime from, DateTime end,
        IReadOnlyList<ApptShiftCardDto> cards, Func<int, bool> asleep, int floor = 1)
    {
        if (end <= from) return [];

        var counted = cards.Where(c => Covers(c) && c.End > from && c.Start < end).ToList();

        var short_ = new List<(DateTime S, DateTime E, int Members)>();
        foreach (var (s, e, awake, sleeping) in Pieces(from, end, counted, asleep))
        {
            var members = awake + sleeping;
            // A floor of zero or less is raised to one, so a stretch with nobody on is always
            // short.
            if (members >= Math.Max(1, floor)) continue;

            // Touching short pieces are joined whatever their counts, keeping the lowest count
            // seen. For example pieces with 1 and then 0 on give one gap with On of 0.
            if (short_.Count > 0 && short_[^1].E == s)
                short_[^1] = (short_[^1].S, e, Math.Min(short_[^1].Members, members));
            else short_.Add((s, e, members));
        }

        // The open shift is looked for in every card passed in, not only the counted ones, because
        // an open shift has no worker and Covers never lets it through. Only the first by start is
        // kept.
        return short_.Select(r => new Gap(r.S, r.E,
            cards.Where(c => c.WorkerId is null && Drawn(c) && c.Start < r.E && c.End > r.S)
                 .OrderBy(c => c.Start).FirstOrDefault(), r.Members)).ToList();
    }

    /// <summary>
    /// Where a site's own shifts fall short of its staffing, awake by day and awake and asleep by
    /// night, merged where one stretch runs on into the next with the same counts.
    ///
    /// Hours the site is away from the house are left out.
    /// </summary>
    /// <param name="from">Start of the window, typically the day shown.</param>
    /// <param name="end">End of the window.</param>
    /// <param name="o">The site and its staffing.</param>
    /// <param name="cards">Shifts in the window, only the site's own are counted.</param>
    /// <param name="asleep">Which work kinds are asleep.</param>
    public static IReadOnlyList<Shortfall> Shortfalls(DateTime from, DateTime end,
        ApptOwnStaffDto o, IEnumerable<ApptShiftCardDto> cards, Func<int, bool> asleep)
    {
        if (end <= from) return [];

        var keys = o.ShiftKeys.ToHashSet();
        // DistinctBy keeps one card per key, so a shift listed twice in cards is not counted as
        // two people.
        var counted = cards.Where(c => keys.Contains(c.Key) && Covers(c) && c.End > from && c.Start < end).DistinctBy(c => c.Key).ToList();

        // The times the need changes at: night starting and ending, and the site going out and coming back.
        var marks = Enumerable.Range(-1, (end.Date - from.Date).Days + 2).Select(d => from.Date.AddDays(d))
                              .SelectMany(d => new[] { d + o.NightFrom, d + o.NightTo })
                              .Concat(o.Out.SelectMany(x => new[] { x.Start, x.End }));

        var runs = new List<Shortfall>();

        foreach (var (s, e, awake, sleeping) in Pieces(from, end, counted, asleep, marks))
        {
            // An hour where the site is away from the house is not staffed from it at all.
            if (o.Out.Any(x => x.Start <= s && x.End >= e)) continue;

            // Night or day is judged at the start of the piece. Night starts and ends are marks,
            // so a piece never crosses from one to the other.
            var (needAwake, needAsleep) = HouseStaffingRules.AtNight(s.TimeOfDay, o.NightFrom, o.NightTo)
                ? (o.NightAwake, o.NightAsleep) : (o.DayAwake, 0);

            // A shortfall is less than the house needs, more wakeful people than it asks for is not one.
            if (awake >= needAwake && awake + sleeping >= needAwake + needAsleep) continue;

            var run = new Shortfall(o, s, e, awake, sleeping, needAwake, needAsleep);

            // The new run is compared with the last one stretched to the same hours, so the two
            // join only where the site and all four counts agree.
            if (runs.Count > 0 && runs[^1].End == s && runs[^1] with { Start = s, End = e } == run)
                runs[^1] = runs[^1] with { End = e };
            else runs.Add(run);
        }

        return runs;
    }

    /// <summary>A shortfall in words, how many are awake and asleep against how many are needed.</summary>
    public static string ShortWords(Shortfall s)
    {
        var parts = new List<string>();
        if (s.Awake < s.NeedAwake) parts.Add($"{s.Awake} of {s.NeedAwake} awake");

        // An extra awake member over the need counts toward those asleep.
        var sleeping = s.Asleep + Math.Max(0, s.Awake - s.NeedAwake);
        if (sleeping < s.NeedAsleep) parts.Add($"{sleeping} of {s.NeedAsleep} asleep");

        return string.Join(", ", parts);
    }

    /// <summary>
    /// Runs that are short and follow on from each other joined into one, so a short stretch is
    /// read at a length a person can act on. The joined run keeps the first level other than none.
    /// </summary>
    /// <param name="runs">Runs in time order.</param>
    public static IReadOnlyList<CoverRun> ShortJoined(IReadOnlyList<CoverRun> runs)
    {
        var byShort = new List<CoverRun>();
        foreach (var r in runs)
        {
            // Only short runs that touch are joined. A run that is not short always stays as it
            // was, even where it has the same level as the one before.
            if (byShort.Count > 0 && r.Short && byShort[^1].Short && byShort[^1].End == r.Start)
                byShort[^1] = byShort[^1] with { End = r.End, Level = byShort[^1].Level == Cover.None ? r.Level : byShort[^1].Level };
            else byShort.Add(r);
        }

        return byShort;
    }

    /// <summary>
    /// The runs clipped to a day, so where one crosses midnight it is drawn and credited against
    /// that day and the next rather than twice over the same hours.
    /// </summary>
    public static IReadOnlyList<CoverRun> OnDay(IReadOnlyList<CoverRun> runs, DateTime day)
    {
        var (s, e) = (day.Date, day.Date.AddDays(1));
        // Clipping can split a run that crosses midnight into two days, but it never widens one. A
        // run wholly outside the day is dropped.
        return [.. runs.Where(r => r.End > s && r.Start < e)
                       .Select(r => r with { Start = r.Start < s ? s : r.Start, End = r.End > e ? e : r.End })];
    }

    /// <summary>
    /// The cards of a day packed into lanes, the up-and-down lanes of a roster grid.
    /// </summary>
    /// <param name="day">The day shown, a card is clipped to it.</param>
    /// <param name="cards">Every card on the chart, placed on any day it runs into.</param>
    /// <returns>The lanes, none where no card falls on the day.</returns>
    public static IReadOnlyList<IReadOnlyList<Piece>> Lanes(DateTime day, IEnumerable<ApptShiftCardDto> cards)
    {
        var (s, e) = (day.Date, day.Date.AddDays(1));
        var placed = cards.Where(c => Drawn(c) && c.End > s && c.Start < e)
                          .Select(c => (Card: c, Start: c.Start < s ? s : c.Start, End: c.End > e ? e : c.End))
                          .OrderBy(p => p.Start)
                          .ThenByDescending(p => p.End) // Where two start as one, the longer is drawn above.
                          .ThenBy(p => p.Card.WorkerId is null) // then those nobody has taken
                          .ToList();

        var lanes = new List<List<Piece>>(); // Each lane, in start order.
        var ends = new List<DateTime>(); // When each one frees, for a card starts as another ends.

        foreach (var p in placed)
        {
            // The lane freed latest by the time this card starts, so a card that begins where
            // another ends shares its lane and a seamless day is drawn as one row and not two
            // stacked. A card that overlaps every lane opens a new one.
            var lane = -1;

            for (var i = 0; i < ends.Count; i++)
                if (ends[i] <= p.Start && (lane < 0 || ends[i] > ends[lane])) lane = i;

            if (lane < 0)
            {
                lane = ends.Count;
                ends.Add(p.End);
                lanes.Add([]);
            }

            // For a new lane this repeats the value just added, which does no harm.
            ends[lane] = p.End;
            lanes[lane].Add(new Piece(p.Card, p.Start, p.End, lane));
        }

        return lanes;
    }

    /// <summary>
    /// The resident blocks of a day packed into lanes, those at home before those away, then by
    /// start and name. A block shorter than <see cref="ResidentWordsHours"/> holds its lane that long.
    /// </summary>
    /// <param name="day">The day shown, a block is clipped to it.</param>
    /// <param name="times">Every block, run into the day or not.</param>
    /// <returns>The lanes, none where no block falls on the day.</returns>
    public static IReadOnlyList<IReadOnlyList<ResidentPiece>> ResidentLanes(DateTime day,
        IEnumerable<ApptResidentTimeDto> times)
    {
        var (s, e) = (day.Date, day.Date.AddDays(1));
        var placed = times.Where(t => t.End > s && t.Start < e)
                          .Select(t => new ResidentPiece(t, t.Start < s ? s : t.Start, t.End > e ? e : t.End))
                          .OrderBy(p => p.Time.Away)
                          .ThenBy(p => p.Start)
                          .ThenBy(p => p.Time.Name, StringComparer.Ordinal)
                          .ToList();

        var ends = new List<DateTime>();
        var lanes = new List<List<ResidentPiece>>();

        foreach (var p in placed)
        {
            // A block shorter than ResidentWordsHours holds its lane for that long, so it can
            // reach past midnight. It only counts toward when the lane frees; the block keeps its
            // clipped end.
            var end = p.End - p.Start < TimeSpan.FromHours(ResidentWordsHours) ? p.Start.AddHours(ResidentWordsHours) : p.End;

            // Resident lanes take the first free lane, not the latest freed, so those at home fill
            // the top lanes before those away.
            var lane = ends.FindIndex(x => x <= p.Start);

            if (lane < 0)
            {
                lane = ends.Count;
                ends.Add(end);
                lanes.Add([]);
            }

            ends[lane] = end;
            lanes[lane].Add(p);
        }

        return lanes;
    }

    /// <summary>
    /// Everyone the house staff, against one shift, with what it would mean for them, the freest
    /// first and then the one with least on their plate.
    /// </summary>
    /// <param name="start">Start of the shift.</param>
    /// <param name="end">End of it.</param>
    /// <param name="staff">The house's staff and their weeks, see <see cref="ApptHouseStaffDto"/>.</param>
    /// <param name="cards">The roster they draw from, for the shift they would be on.</param>
    /// <param name="absences">Whose are away.</param>
    public static IReadOnlyList<Candidate> WhoCanTake(DateTime start, DateTime end,
        IEnumerable<ApptHouseStaffDto> staff, IReadOnlyList<ApptShiftCardDto> cards,
        IReadOnlyList<ApptAbsenceDto> absences)
        => staff.Select(p =>
        {
            // Only shifts that cover count here, so a shift this person is named on whose visit
            // did not go ahead neither blocks them nor counts as one they run on from.
            var worked = cards.Where(c => c.WorkerId == p.UserId && Covers(c)).ToList();
            var overlap = worked.FirstOrDefault(c => c.Start < end && c.End > start);
            if (overlap is not null) // Already on a shift over it here.
                return new Candidate(p, Fit.On, "On " + SeriesRules.Span(overlap.Start, overlap.End));

            // Checks run in order: on a shift here, busy elsewhere, away, then back-to-back. A
            // person on shift and also on leave therefore shows as On.
            var sleeping = p.Busy.FirstOrDefault(b => b.Start < end && b.End > start);
            if (sleeping is not null) // Busy over it elsewhere.
                return new Candidate(p, Fit.On, "On " + SeriesRules.Span(sleeping.Start, sleeping.End));

            var away = absences.FirstOrDefault(a => a.PersonId == p.UserId && a.Start < end && a.End > start && Away(a));

            if (away is not null)
                return new Candidate(p, Fit.Away,
                    away.Kind == AbsenceKind.Leave ? "On leave" : away.Label);

            // Runs back-to-back with one of their shifts.
            var fitsGap = worked.FirstOrDefault(c => c.End == start || c.Start == end);
            if (fitsGap is not null)
                return new Candidate(p, Fit.RunsOn,
                    "Runs on from " + SeriesRules.Span(fitsGap.Start, fitsGap.End));

            return new Candidate(p, Fit.Free, "Free");
        })
        // Where both fit, the one with least on their plate.
        .OrderBy(c => c.Fit).ThenBy(c => c.Staff.HouseMinutes + c.Staff.Sleepovers * 480).ThenBy(c => c.Staff.Name)
        .ToList();

    /// <summary>
    /// Whether an absence takes a person off the floor: leave, an absence in one of the zones that
    /// keep them away, or a block booked against them.
    /// </summary>
    private static bool Away(ApptAbsenceDto a) => a.Kind == AbsenceKind.Leave
        || a.Zone is AbsenceZone.Mandatory or AbsenceZone.Optional
        || a.Enforcement == BlockEnforcement.Booked;

    /// <summary>Hours in what a roster says, half an hour "0.5h".</summary>
    /// <param name="minutes">A length the roster has already totalled.</param>
    /// <example><code>HouseRosterRules.Hours(480) == "8h"</code></example>
    public static string Hours(int minutes) => (minutes / 60.0).ToString("0.##", CultureInfo.InvariantCulture) + "h";

    /// <summary>
    /// What a member of the house staff is rostered for, in their own words: hours here,
    /// sleepovers, the total with them, and what they work elsewhere.
    /// </summary>
    public static string Rostered(ApptHouseStaffDto s)
    {
        var here = new List<string> { Hours(s.HouseMinutes) + " here" };
        if (s.Sleepovers > 0) here.Add(SleepoverWords(s.Sleepovers, s.SleepoverMinutes));
        if (s.SleepoverMinutes > 0) here.Add(Hours(s.HouseMinutes + s.SleepoverMinutes) + " here in all");

        if (s.ElsewhereMinutes is { } away and > 0) here.Add(Hours(away) + " elsewhere");

        if (s.ElsewhereSleepovers is { } nights and > 0)
            here.Add(SleepoverWords(nights, s.ElsewhereSleepoverMinutes ?? 0, " elsewhere"));

        return string.Join(" · ", here);
    }

    /// <summary>A sleepover count, and the hours they run to.</summary>
    /// <param name="count">Sleepovers.</param>
    /// <param name="minutes">Their hours. Where none are known they are simply not added.</param>
    /// <param name="where">Words naming where, said after the count.</param>
    public static string SleepoverWords(int count, int minutes, string where = "")
        => (count == 1 ? "1 sleepover" : $"{count} sleepovers") + where + (minutes > 0 ? " (" + Hours(minutes) + ")" : "");

    /// <summary>
    /// Over or under the hours budgeted, by the balance not the count alone.
    /// </summary>
    /// <param name="awakeMinutes">Awake minutes rostered.</param>
    /// <param name="budgetHours">What was budgeted, none where nothing was.</param>
    public static (string Words, bool Over)? Budget(int awakeMinutes, int? budgetHours)
    {
        // Null, zero and negative budgets all give no result.
        if (budgetHours is not > 0) return null;

        // For example 2430 awake minutes against a budget of 40 hours leaves 30, which reads "40h
        // budgeted: 0.5h over".
        var left = awakeMinutes - budgetHours.Value * 60;
        var those = $"{budgetHours}h budgeted: ";
        return left > 0 ? (those + Hours(left) + " over", true)
             : left < 0 ? (those + Hours(-left) + " under", false)
             : (those + "exactly on it", false);
    }

    /// <summary>A pool as its owner names it, with the ratio beside it where there is one.</summary>
    /// <param name="p">The pool.</param>
    /// <param name="onSite">
    /// Where the pool belongs to no client, whether it is named as the site's pool rather than the
    /// house's.
    /// </param>
    public static string PoolTitle(ApptHourPoolDto p, bool onSite)
        => p.ClientId is null ? onSite ? "Site pool" : "House pool" : p.Ratio is null ? p.Name : p.Name + " · " + p.Ratio;

    /// <summary>What is left of a pool, and which way.</summary>
    /// <param name="p">The pool.</param>
    /// <returns>The hours and what became of them, "over" where there are more hours used than funded.</returns>
    public static (string Hours, string Words) PoolLeft(ApptHourPoolDto p)
    {
        var left = p.FundedMinutes - p.UsedMinutes;
        return left > 0 ? (Hours(left), "left") : left < 0 ? (Hours(-left), "over") : ("None", "left");
    }

    /// <summary>The bar for what a pool has used against how many hours it has: used, and over.</summary>
    /// <param name="p">The pool.</param>
    /// <returns>Percentages of the bar, never summing past full.</returns>
    public static (double Used, double Over) PoolBar(ApptHourPoolDto p)
    {
        // With nothing funded, any use fills the bar as all over, 100 over.
        if (p.FundedMinutes <= 0) return (0, p.UsedMinutes > 0 ? 100 : 0);

        if (p.UsedMinutes <= p.FundedMinutes)
            return (Math.Round(100.0 * p.UsedMinutes / p.FundedMinutes, 2), 0);

        // Once over, the bar is scaled to what was used. For example 600 funded and 800 used gives
        // 75 used and 25 over, which sum to the whole bar.
        var used = Math.Round(100.0 * p.FundedMinutes / p.UsedMinutes, 2);
        return (used, Math.Round(100 - used, 2));
    }

    /// <summary>A pool's foot words, what is rostered and what it shares with the rest of the house.</summary>
    /// <param name="p">The pool.</param>
    public static (string First, string? Second) PoolLines(ApptHourPoolDto p)
    {
        var first = "Rostered " + Hours(p.UsedMinutes) + " of " + Hours(p.FundedMinutes);
        if (p.ClientId is not null) return (first, "Their own staff's hours, sleepovers counted");

        var extra = new List<string>();
        if (p.Residents > 0) extra.Add(p.Residents == 1 ? "1 shared resident" : $"{p.Residents} shared residents");
        if (p.SiteMinutes > 0) extra.Add(Hours(p.SiteMinutes) + " of the site's own");

        return (first, extra.Count == 0 ? null : string.Join(" and ", extra));
    }

    /// <summary>A pool bar's label, what is rostered against what is funded.</summary>
    /// <param name="p">The pool.</param>
    public static string PoolBarLabel(ApptHourPoolDto p)
        => Hours(p.UsedMinutes) + " of " + Hours(p.FundedMinutes) + " rostered"
         + (p.UsedMinutes > p.FundedMinutes ? ", " + Hours(p.UsedMinutes - p.FundedMinutes) + " over" : "");

    /// <summary>The house staff, most rostered first, then by name.</summary>
    public static IEnumerable<ApptHouseStaffDto> ByHours(IEnumerable<ApptHouseStaffDto> rows)
        => rows.OrderByDescending(r => r.HouseMinutes + r.SleepoverMinutes).ThenBy(r => r.Name, StringComparer.CurrentCultureIgnoreCase);

    /// <summary>A time a person acts on, the day and the span, or both days where it runs on past the next midnight.</summary>
    public static string When(DateTime start, DateTime end)
        => start.Date == end.Date || end == start.Date.AddDays(1)
            ? $"{BookingRules.Day(start)}, {SeriesRules.Span(start, end)}"
            : $"{BookingRules.Day(start)}, {SeriesRules.Clock(start)} – {BookingRules.Day(end)}, {SeriesRules.Clock(end)}";

    /// <summary>How long a shift is, in hours from an hour up and in minutes below.</summary>
    public static string Length(int minutes) => minutes >= 60 ? Hours(minutes) : $"{minutes} min";

    /// <summary>A stretch of hours with one level of cover.</summary>
    /// <param name="Start">Start of the stretch, inclusive.</param>
    /// <param name="End">End of the stretch, exclusive.</param>
    /// <param name="Level">How many of the house's people are awake on it, or whether only sleepers are.</param>
    /// <param name="Short">True where fewer are on, awake or asleep, than the house's floor.</param>
    public sealed record CoverRun(DateTime Start, DateTime End, Cover Level, bool Short = false)
    {
        /// <summary>Length in minutes.</summary>
        public int Minutes => (int)(End - Start).TotalMinutes;
    }

    /// <summary>A stretch with fewer on than the floor, and the open shift already drawn over it.</summary>
    /// <param name="Start">Beginning.</param>
    /// <param name="End">End of it.</param>
    /// <param name="OpenSeat">A shift drawn for these hours with nobody on it yet, or none.</param>
    /// <param name="On">The fewest on at any point of it.</param>
    public sealed record Gap(DateTime Start, DateTime End, ApptShiftCardDto? OpenSeat, int On = 0)
    {
        /// <summary>Length in minutes.</summary>
        public int Minutes => (int)(End - Start).TotalMinutes;
    }

    /// <summary>
    /// The hours a site's own staff leave unfilled against its staffing.
    /// </summary>
    /// <param name="Resident">The site and its staffing.</param>
    /// <param name="Start">Beginning of the run.</param>
    /// <param name="End">End of it.</param>
    /// <param name="Awake">How many are on awake.</param>
    /// <param name="Asleep">How many are on asleep.</param>
    /// <param name="NeedAwake">How many must be awake.</param>
    /// <param name="NeedAsleep">How many must be asleep.</param>
    public sealed record Shortfall(
        ApptOwnStaffDto Resident,
        DateTime Start,
        DateTime End,
        int Awake,
        int Asleep,
        int NeedAwake,
        int NeedAsleep)
    {
        /// <summary>Length in minutes.</summary>
        public int Minutes => (int)(End - Start).TotalMinutes;

        /// <summary>Whether fewer are awake than needed, the first thing to name.</summary>
        public bool AwakeShort => Awake < NeedAwake;
    }

    /// <summary>How well a stretch is covered.</summary>
    public enum Cover : byte
    {
        /// <summary>Nobody on.</summary>
        None,

        /// <summary>Only those asleep.</summary>
        Asleep,

        /// <summary>One awake.</summary>
        One,

        /// <summary>Two or more awake.</summary>
        Two,
        Awake1 = One, Awake2 = Two, SleepOver = Asleep
    }

    /// <summary>One of a day's cards and the lane it was packed into.</summary>
    /// <param name="Card">The booking as the board drew it.</param>
    /// <param name="Start">Where it begins on this day, midnight where it ran on from yesterday.</param>
    /// <param name="End">Where it ends on this day, clipped the same way.</param>
    /// <param name="Lane">Which up-and-down lane, 0 for the first.</param>
    public sealed record Piece(ApptShiftCardDto Card, DateTime Start, DateTime End, int Lane)
    {
        /// <summary>True where it began the day before.</summary>
        public bool FromDayBefore => Card.Start < Start;

        /// <summary>True where it keeps on after midnight.</summary>
        public bool RunsOn => Card.End > End;
    }

    /// <summary>One resident block on a day, <see cref="ApptResidentTimeDto"/> clipped to it like a <see cref="Piece"/>.</summary>
    public sealed record ResidentPiece(ApptResidentTimeDto Time, DateTime Start, DateTime End);

    /// <summary>
    /// One of the house's staff as <see cref="WhoCanTake"/> sees them on a given shift.
    /// </summary>
    /// <param name="Staff">Who.</param>
    /// <param name="Fit">How clear they are of the shift, most desirable first.</param>
    /// <param name="Words">Why they are or are not free for it.</param>
    public sealed record Candidate(ApptHouseStaffDto Staff, Fit Fit, string Words);

    /// <summary>How free a worker is for a shift, the order they are offered for it.</summary>
    public enum Fit : byte
    {
        /// <summary>Free.</summary>
        Free,

        /// <summary>It runs on from or into a shift of theirs.</summary>
        RunsOn,

        /// <summary>Away, on leave or otherwise off the floor.</summary>
        Away,

        /// <summary>Already on a shift or busy over it.</summary>
        On,
        Rostered = On, Overtime = RunsOn
    }
}
