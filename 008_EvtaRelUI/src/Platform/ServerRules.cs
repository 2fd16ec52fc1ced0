using System.Globalization;
using Raldalio.Application.DTOs.Management;
using Raldalio.Core;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Platform;

/// <summary>
/// The choices on the server page that a view would otherwise be the only place they could be
/// wrong. Kept beside the other rule sets rather than in the page, so they are testable.
/// </summary>
public static class ServerRules
{
    /// <summary>
    /// Where a call counts as slow, and where it counts as very slow.
    /// </summary>
    public const int SlowMs = 5_000;

    /// <summary>
    /// Band treats 5,000 to 29,999 ms as slow and 30,000 ms and above as very slow.
    /// </summary>
    public const int VerySlowMs = 30_000;

    /// <summary>
    /// The length scale a stall's bar is drawn on, in milliseconds, logarithmic.
    /// </summary>
    /// <remarks>
    /// Most stalls are short, and a linear bar over them reads as nothing but background.
    /// One second should be visibly shorter than a minute, so it is a log scale, and a fifth
    /// of a second is a mark rather than a sliver.
    /// </remarks>
    public const double ScaleFloorMs = 100;

    /// <summary>
    /// Anything outside 100 ms to 200,000 ms is clamped, so it draws at an end of the bar.
    /// </summary>
    public const double ScaleCeilingMs = 200_000;

    /// <summary>
    /// How much of a statement the Statements list prints. A generated report's WHERE clause can run
    /// very long, and the first four hundred characters are the statement.
    /// </summary>
    public const int StatementDisplayLimit = 400;

    /// <summary>The notice a failed or unreadable scope produces, wherever it appears.</summary>
    public const string LimitedLine = "Only this API's own connections were visible. The account reading the processlist has no PROCESS privilege on this server, so a statement in the old system, the mobile API or a backup cannot be named.";

    /// <summary>"This server · db-1 · every app on it".</summary>
    public static string ScopeLine(string server) => $"This server · {server} · every app on it";

    // ======================= colour bands =======================

    /// <summary>
    /// The shared form: fixed bands rather than a continuous hue.
    /// </summary>
    public static (string Label, string Band)? Band(int? ms)
    {
        // An unknown duration gets no band, the same as a fast one.
        if (ms is null) return null;
        if (ms < SlowMs) return null;
        return ms < VerySlowMs ? ("Slow", "warn") : ("Very slow", "bad");
    }

    /// <summary>
    /// Sustained load, which is a different fact from a percentage read at one minute.
    /// </summary>
    public const decimal CpuBusyPercent = 70;

    /// <summary>
    /// Both limits are inclusive: exactly 90% is Full and exactly 70% is Busy.
    /// </summary>
    public const decimal CpuFullPercent = 90;

    /// <summary>
    /// The thresholds carry through. Busy earns warn; Full earns bad.
    /// </summary>
    public static (string Label, string Band)? CpuBand(decimal? percent)
    {
        if (percent is null) return null;
        if (percent >= CpuFullPercent) return ("Full", "bad");
        return percent >= CpuBusyPercent ? ("Busy", "warn") : null;
    }

    // ======================= the CPU panel =======================

    /// <summary>One percentage to a whole number, because nothing on this panel knows a tenth.</summary>
    public static string Percent(decimal percent) =>
        decimal.Round(percent, MidpointRounding.AwayFromZero).ToString("0", CultureInfo.InvariantCulture) + "%";

    /// <summary>
    /// The reading as words: what is using this machine, and how much of that is the API's own
    /// process.
    /// </summary>
    public static string CpuNowLine(CpuReading cpu)
    {
        var now = cpu.Latest;
        // No reading yet, rather than a zero; nothing else on the line could be worked out.
        if (now is null) return "The first reading lands a minute after the API starts";

        // "1 core" but "4 cores".
        var cores = $"{cpu.Cores} core{(cpu.Cores == 1 ? "" : "s")}";

        // No host figure is not "everything else is 0%". The API burns this machine's own CPU,
        // so a zero here would read as a statement about this machine and mean ours.
        if (now.HostPercent is not { } host)
        {
            // Only the API's share is given when the host figure is missing, so no "everything
            // else" is worked out from a guess.
            return $"API {Percent(now.ApiPercent)} of {cores} · this machine's own figure cannot be read here";
        }

        // Clamped at zero: host and API are separate samples, so the API can briefly read above
        // the host, for example 41% against 40%, which would otherwise give a negative remainder.
        var parts = new List<string> { "Now " + Percent(host), "API " + Percent(now.ApiPercent), "everything else " + Percent(Math.Max(0m, host - now.ApiPercent)) };

        // Load is the saturation number CPU understates on a busy machine.
        if (now.Load1 is { } load) parts.Add("load " + load.ToString("0.0", CultureInfo.InvariantCulture) + " on " + cores);
        return string.Join(" · ", parts);
    }

