/*
 * Turns speed readings into the text the speed pages show: duration words and tones, log-scale bar
 * widths, headline count lines, table titles and explanatory notes. Every member is static and
 * stateless, so results depend only on the arguments and the constants here. SlowMs and VerySlowMs
 * decide both the word and the tone of a single read. Duration and BarPercent format the raw
 * milliseconds that the count lines and notes feed in. Each note starts from a fixed text and
 * appends sentences only when the reading carries the matching data: a newest timestamp, dropped
 * queries, unattributed stays or truncation.
 */
using Raldalio.Application.DTOs.Management;

namespace EvtaRel.UI.Platform;

/// <summary>
/// Other code reaches these members only through the class name, since it holds no fields that
/// change.
/// </summary>
public static class SpeedRules
{
    /// <summary>A read this slow shows its word, so the eye reaches it before it reaches the number.</summary>
    public const int SlowMs = 5000;

    /// <summary>A read this slow shows the stronger word.</summary>
    public const int VerySlowMs = 30000;

    /// <summary>
    /// This sentence is concatenated into ScreenLoadsNote, so editing it changes that note as well.
    /// </summary>
    public const string Opening = "\"Opening (sign-in to ready)\" is the first load after signing in: the opening screen, the reader's keys and every centre's first answer.";

    public const string ScreenLagsNotReady = "The screen_lags table is not on this database yet. Run scripts/pending/screen-lags-01.sql; until then the apps keep their counts and sends them once it is there.";

    public const string ScreenLoadsNotReady = "The screen_loads table is not on this database yet. Run scripts/pending/screen-loads-01.sql; until then the apps keep their loads and sends them once it is there.";

    public const string RequestsNote = "One row per route template — GET api/clients/{id} is one row whatever the id was. Timed in the API by middleware and rolled up every 5 minutes, so nothing is written per request. Counts and percentiles cover every app on this server, not this organisation, and are read at the rollup's bin resolution. The bar is a log scale.";

    #region HowLong's duration words and bars

    /// <summary>The word a read this slow shows, or none when it is not slow.</summary>
    public static string? Word(int ms)
        => ms >= VerySlowMs ? "Very slow" : ms >= SlowMs ? "Slow" : null;

    /// <summary>
    /// Uses the same two thresholds as Word so a word and its tone always agree: 4999 gives null,
    /// 5000 gives "warn", and 30000 or more gives "bad".
    /// </summary>
    public static string? Tone(int ms)
        => ms >= VerySlowMs ? "bad" : ms >= SlowMs ? "warn" : null;

    /// <summary>
    /// A duration in words: ms below a second, s up to a minute, then minutes and seconds, then hours and
    /// minutes.
    /// </summary>
    public static string Duration(int ms)
    {
        // A negative value cannot be a real duration and shows as a dash instead of a number.
        if (ms < 0) return "—";
        // Below a second the exact count is kept, so 850 gives "850ms".
        if (ms < 1000) return $"{ms}ms";
        if (ms < 60_000)
        {
            // Within 0.05 of a whole second the decimal is dropped: 2030 gives 2.03 and then "2s",
            // while 2500 gives "2.5s".
            var seconds = ms / 1000.0;
            return Math.Abs(seconds - Math.Round(seconds)) < 0.05
                ? $"{Math.Round(seconds):0}s"
                : $"{seconds:0.0}s";
        }
        if (ms < 3_600_000)
        {
            // Integer division truncates rather than rounds: 125400 gives 125 s, shown as "2m
            // 05s".
            var s = ms / 1000;
            return $"{s / 60}m {s % 60:00}s";
        }
        // Past an hour the seconds are dropped: 3,723,000 gives 62 minutes, shown as "1h 02m".
        var m = ms / 60000;
        return $"{m / 60}h {m % 60:00}m";
    }

    /// <summary>The spread of the shared log scale, starting at 100ms.</summary>
    private const double SpreadBands = 3.301;

    /// <summary>
    /// Maps a duration onto the shared log scale, where 100 ms sits at 0 and 200,000 ms (log10 of
    /// 5.301, minus 2, equals 3.301) fills the bar.
    /// </summary>
    public static int BarPercent(int ms)
    {
        // Durations under 100 ms are raised to 100 so the log never drops below 2. For example,
        // 1000 ms gives (3 − 2) / 3.301 × 100 ≈ 30.3.
        var fifths = (Math.Log10(Math.Max(ms, 100)) - 2) / SpreadBands * 100;
        // The floor of 4 keeps a sliver visible for the fastest reads, and anything past 200,000
        // ms stops at 100. The 30.3 from the example rounds to 30.
        return (int)Math.Round(Math.Clamp(fifths, 4, 100));
    }

