using System.Globalization;
using Raldalio.Application.DTOs.Management;

namespace EvtaRel.UI.Platform;

/// <summary>
/// The choices on the app health page that a view would otherwise be the only place
/// they could be wrong. Kept beside the other rule sets rather than in the page, so they are testable.
/// </summary>
public static class SittingHealthRules
{
    /// <summary>The Span values the API accepts: the recent window, and the monthly roll-ups.</summary>
    public const string RecentSpan = "recent";
    /// <summary>
    /// These strings must match what the API accepts for Span; any other value is treated as the
    /// recent window.
    /// </summary>
    public const string MonthsSpan = "months";

    /// <summary>Under the option and in the empty months answer: where a month comes from and for how long it is kept.</summary>
    public const string MonthsNote = "Each month is rolled up from that month's sends every night, before the sends are let go, and kept two years. The current month is rolled again each night until it ends. Months are calendar months in UTC, so the first half-day of a month here falls in the month before.";

    /// <summary>
    /// The script path is written into the message so an administrator can act on it.
    /// </summary>
    public const string NotReady = "The sitting_health and connection_health tables are not on this database yet. Run scripts/pending/sitting-health-01.sql; until then the desktop app keeps its counts and sends them once they are there.";

    public const string MonthsNotReady = "The monthly tables are not on this database yet. Run scripts/pending/sitting-health-01.sql; the first months are rolled up the night after.";
    public const string EmptyTitle = "Nothing sent yet";

    /// <summary>
    /// A computer's reading rides its screen loads, so an empty window is usually "the sends
    /// have not started", not "this is broken".
    /// </summary>
    public const string SittingsEmptyNote = "No computer has sent its sitting readings in this window. They go with the screen loads, on sign-out, on closing and every four hours, so a window that began with the release that takes them may simply be waiting for the first sends.";

    public const string ConnectionsEmptyNote = "No computer has sent its calls in this window. They go with the screen loads, on sign-out, on closing and every four hours, so a window that began with the release that counts them may simply be waiting for the first sends.";

    public const string PhoneEmptyNote = "The phone app does not take these readings: only the desktop app does. Pick All or Desktop to see them.";

    public const string MonthsEmptyNote = "No month has been rolled up yet. The sends are rolled up each night, so the first month shows the morning after the first sends arrive.";

    /// <summary>"By month" when the answer is the rolled-up one; otherwise "Last day", or "Last N days".</summary>
    public static string SpanLabel(string span, int days) => span switch
    {
        MonthsSpan => "By month",
        _ when days == 1 => "Last day",
        _ => $"Last {days} days",
    };

    /// <summary>"May 2026". Months come back as written dates and do not carry a time.</summary>
    public static string Month(DateTime month) => month.ToString("MMM yyyy", CultureInfo.InvariantCulture);

    /// <summary>How a computer is named in the table, by its number rather than its Windows name.</summary>
    public static string Computer(int number) => number > 0 ? $"Computer {number}" : "Computer not yet numbered";

    // ======================= the shape =======================

    /// <summary>
    /// "One sample and one sitting ended, last day, from one send" and so on. What to say about an answer
    /// that came back with nothing in it is the caller's choice.
    /// </summary>
    public static string CountLine(SittingHealthReading reading, string app = "desktop")
    {
        // The totals are summed across every hour in the window.
        var samples = reading.Hours.Sum(h => h.Samples);
        var sittings = reading.Hours.Sum(h => h.Sittings);
        var sends = reading.Batches == 1 ? "one send" : $"{reading.Batches:N0} sends";
        // The default app scope is desktop, because only the desktop app sends these readings.
        return $"{(samples == 1 ? "One sample" : $"{samples:N0} samples")} and {(sittings == 1 ? "one sitting ended" : $"{sittings:N0} sittings ended")}, {Window(reading.Days)}, from {sends} · {SpeedRules.AppScope(app)}";
    }

    public static string CountLine(ConnectionReading reading, string app = "desktop")
    {
        // Computers and networks are counted separately, because one computer can appear on
        // several networks and one network holds many computers.
        var computers = reading.Computers.Select(c => c.Computer).Distinct().Count();
        var networks = reading.Computers.Select(c => c.Network).Distinct().Count();
        var sends = reading.Batches == 1 ? "one send" : $"{reading.Batches:N0} sends";
        return $"{(computers == 1 ? "One computer" : $"{computers:N0} computers")} on {(networks == 1 ? "one network" : $"{networks:N0} networks")}, {Window(reading.Days)}, from {sends} · {SpeedRules.AppScope(app)}";
    }

