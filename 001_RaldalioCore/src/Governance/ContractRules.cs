using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Raldalio.Core.Governance;

/// <summary>
/// A contract that carries its rates with it. A contract is a period on one
/// provider, and the rates are dated within it: one on the start date and one
/// wherever it changes.
/// </summary>
/// <remarks>
/// This type holds nothing and decides nothing about storage. Whether two terms
/// overlap, which rate is in force on a day, whether a day is priced under one
/// rate or two: every screen must give the same answer, so they all live here.
/// </remarks>
public static class ContractRules
{
    /// <summary>The New Zealand culture, every date on every screen and every email.</summary>
    static readonly CultureInfo Nz = NzCulture.Nz;

    /// <summary>Days before its end at which a contract with no follower reads as ending.</summary>
    public const int EndingWindowDays = 90;

    /// <summary>The longest a contract's name may be.</summary>
    public const int NameMax = 300;

    /// <summary>The longest a contract's number may be.</summary>
    public const int NumberMax = 60;

    /// <summary>The longest a reason may be.</summary>
    public const int WhyMax = 4000;

    /// <summary>One figure past which a typo is almost certain.</summary>
    public const decimal MaxRate = 100_000m;

    /// <summary>The unit order, whatever the database happens to return now.</summary>
    public static readonly IReadOnlyList<ContractPer> PerOrder =
        new[] { ContractPer.Hour, ContractPer.Unit, ContractPer.Night, ContractPer.Day };

    /// <summary>What every gap says of itself, so no two screens phrase it apiece.</summary>
    public const string NoContractWhy = "No contract covers these dates, so they have no rate.";

    /// <summary>
    /// The unit word in place, for the spot price: "$443.41 an hour" and
    /// "$211.75 a day" read the same on a roster cell, a run screen and a claim.
    /// </summary>
    public static string PerWord(ContractPer p) => p switch
    {
        ContractPer.Hour => "an hour",
        ContractPer.Unit => "a unit",
        ContractPer.Night => "a night",
        ContractPer.Day => "a day",
        _ => p.ToString(),
    };

    /// <summary>One calendar day, as every screen and every email prints it.</summary>
    public static string Day(DateTime d) => d.ToString("d MMM yyyy", Nz);

    /// <summary>"$443.41", the figure the contract says, for a sentence.</summary>
    public static string Money(decimal amount) =>
        "$" + amount.ToString("#,##0.00", CultureInfo.InvariantCulture);

    /// <summary>"$211.75 a day", the rate and its unit for a sentence.</summary>
    public static string RateWord(decimal rate, ContractPer per) => $"{Money(rate)} {PerWord(per)}";

    /// <summary>
    /// Months between two dates, counting both ends, for the sentence that says
    /// why widening one was refused.
    /// </summary>
    public static int Months(DateTime start, DateTime end) =>
        (end.Year - start.Year) * 12 + end.Month - start.Month + 1;

    /// <summary>"a, b and c", for the refusal that names more than one service.</summary>
    public static string AndList(IReadOnlyList<string> items) => items.Count switch
    {
        0 => string.Empty,
        1 => items[0],
        _ => string.Join(", ", items.Take(items.Count - 1)) + " and " + items[^1],
    };

    /// <summary>A rate, its effective date and the order it was typed in.</summary>
    public readonly record struct DatedRate(DateTime From, decimal Rate, long Order);

    /// <summary>A contract's period and its rates, for the pure queries below.</summary>
    public sealed record Term(int ContractId, DateTime Start, DateTime End, IReadOnlyList<DatedRate> Rates);

    /// <summary>One stretch of the window under one contract or under none.</summary>
    public readonly record struct PricedSpan(
        DateTime From, DateTime To, int? ContractId, decimal? Rate);

    /// <summary>
    /// The rate in force on a day: effective on or before it, and the latest of
    /// those; of two at the same instant, the one typed last.
    /// </summary>
    public static DatedRate? InForce(IEnumerable<DatedRate> rates, DateTime day)
    {
        DatedRate? best = null;
        foreach (var r in rates)
        {
            // Rates are compared on the date alone, so a rate stamped at any hour of a day is
            // already in force from the start of that day.
            if (r.From.Date > day.Date) continue;
            // The tie-break uses the full From value, not the date. Two rates on one day therefore
            // resolve by the later time first, and by Order only at the same instant.
            if (best is null || r.From > best.Value.From
                || (r.From == best.Value.From && r.Order > best.Value.Order))
                best = r;
        }

        return best;
    }