    /// <summary>The heading each reading's table carries.</summary>
    public static string Title(SpeedReadingKind kind) => kind switch
    {
        SpeedReadingKind.Friction => "Where people get stuck",
        SpeedReadingKind.Lag => "Freezes, slow presses and redraws",
        SpeedReadingKind.Queries => "The slow queries",
        SpeedReadingKind.Requests => "How long the server takes",
        SpeedReadingKind.Actions => "How long the app takes",
        SpeedReadingKind.Sittings => "How the app holds up over a sitting",
        SpeedReadingKind.Editors => "How editors are filled in",
        SpeedReadingKind.Feedback => "Where Send feedback is opened",
        SpeedReadingKind.Connections => "Connection trouble by computer",
        SpeedReadingKind.ScreenLoads => "How long screens take to load",
        _ => "How long people stay",
    };

    /// <summary>The one counted line, over the window and the scope the row stood on.</summary>
    public static string CountLine(RequestSpeedReading reading)
        => $"{Routes(reading.Routes.Count)}, {Window(reading.Days)} · {ServerRules.ScopeLine(reading.Server)}";

    /// <summary>The counted line of a load or a lag reading: which apps the sends were filtered to.</summary>
    public static string AppScope(string app) => AuditApps.Filter(app) switch
    {
        "desktop" => "this organisation's desktop app",
        "phone" => "this organisation's phone app",
        _ => "this organisation's desktop and phone apps",
    };

    /// <summary>
    /// A count of exactly one uses the word form. Larger counts get group separators from N0, so
    /// 1200 shows as "1,200 screens". The app argument is narrowed by AuditApps.Filter in AppScope,
    /// and any value other than "desktop" or "phone" reads as both apps.
    /// </summary>
    public static string CountLine(ScreenLoadReading reading, string app = "desktop")
    {
        var screens = reading.Screens.Count == 1 ? "One screen" : $"{reading.Screens.Count:N0} screens";
        var sends = reading.Batches == 1 ? "one send" : $"{reading.Batches:N0} sends";
        return $"{screens}, {Window(reading.Days)}, from {sends} · {AppScope(app)}";
    }

    /// <summary>
    /// The note is fixed text with the Opening sentence spliced in, plus a final sentence when the
    /// reading has a newest time.
    /// </summary>
    public static string ScreenLoadsNote(ScreenLoadReading reading)
    {
        var note = "A load is timed from opening the screen until its calls to Raldalio have all come back. "
            + "Waiting on Raldalio is the part of it a call was out; the rest is the app. "
            + Opening + " "
            + "Each computer counts its loads into bands and sends them on sign-out, on closing, at the next start after a crash, and every four hours, so the median and the 95th percentile are the band they fall in and the newest loads are not here until their computer sends. "
            + "Left before loaded counts the loads somebody gave up on; their time is to when they left.";
        // When NewestUtc is null the sentence is left off entirely. Otherwise the time is
        // formatted by ServerRules.Nz with a day, month and time pattern.
        if (reading.NewestUtc is { } newest) note += " The newest load here is from " + ServerRules.Nz(newest, "d MMM HH:mm") + ".";
        return note;
    }

    /// <summary>
    /// A band's upper bound in milliseconds; past the last band, the slowest recorded load or the last bound,
    /// whichever is greater; 0 for a negative band.
    /// </summary>
    public static int BandMs(int band, int slowestMs)
    {
        // A negative band has no bound and reads as 0.
        if (band < 0) return 0;
        // Bands inside the table return their own upper bound.
        if (band < ScreenLoadBands.UpperMs.Count) return ScreenLoadBands.UpperMs[band];
        // The last band is open-ended. The slowest recorded load is used, but never less than the
        // last listed bound, so the top band cannot read lower than the one below it.
        return Math.Max(slowestMs, ScreenLoadBands.UpperMs[^1]);
    }

    /// <summary>
    /// Has the same shape as the screen-load count line but takes a lag reading, so both pages word
    /// their counts alike.
    /// </summary>
    public static string CountLine(ScreenLagReading reading, string app = "desktop")
    {
        var screens = reading.Screens.Count == 1 ? "One screen" : $"{reading.Screens.Count:N0} screens";
        var sends = reading.Batches == 1 ? "one send" : $"{reading.Batches:N0} sends";
        return $"{screens}, {Window(reading.Days)}, from {sends} · {AppScope(app)}";
    }