    /// <summary>
    /// A bar's height. The whole machine where the collector could read it; the API's share
    /// where it could not.
    /// </summary>
    public static decimal? CpuBarPercent(CpuBucket bucket) => bucket.HostPercent ?? bucket.ApiPercent;

    /// <summary>
    /// A bar's tooltip. The API's share is named against the machine's for every bucket the
    /// collector could read the machine in.
    /// </summary>
    public static string CpuBarTitle(CpuBucket b)
    {
        // Bucket times are shown in New Zealand time.
        var when = Nz(b.StartUtc, "HH:mm");

        if (b.HostPercent is { } host)
        {
            // A missing peak falls back to the average, and a missing API share is shown as 0%.
            return $"{when} · {Percent(host)} average, highest minute {Percent(b.HostPeak ?? host)} · API {Percent(b.ApiPercent ?? 0)}";
        }
        if (b.ApiPercent is not { } api) return when + " · no reading";

        return $"{when} · API {Percent(api)}";
    }

    /// <summary>
    /// The image's summary under it. Counted off the same figures as the bars, so it can not say
    /// busy where nothing was drawn busy.
    /// </summary>
    public static string CpuStripLabel(CpuReading cpu)
    {
        // Buckets with neither figure are dropped, so they neither lower the highest value nor
        // count toward busy.
        var levels = cpu.Strip.Select(CpuBarPercent).Where(p => p is not null).Select(p => p!.Value).ToList();
        if (levels.Count == 0) return "The server's CPU over the last 24 hours. No readings yet.";

        // Counts only Full buckets, at 90% or more, not the Busy threshold.
        var busy = levels.Count(p => p >= CpuFullPercent);
        return $"The server's CPU over the last 24 hours in 5-minute buckets. Highest {Percent(levels.Max())}; {busy} bucket{(busy == 1 ? "" : "s")} at {Percent(CpuFullPercent)} or more.";
    }

    /// <summary>A duration in its spoken unit: 2,420ms, 9.4s, 4m 55s, 3h 40m.</summary>
    /// <remarks>
    /// Seconds keep one decimal place unless the span is a whole second.
    /// </remarks>
    public static string Duration(int ms) => Duration(TimeSpan.FromMilliseconds(ms));

    public static string Duration(TimeSpan span)
    {
        // A negative span, from clock skew between start and now, reads as 0ms.
        if (span < TimeSpan.Zero) span = TimeSpan.Zero;
        // Under a second is whole milliseconds, truncated: 999.9 ms reads "999ms".
        if (span.TotalMilliseconds < 1000) return $"{(int)span.TotalMilliseconds}ms";
        if (span.TotalSeconds < 60)
        {
            // "56s" and not "56.0s": a whole second is said without the decimal.
            return span.Milliseconds == 0 && span.Ticks % TimeSpan.TicksPerMillisecond == 0
                ? $"{(int)span.TotalSeconds}s"
                : $"{span.TotalSeconds:0.0}s";
        }

        // From a minute on, the smaller unit is zero-padded: 4m 05s, 3h 07m.
        return span.TotalMinutes < 60
            ? $"{(int)span.TotalMinutes}m {span.Seconds:00}s"
            : $"{(int)span.TotalHours}h {span.Minutes:00}m";
    }

    /// <summary>
    /// A stall's share of the scale, logarithmic, from 0 to 1. Log rather than linear so that
    /// many short stalls and one long one can be shown on the same bar.
    /// </summary>
    public static double LogShare(int? ms)
    {
        // A missing duration draws an empty bar.
        if (ms is not { } value) return 0;
        // 100 ms maps to 0 and 200,000 ms to 1. One second is 1/log10(2000), about 0.30, and a
        // minute is about 0.84.
        return (Math.Log10(Math.Clamp(value, ScaleFloorMs, ScaleCeilingMs)) - Math.Log10(ScaleFloorMs))
            / (Math.Log10(ScaleCeilingMs) - Math.Log10(ScaleFloorMs));
    }