    /// <summary>The same line for the monthly answer: full months rather than a trailing day count.</summary>
    public static string MonthsCountLine(IEnumerable<DateTime> months, int kept, string app = "desktop")
    {
        // Distinct, so a month that appears in more than one row is counted once.
        var count = months.Distinct().Count();
        return $"{(count == 1 ? "One month" : $"{count:N0} months")} of the last {kept} kept · {SpeedRules.AppScope(app)}";
    }

    // ======================= describing =======================

    /// <summary>
    /// What the sitting reading means, said once however many tiles repeat it. The newest reading
    /// is stamped in New Zealand time rather than left as UTC.
    /// </summary>
    public static string SittingsNote(SittingHealthReading reading)
    {
        var note = "A sitting is the app open, from its start to its close. Every five minutes while somebody is signed in, the app reads its own .NET memory, the page's script memory and the memory of the page's processes, and counts the freezes, slow presses and slow redraws since the last reading, into the hour of the sitting it was in. Memory climbing from one hour to the next is a leak, and freezes climbing with it is the app getting slower the longer it is open. The medians are the band half the readings fall at or under. A gap with the computer asleep is not counted as time. Sittings ended counts how long sittings lasted, on closing the app or signing out of it; a crash is not counted. Each computer sends these with its screen loads, so the newest are not here until their computer sends.";

        // Only added when there is a newest reading; the time is given in New Zealand time.
        if (reading.NewestUtc is { } newest) note += " The newest reading here is from " + ServerRules.Nz(newest, "d MMM HH:mm") + ".";
        return note;
    }

    public static string ConnectionsNote(ConnectionReading reading)
    {
        var note = "A computer is numbered the first time it sends, from a random id made on it; its Windows name and who uses it are never sent. The network is where its calls came from, the public address with the last part taken out, so every computer behind one office line shares it; a network can be given a name in the networks table. Failed counts calls that got no answer, ran out of time, or were answered with a server error; retries are the extra tries the app made, so a computer with many has a line that drops. Round trips are the answered calls, from leaving to the answer. Cut off is the time the app could not reach Raldalio. Each computer sends these with its screen loads, so the newest are not here until their computer sends.";

        if (reading.NewestUtc is { } newest) note += " The newest send here is from " + ServerRules.Nz(newest, "d MMM HH:mm") + ".";
        return note;
    }

    /// <summary>One memory read: the median band and the most used, or "not read".</summary>
    public static string Memory(int medianBand, int maxMb, int samples)
        => samples == 0 || medianBand < 0 ? "not read" : $"{MemoryBands.Label(medianBand)}, most {MemoryBands.Size(maxMb)}";

    /// <summary>A rate as typed: "0.4 a minute", "0.02 a minute", "1000 a minute". The
    /// caller says whether the window read at all, because zero is a reading.</summary>
    public static string PerMinute(double rate) => $"{rate:0.##} a minute";

    /// <summary>How long the five-minute samples behind a rate ran for, so the rate is not read
    /// as if the machine had been open that long.</summary>
    public static string Sampled(double minutes) => SpeedRules.Duration((int)Math.Min(int.MaxValue, minutes * 60_000)) + " sampled";

    // ======================= the breakdowns, spoken =======================

    /// <summary>"3 no answer, 2 out of time, 1 server error", or none. The ways a round trip
    /// failed, because six failed is two lines going dead rather than one thing going wrong twice.</summary>
    public static string FailedLine(ConnectionRow row) => row.Failed == 0
        ? "none"
        : $"{row.NetworkErrors:N0} no answer, {row.Timeouts:N0} out of time, {row.ServerErrors:N0} server {(row.ServerErrors == 1 ? "error" : "errors")}";

    /// <summary>How long the app could not reach Raldalio, and how many times. Zero is "never",
    /// which is most rows and must not read as a failure.</summary>
    public static string CutOffLine(ConnectionRow row) => row.CutOffs == 0 && row.CutOffMs == 0
        ? "never"
        : $"{SpeedRules.Duration((int)Math.Min((long)int.MaxValue, row.CutOffMs))} in {(row.CutOffs == 1 ? "1 time" : $"{row.CutOffs:N0} times")}";

    /// <summary>The slowest call, separate from the worst 5% so a single stall is named rather than averaged in.</summary>
    public static string RoundTripLine(ConnectionRow row) => row.Calls == 0
        ? "no calls"
        : $"95th {ScreenLoadBands.Label(row.P95Band)}, slowest {SpeedRules.Duration(row.SlowestMs)}";

    /// <summary>
    /// What the Empty line says: the phone app sends neither reading, so only the desktop side
    /// has an answer coming.
    /// </summary>
    public static string EmptyNote(string desktopNote, string app) =>
        AuditApps.Filter(app) == "phone" ? PhoneEmptyNote : desktopNote;

    /// <summary>"last day", or "last N days" for anything else.</summary>
    private static string Window(int days) => days == 1 ? "last day" : $"last {days} days";
}
