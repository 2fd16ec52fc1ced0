using System.ComponentModel.DataAnnotations;

namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// How long the studied screens were sat on, by hour of the day.
/// </summary>
public sealed record SittingHealthReading(
    int Days, bool Ready, IReadOnlyList<SittingHourRow> Hours,
    int Batches, DateTime? NewestUtc)
{
    /// <summary>
    /// Zero batches and a null newest time mark a reading with no data, so callers must check Ready
    /// rather than read an empty Hours list as "nobody sat anywhere".
    /// </summary>
    public static SittingHealthReading NotReady(int days) =>
        new(days, false, Array.Empty<SittingHourRow>(), 0, null);
}

/// <summary>
/// What it feels like to use the studied interface: how quickly the person's own
/// actions are answered, and how long each screen is left in the foreground.
/// </summary>
/// <remarks>
/// Every figure here is RAW SAMPLES pooled across people, not a per-person mean
/// of means — so one person who happened to use a feature often cannot set it.
/// </remarks>
public sealed record SpeedReading(
    IReadOnlyList<ActionSpeedRow> Actions,
    IReadOnlyList<ScreenStayRow> Screens,
    int Days,
    int UnattributedStays,
    int SampledRows,
    bool Truncated)
{
    /// <summary>
    /// Truncated is false and SampledRows zero here, so an empty reading never claims to have cut
    /// samples short.
    /// </summary>
    public static SpeedReading Empty(int days) =>
        new(Array.Empty<ActionSpeedRow>(),
            Array.Empty<ScreenStayRow>(), days, 0, 0, false);

    /// <summary>Shown wherever a screen's stay time is explained.</summary>
    public const string LoadTimeIsInScreenLoads =
        "How long a screen takes to load is under Screen loads.";
}

/// <summary>Request to submit a crash report from the app.</summary>
public class SubmitCrashReportRequest
{
    /// <summary>
    /// Required and StringLength are checked by DataAnnotations validation only; the null!
    /// initialiser means an unvalidated instance can still carry null.
    /// </summary>
    [Required]
    [StringLength(500)]
    public string ExceptionType { get; set; } = null!;

    /// <summary>
    /// Two thousand characters is the limit; a longer message fails validation and the whole report
    /// is refused.
    /// </summary>
    [Required]
    [StringLength(2000)]
    public string ExceptionMessage { get; set; } = null!;

    /// <summary>
    /// No length limit, unlike the fields above, so a stack trace of any size passes validation.
    /// </summary>
    public string? StackTrace { get; set; }

    /// <summary>
    /// Twenty characters bounds the version string; a longer one fails validation rather than being
    /// shortened.
    /// </summary>
    [StringLength(20)]
    public string? AppVersion { get; set; }

    /// <summary>
    /// Where in the app the crash occurred (e.g. "screen/events/index", "tab/profile").
    /// </summary>
    [Required]
    [StringLength(500)]
    public string Context { get; set; } = string.Empty;

    /// <summary>
    /// Severity: Error (default), Warning, or Crash.
    /// </summary>
    [StringLength(20)]
    public string Severity { get; set; } = "Error";

    /// <summary>
    /// Unbounded like StackTrace; nothing here restricts its shape.
    /// </summary>
    public string? AdditionalInfo { get; set; }

    /// <summary>The stable reference the device logged the crash under, so the
    /// same crash submitted twice is received once.</summary>
    [StringLength(60)]
    public string? Reference { get; set; }

    /// <summary>The study area that was open. Blank rather than unguessable.</summary>
    [StringLength(40)]
    public string? Area { get; set; }

    /// <summary>How many times this crash repeated once already captured, so
    /// repeats are still counted rather than described as if they happened once.</summary>
    public int SuppressedCount { get; set; }
}

/// <summary>
/// Records that a device repeated a crash it had already sent, its identifier
/// only - nothing else. Lets a flood of one identical failure say how large it
/// grew while exactly one report describes it, without spending a write on every
/// repeat or on advice it already has.
/// </summary>
/// <remarks>
/// Carries no description and no advice: the original report holds those.
/// </remarks>
public sealed record CrashSuppressedCountRequest(string Reference, int SuppressedCount);

/// <summary>
/// A study manager's note on a crash, as they saw it.
/// </summary>
/// <remarks>
/// CARRIES NO PERSON REFERENCE. The report this attaches to is the unit; a note
/// is advice about that unit, not a record about a reporter. <paramref name="Reference"/>
/// is the stable token already on both the device and the researcher's copy, so
/// a note always lands on the report it describes.
/// </remarks>
public sealed record CrashPersonNoteRequest(string Reference, string Note);

/// <summary>
/// Closed vocabulary for the breakdown of the interface-activity counters.
/// </summary>
public static class UiSignalKinds
{
    /// <summary>
    /// These values are the wire vocabulary stored and compared as-is; renaming one breaks matching
    /// against the set below and against any counts already recorded under the old spelling.
    /// </summary>
    public const string Dead = "dead";
    public const string Repeat = "repeat";
    public const string Error = "error";
    public const string Undone = "undone";
    public const string Pair = "pair";
    public const string Search = "search";
    public const string Press = "press";
    public const string Held = "held";

    /// <summary>
    /// Compared with StringComparer.Ordinal, so a kind must match one of the constants above
    /// exactly, including case; "Dead" is not "dead".
    /// </summary>
    public static readonly IReadOnlySet<string> All =
        new HashSet<string>(StringComparer.Ordinal)
        {
            Dead, Repeat, Error, Undone, Pair, Search, Press, Held
        };
}

/// <summary>
/// One differentiation inside a screen-signal counter - which control, and what
/// was carrying it, out of how often across the whole group.
/// </summary>
/// <remarks>
/// A counter that says WHERE alone cannot separate a mistake from a confirmation
/// or a retried undo: all three arrive with nothing available. Which control and
/// which data it carried are exactly what separates them, so they ride along as
/// dimensions; none of them identifies a person.
/// </remarks>
/// <param name="Hits">Over the whole group, directly - NOT summed across
/// screens, since one person on several screens would be counted once for each.</param>
/// <param name="Empty">How many of the control hits were pressed while none of
/// the held data was present. Emptiness alone never makes a mistake - a cancel,
/// selection mode or undo can all be nothing at all - so this is a reading
/// offered beside the count rather than in place of it.</param>
/// <param name="Unpicked">How many of the control hits were submits offered
/// while options were on screen someone had not chosen from. Like <paramref
/// name="Empty"/>, a reading beside the count rather than a judgement from it.</param>
public sealed record UiSignalCount(
    string Kind, string Item, string Detail, int Hits, int Empty = 0, int Unpicked = 0);

/// <summary>One studied screen: how much people were seen there, what they did,
/// what it was doing when they did, and which controls were used. The breakdowns
/// differentiate; none of this identifies a person.</summary>
public sealed record UiSignalEntry(
    string Screen, int Visits,
    IReadOnlyList<UiSignalCount> Counts,
    IReadOnlyList<string> Seen);