    // ======================= when the heartbeat is old =======================

    /// <summary>How the previous run of the process ended.</summary>
    public static string PreviousStop(ProcessStopKind kind) => kind switch
    {
        ProcessStopKind.Clean or ProcessStopKind.Recycled => "Clean stop before it",
        ProcessStopKind.Unclean => "Did not stop cleanly",
        _ => "First start on record",
    };

    /// <summary>A crash next to a proper stop is the thing to notice. Nothing is said to a first start.</summary>
    public static bool PreviousStopIsAbnormal(ProcessStopKind kind) => kind == ProcessStopKind.Unclean;

    // ======================= a stall's anatomy =======================

    /// <summary>
    /// What the blocker named, or the honest blank. When the scope could not see the
    /// other connections, a blank is "not visible from here", never "nothing held it" — the two are
    /// different facts.
    /// </summary>
    public static string HeldBy(StallRow stall, ProcessListScope scope)
    {
        if (stall.HoldTable is null && stall.HoldApp is null)
        {
            // "Nothing held it" is said only when every app was visible and at least one snapshot
            // was taken; otherwise the blank is not a fact about the stall.
            return scope != ProcessListScope.Limited && stall.SnapshotCount != 0
                ? "Nothing held it"
                : "Not visible from here";
        }
        // When only one side is known, the other is named as unknown rather than left out.
        return $"{stall.HoldApp ?? "Unknown"} · {stall.HoldTable ?? "no table"}";
    }

    /// <summary>
    /// "Reviewed 15 Mar 2025 by" the reviewer, or "Not yet reviewed.".
    /// </summary>
    public static string StallReview(StallRow stall)
    {
        // A reviewed stall with no time recorded still reads as reviewed, without a date.
        if (!stall.Reviewed) return "Not yet reviewed.";
        if (stall.ReviewedAtUtc is not { } at) return "Reviewed.";
        var name = stall.ReviewedByName;
        // The date is the New Zealand day, which can differ from the UTC day. An empty name is
        // left out, as a null one is.
        return "Reviewed " + NzStamp.ToStamp(Local(at), "d MMM yyyy") + (name is { Length: > 0 } ? " by " + name : "") + ".";
    }

    /// <summary>
    /// A stall with no end is running, whatever its review flag says.
    /// </summary>
    public static string StallState(StallRow stall) => stall.EndUtc is not null
        ? stall.Reviewed ? "Reviewed" : "Not reviewed"
        : "Running now";

    /// <summary>
    /// The statement and a note saying it was cut, rather than the full text. The note is what
    /// makes a 400-character statement honest.
    /// </summary>
    public static (string Text, string? Note) CutStatement(string? statement) => statement switch
    {
        null => ("—", null),
        { Length: > StatementDisplayLimit } => (statement[..StatementDisplayLimit],
            $"Shown to {StatementDisplayLimit:N0} characters of {statement.Length:N0} — the whole shape is in Copy stall"),
        _ => (statement, null),
    };

    /// <summary>
    /// Any scope other than the two named, including one not read yet, reads as not read.
    /// </summary>
    public static string ScopeSentence(ProcessListScope scope) => scope switch
    {
        ProcessListScope.Full => "Every app on the server",
        ProcessListScope.Limited => "This API only",
        _ => "Not read yet",
    };

    // ======================= a connection's collation =======================

    /// <summary>
    /// The one line that says a new connection does not get the collation it should. Null when
    /// there is nothing to say — no facts, no collation read, no collation wanted, or the two
    /// agree — so the caller says nothing rather than something.
    /// </summary>
    public static string CollationProblem(ServerFacts? facts)
    {
        // When either side is unknown, the answer is null rather than a mismatch.
        if (facts?.ConnectionCollation is not { } got || facts.ConnectionCollationWanted is not { } want) return null;
        // Collation names are compared ignoring case.
        if (string.Equals(got, want, StringComparison.OrdinalIgnoreCase)) return null;
        return $"A new connection to this organisation's database is {got}, not {want}";
    }