    /// <summary>
    /// Every day of a window, under the contract that covers it, and under none.
    /// Where two contracts both cover a day the one that started first keeps it:
    /// the overlap check refuses that state for a service type alone, but nothing
    /// stops it when the two contracts cover different service types.
    /// </summary>
    public static List<PricedSpan> Price(IEnumerable<Term> terms, DateTime from, DateTime to)
    {
        from = from.Date; to = to.Date;
        var spans = new List<PricedSpan>();
        if (from > to) return spans;

        var cursor = from;
        foreach (var t in terms.Where(t => t.Start.Date <= to && t.End.Date >= from)
                               .OrderBy(t => t.Start).ThenBy(t => t.ContractId))
        {
            // Clamping to the cursor stops a term that started earlier than the end of the
            // previous term from re-pricing days that term already took. This is how the contract
            // that started first keeps an overlapping day.
            var start = t.Start.Date > cursor ? t.Start.Date : cursor;
            var end = t.End.Date < to ? t.End.Date : to;
            // A term lying wholly inside days already taken clamps to start after end and adds
            // nothing.
            if (start > end) continue;

            // Any days between the last priced day and this term's start become a gap span with no
            // contract and no rate.
            if (start > cursor) spans.Add(new PricedSpan(cursor, start.AddDays(-1), null, null));

            // Only rate dates strictly after start split the term. A rate dated on or before start
            // is found by InForce for the first piece. Distinct stops two rates on one date from
            // making an empty piece.
            var boundaries = t.Rates.Select(r => r.From.Date).Where(d => d > start && d <= end)
                                    .Distinct().OrderBy(d => d).ToList();
            var piece = start;
            // Appending the day after end closes the last piece on end. For example, with start 1
            // Mar, end 31 Mar and a rate change on 15 Mar, the pieces are 1–14 Mar and 15–31 Mar.
            foreach (var next in boundaries.Append(end.AddDays(1)))
            {
                var last = next.AddDays(-1);
                var rate = InForce(t.Rates, piece);
                // A piece before the contract's first rate has nothing in force, so it is reported
                // as uncovered even though the contract's period includes it.
                spans.Add(rate is { } r
                    ? new PricedSpan(piece, last, t.ContractId, r.Rate)
                    : new PricedSpan(piece, last, null, null));
                piece = next;
            }

            // The cursor only ever moves forward, because terms are walked in start order and end
            // never precedes start here.
            cursor = end.AddDays(1);
        }

        // Days after the last term up to the window's end become a trailing gap.
        if (cursor <= to) spans.Add(new PricedSpan(cursor, to, null, null));

        // The same contract and rate either side of a boundary reads as one span.
        var folded = new List<PricedSpan>();
        foreach (var s in spans)
        {
            if (folded.Count > 0)
            {
                var prev = folded[^1];
                // A merge needs the spans to touch. Two uncovered spans also merge, because null
                // equals null on both fields.
                if (prev.ContractId == s.ContractId && prev.Rate == s.Rate && prev.To.AddDays(1) == s.From)
                {
                    folded[^1] = prev with { To = s.To };
                    continue;
                }
            }
            folded.Add(s);
        }

        return folded;
    }

    /// <summary>
    /// How a contract reads on the list. Only a contract within its ending
    /// window that no other contract follows warns.
    /// </summary>
    public sealed record State(string Word, string? Tone, int DaysToEnd, string Sub, bool Ending);

    /// <summary>The screens that read a state colour their badges the one way.</summary>
    public static State StateOf(DateTime start, DateTime end, string? followedBy, DateTime today)
    {
        var daysToEnd = (end.Date - today.Date).Days;
        var sub = followedBy is { Length: > 0 } f ? $"Followed by {f}" : string.Empty;
        // A contract that has not started yet never warns, however close its end is.
        if (start.Date > today.Date) return new State($"Starts {Day(start)}", null, daysToEnd, sub, false);
        if (daysToEnd < 0) return new State("Ended", "muted", daysToEnd, sub, false);
        // Here the follower is given only as a name. Any non-null follower, even an empty string,
        // suppresses the warning, while the Sub line shows it only when it is non-empty.
        return daysToEnd <= EndingWindowDays && followedBy is null
            ? new State(daysToEnd switch
            {
                0 => "Ends today",
                1 => "Ends in 1 day",
                _ => $"Ends in {daysToEnd} days",
            }, "warn", daysToEnd, "No contract follows", true)
            : new State("Current", null, daysToEnd, sub, false);
    }

    /// <summary>A term that already covers a service type, which the validator must say of.</summary>
    public sealed record Covering(int ContractId, string Number, DateTime Start, DateTime End,
        IReadOnlyCollection<int> ServiceTypeIds);

    /// <summary>The one sentence a save is refused in, wherever it is attempted.</summary>
    public static string OverlapRefusal(string serviceType, Covering other) =>
        $"{serviceType} is covered by {other.Number} to {Day(other.End)}. Two contracts never cover one service type on the same day. " +
        $"Start this one on {Day(other.End.AddDays(1))}, or end {other.Number} first.";