    /// <summary>
    /// The thresholds in this text (200 ms, 500 ms, 50 ms) are only words here; nothing in this
    /// class checks them. Like the load note, a newest-time sentence is appended only when one
    /// exists.
    /// </summary>
    public static string LagNote(ScreenLagReading reading)
    {
        var note = "A freeze is the page busy for 200 ms or more, or the window's own thread (where the app draws) late by 500 ms or more. "
            + "A slow press is a click or a key taking 200 ms or more from the press to the next paint. "
            + "Redraws count the components the render audit names; a slow redraw took 50 ms or more from being asked for to being on the page, and a child drawn with a slow parent waits for it, so the busiest component is where to look first. "
            + "Each computer counts these per screen and sends them with its screen loads, so the newest are not here until their computer sends. The screens are the ones under Screen loads.";
        if (reading.NewestUtc is { } newest) note += " The newest count here is from " + ServerRules.Nz(newest, "d MMM HH:mm") + ".";
        return note;
    }

    /// <summary>The first parts of a row, each with its redraw rate.</summary>
    public static string Busiest(ScreenLagRow row, int take = 3)
        => row.Parts.Count == 0
            ? "None counted"
            : string.Join(" · ", row.Parts.Take(take).Select(p => $"{p.Component} {PerMinute(p.RendersPerMinute)}"));

    /// <summary>The two parts of a row with the most slow redraws.</summary>
    public static string SlowestParts(ScreenLagRow row)
    {
        // Parts with no slow redraws are filtered out first, so a row where nothing was slow reads
        // "none slow" rather than listing zeros. OrderByDescending is stable, so tied parts keep
        // their original order.
        var parts = row.Parts.Where(p => p.SlowRenders > 0).OrderByDescending(p => p.SlowRenders).Take(2).ToList();
        return parts.Count == 0 ? "none slow" : string.Join(" · ", parts.Select(p => $"{p.Component} {p.SlowRenders:N0} slow"));
    }

    /// <summary>How often a row's screen was opened and how long it was on screen.</summary>
    public static string OpensLine(ScreenLagRow row)
        => (row.Visits == 1 ? "1 open" : $"{row.Visits:N0} opens") + ", " + Duration((int)Math.Min(int.MaxValue, row.OnScreenMs)) + " on screen";

    /// <summary>
    /// The total is clamped to int.MaxValue before the cast so an oversized total cannot wrap. The
    /// longest freeze is passed straight through.
    /// </summary>
    public static string FrozenLine(ScreenLagRow row)
        => row.Freezes == 0 ? "none" : Duration((int)Math.Min(int.MaxValue, row.FreezeMs)) + ", longest " + Duration(row.FreezeLongestMs);

    /// <summary>
    /// Whether to show anything depends on SlowPresses alone, while clicks and keys are worded
    /// separately. A row whose slow presses were all keys therefore still shows "0 clicks".
    /// </summary>
    public static string PressesLine(ScreenLagRow row)
        => row.SlowPresses == 0
            ? "none"
            : $"{(row.SlowClicks == 1 ? "1 click" : $"{row.SlowClicks:N0} clicks")}, {(row.SlowKeys == 1 ? "1 key" : $"{row.SlowKeys:N0} keys")}, longest {Duration(row.SlowPressLongestMs)}";

    /// <summary>A rate in plain English.</summary>
    public static string PerMinute(double rate) => $"{rate:0.#} a minute";

    /// <summary>
    /// The threshold is formatted by ServerRules.Duration, not by this class's Duration, so its
    /// wording follows the server pages.
    /// </summary>
    public static string CountLine(SlowQueryReading reading)
        => $"{(reading.Queries.Count == 1 ? "One shape" : $"{reading.Queries.Count:N0} shapes")} over {ServerRules.Duration(reading.ThresholdMs)}, {Window(reading.Days)} · {ServerRules.ScopeLine(reading.Server)}";

    /// <summary>
    /// Gives "One route" at exactly one, otherwise a separated count such as "12 routes".
    /// </summary>
    private static string Routes(int n) => n == 1 ? "One route" : $"{n:N0} routes";

    /// <summary>
    /// Gives "last day" for one day, otherwise for example "last 7 days". The general CountLine
    /// below builds its own wording with "the".
    /// </summary>
    private static string Window(int days) => days == 1 ? "last day" : $"last {days} days";