    /// <summary>
    /// "5 Mar 13:04:22 · 32s" or "5 Mar 13:04:22 · running". A stall still building up has no
    /// length to give, and "—" reads as missing data rather than as one that has not finished yet.
    /// </summary>
    public static string StallHeading(StallRow stall) =>
        stall.EndUtc is { } end
            ? Nz(stall.StartUtc, "d MMM HH:mm:ss") + " · " + Duration(end - stall.StartUtc)
            : Nz(stall.StartUtc, "d MMM HH:mm:ss") + " · running";

    /// <summary>"Requests are waiting on the database now — 3m 57s and counting", with the time computed here.</summary>
    public static string LiveLine(StallRow running, DateTime nowUtc) =>
        "Requests are waiting on the database now — " + Duration(nowUtc - running.StartUtc) + " and counting";

    // ======================= when it happened =======================

    /// <summary>A point on the day's line, as a percentage from the left, 0 to 100.</summary>
    /// <remarks>
    /// Spaced out where the markers would crowd. The times themselves are exact and this is only
    /// where a marker is drawn: two stalls close together would otherwise be two dots on top of
    /// each other.
    /// </remarks>
    public static IReadOnlyList<double> Spread(IReadOnlyList<double> positions, double minGap = 1.5, double max = 98.6, double min = 0.6)
    {
        // Ordered by position, and each result written back at its original index, because the
        // markers' client handlers are indexed the way the caller passed them in.
        var order = positions.Select((p, i) => (p, i)).OrderBy(x => x.p).ToList();
        // Adjusted on a copy in sorted order, so the caller's list is never changed.
        var sorted = order.Select(x => x.p).ToArray();

        // One forward pass: at a gap of 1.5, positions 10, 10 and 10.5 become 10, 11.5 and 13.
        for (var i = 1; i < sorted.Length; i++)
        {
            // A marker too close to the one before it is pushed right by the minimum gap.
            if (sorted[i] - sorted[i - 1] < minGap) sorted[i] = sorted[i - 1] + minGap;
        }

        // Only the last marker is pulled back to max, and the others are pushed left behind it.
        // They can stop at min, so a very crowded line can still overlap.
        if (sorted.Length > 0 && sorted[^1] > max)
        {
            sorted[^1] = max;
            for (var i = sorted.Length - 2; i >= 0; i--)
            {
                if (sorted[i + 1] - sorted[i] < minGap) sorted[i] = Math.Max(min, sorted[i + 1] - minGap);
            }
        }

        var result = new double[positions.Count];
        // Written back to each marker's original index, so the result lines up with the input.
        for (var i = 0; i < order.Count; i++) result[order[i].i] = sorted[i];
        return result;
    }

    /// <summary>
    /// Position across the 24 hours ending at <paramref name="endUtc"/>, as a percentage.
    /// </summary>
    public static double PositionOnDay(DateTime atUtc, DateTime endUtc) =>
        Math.Clamp(ScaleFloorMs - (endUtc - atUtc).TotalHours / 24d * ScaleFloorMs, 0, ScaleFloorMs);

    // ======================= New Zealand time =======================

    private static readonly TimeZoneInfo NzZone = ResolveNz();

    /// <summary>
    /// The IANA id first, then the Windows one, which names the zone with spaces in it.
    /// </summary>
    private static TimeZoneInfo ResolveNz()
    {
        // Tried in order, so the lookup works on both Linux and Windows hosts.
        foreach (var id in new[] { "Pacific/Auckland", "New Zealand Standard Time" })
        {
            try { return TimeZoneInfo.FindSystemTimeZoneById(id); }
            catch (TimeZoneNotFoundException) { }
            catch (InvalidTimeZoneException) { }
        }
        // When neither id exists, times are shown in UTC while still labelled as New Zealand time.
        return TimeZoneInfo.Utc;
    }

    /// <summary>A stored UTC instant in New Zealand time, formatted in the New Zealand culture.</summary>
    public static string Nz(DateTime utc, string format) => Local(utc).ToString(format, NzCulture.Nz);

    /// <summary>
    /// The kind is forced to UTC, so an Unspecified value from storage converts instead of
    /// throwing.
    /// </summary>
    public static DateTime Local(DateTime utc) => TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), NzZone);
}