    /// <summary>
    /// The two-digit year keeps the home-page note short. Full dates elsewhere use Day.
    /// </summary>
    static string Short(DateTime d) => d.ToString("d MMM yy", Nz);

    /// <summary>A contract as the setup check reads it: its name, number, period and the service type ids it covers.</summary>
    public sealed record Held(string Name, string Number, DateTime Start, DateTime End,
        IReadOnlyCollection<int> ServiceTypeIds);

    internal static bool Contains(Held c, int type) => c.ServiceTypeIds.Contains(type);

    /// <summary>
    /// The home-page note for a stream with a service type no contract covers
    /// today, or with a contract ending within the window that no other contract
    /// follows; <c>null</c> when there is nothing to say.
    /// </summary>
    public static string? SetupWarning(
        string stream,
        IReadOnlyList<(int Id, string Name)> types,
        IReadOnlyList<Held> contracts, DateTime today)
    {
        today = today.Date;
        // With no service types in the stream there is nothing to cover, so there is never a note.
        if (types.Count == 0) return null;
        // A type counts as covered only by a contract whose period includes today, counting both
        // ends, and that lists the type's id.
        var missing = types.Where(t => !contracts.Any(
            c => Contains(c, t.Id) && c.Start.Date <= today && c.End.Date >= today)).ToList();
        var names = missing.Select(t => t.Name).ToList();
        // Uncovered types are reported before any ending contract, so at most one of the two notes
        // ever shows.
        if (names.Count > 0)
            return $"No contract covers {AndList(names)} today, so " +
                   $"{(missing.Count == 1 ? "it has" : "they have")} no rate, and a {stream} run leaves those days out. " +
                   "Record the contract in Governance › Contracts.";

        // Every type is covered today, so what is left to say is a contract
        // ending soon that no other contract follows.
        foreach (var c in contracts
                     .Where(c => c.Start.Date <= today && c.End.Date >= today
                                 && c.End.Date - today <= TimeSpan.FromDays(EndingWindowDays))
                     .OrderBy(c => c.End))
        {
            // Only this stream's types that the contract covers are considered. A contract ending
            // soon for types outside the stream says nothing here.
            var mine = types.Where(t => Contains(c, t.Id)).ToList();
            if (mine.Count == 0) continue;
            // A follower must start after this contract ends and share at least one of those
            // types. Sharing one is enough, so a follower for one type silences the note for all
            // of them.
            var follower = contracts.Any(o =>
                o != c && o.Start.Date > c.End.Date && mine.Any(t => Contains(o, t.Id)));
            if (follower) continue;
            var names2 = mine.Select(t => t.Name).ToList();
            // Contracts are tried by earliest end, so the note names the contract that runs out
            // first.
            return $"{c.Name}, {c.Number}, ends {Short(c.End)} and no contract follows it. " +
                   $"From {Short(c.End.AddDays(1))}, " +
                   $"{AndList(names2.Select(n => n).ToList())} " +
                   $"{(names2.Count == 1 ? "has" : "have")} no rate, and a {stream} run leaves those days out. " +
                   "Record the next contract in Governance › Contracts.";
        }

        return null;
    }

    /// <summary>
    /// What the page says next to a new rate: the days it reprices and, where
    /// some of them are already invoiced, which keep the rate they were invoiced
    /// at. <paramref name="oldRate"/> is the rate the open form was seeded with,
    /// the one the warning names.
    /// </summary>
    public static (string Price, string Note, bool Warn) RateNote(
        DateTime from, DateTime contractEnd, string types,
        DateTime? invoicedFrom, DateTime? invoicedTo, decimal? oldRate, ContractPer per)
    {
        from = from.Date;
        // Only the end of the invoiced stretch decides the warning. A new rate dated on or before
        // that day meets days already invoiced.
        if (invoicedTo is { } di && from <= di.Date)
        {
            // Repricing in effect starts the day after the last invoiced day. For example, with
            // invoicing to 30 Jun, the new rate prices from 1 Jul.
            var afterWarn = di.Date.AddDays(1);
            return ($"{Day(from)} to {Day(di)} is already invoiced, and keeps {(oldRate is { } d ? RateWord(d, per) : "the rate it was invoiced at")}",
                    (invoicedFrom is { } f ? $"Those days were invoiced on the SIL run of {Day(f)} to {Day(di)}. " : "Those days were invoiced already. ")
                    + $"The new rate prices every day from {Day(afterWarn)} to {Day(contractEnd)} on {types}.", true);
        }
        // With nothing invoiced on or after the new rate's date, every day from that date to the
        // contract's end is repriced, and no warning is raised.
        return ($"Reprices every day from {Day(from)} that has not been invoiced yet",
                $"That is {Day(from)} to {Day(contractEnd)} on {types}. A SIL period that crosses {Day(from)} is invoiced in two parts, one at each rate.", false);
    }
}