    /// <summary>
    /// The stored shapes are only the slow runs, which the note states so the figures are not read
    /// as overall medians.
    /// </summary>
    public static string QueriesNote(SlowQueryReading reading)
    {
        var note = "Only the runs that passed " + ServerRules.Duration(reading.ThresholdMs) + " are kept, so every figure on a row is a figure about that query's SLOW runs — never its median across all of them. Captured by an EF interceptor, capped at 200 a day; past the cap they are counted and not kept. Values are stripped before the shape is stored. Every app on this server, not this organisation.";

        // The dropped count is appended only when positive, with the verb matched to one or many.
        if (reading.DroppedOverCap > 0) note += $" {reading.DroppedOverCap:N0} more slow {(reading.DroppedOverCap == 1 ? "query was" : "queries were")} counted past the cap and not kept.";

        return note;
    }
    /// <summary>
    /// Actions count tracked actions; every other kind, Screens included, counts screens in the
    /// reading.
    /// </summary>
    public static string CountLine(SpeedReadingKind kind, SpeedReading reading)
    {
        var window = reading.Days == 1 ? "the last day" : $"the last {reading.Days} days";
        if (kind == SpeedReadingKind.Actions)
        {
            var n = reading.Actions.Count;
            return n == 1 ? "One tracked action over " + window : $"{n:N0} tracked actions over {window}";
        }
        var m = reading.Screens.Count;
        return m == 1 ? "One screen over " + window : $"{m:N0} screens over {window}";
    }

    /// <summary>
    /// Actions get the duration and failure text; every other kind gets the time-on-screen text.
    /// </summary>
    public static string Note(SpeedReadingKind kind, SpeedReading reading)
    {
        var note = kind == SpeedReadingKind.Actions
            ? "Durations are the time the app reports for a tracked action. The bar is a log scale — each fifth of it is ten times the last. Failed counts the runs that did not succeed; the faults they raised are in Failures."
            : "This is the time spent ON a screen, recorded when the reader leaves it — how long people stay, not how long a screen takes to load. How long a screen takes to load is under Screen loads. The bar is a log scale.";

        // Unattributed stays are mentioned only on the Screens kind and only when there is at
        // least one.
        if (kind == SpeedReadingKind.Screens && reading.UnattributedStays > 0) note += " " + Unattributed(reading.UnattributedStays);

        // When the reading was cut short, the note says how many recent durations it was computed
        // over, instead of implying the whole window.
        if (reading.Truncated) note += $" Computed over the most recent {reading.SampledRows:N0} recorded durations rather than the whole window.";

        return note;
    }

    /// <summary>
    /// The plural form also says where such stays come from; the singular form does not.
    /// </summary>
    public static string Unattributed(int rows)
        => rows == 1
            ? "One further stay named no screen to attribute it to and is not counted here."
            : $"{rows:N0} further stays named no screen to attribute them to and are not counted here — sources that still report a duration without saying which screen it was on.";

    /// <summary>
    /// Kinds not named here, including Screens, fall to the default, which talks about stays.
    /// </summary>
    public static string EmptyNote(SpeedReadingKind kind) => kind switch
    {
        SpeedReadingKind.ScreenLoads => "No computer has sent its screen loads in this window. They go on sign-out, on closing and every four hours, so a window that began with the release that times them may simply be waiting for the first sends.",
        SpeedReadingKind.Friction => "No computer has sent its friction counts in this window. They go with the screen loads, on sign-out, on closing and every four hours, so a window that began with the release that counts them may simply be waiting for the first sends.",
        SpeedReadingKind.Lag => "No computer has sent its freezes and lag in this window. They go with the screen loads, on sign-out, on closing and every four hours, so a window that began with the release that counts them may simply be waiting for the first sends.",
        SpeedReadingKind.Requests => "Rollups land every 5 minutes; an empty list means none has been written in the period.",
        SpeedReadingKind.Queries => "A query is kept only when it passes the threshold; an empty list means none did.",
        SpeedReadingKind.Actions => "Nothing has reported an action duration in this window. Actions are timed by the app that runs them, so a window with no rows means nothing tracked ran in it.",
        _ => "Nothing has reported a stay that names its screen in this window. Time on screen is recorded when a reader leaves one, so the window may simply predate the app version that sends it.",
    };

    /// <summary>
    /// The titles line up with EmptyNote kind for kind, and the same default covers every kind not
    /// listed.
    /// </summary>
    public static string EmptyTitle(SpeedReadingKind kind) => kind switch
    {
        SpeedReadingKind.ScreenLoads => "No loads sent yet",
        SpeedReadingKind.Friction => "Nothing sent yet",
        SpeedReadingKind.Lag => "Nothing sent yet",
        SpeedReadingKind.Requests => "Nothing timed",
        SpeedReadingKind.Queries => "Nothing over the threshold",
        SpeedReadingKind.Actions => "Nothing timed",
        _ => "No stays recorded",
    };
    #endregion
}
