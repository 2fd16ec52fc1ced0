namespace Raldalio.Application.DTOs.Dashboard.Charts;

/// <summary>
/// A manager chart's key for a roster's outcome.
/// </summary>
public static class RosterOutcomeGroups
{
    /// <summary>
    /// These strings are the chart's group keys, so changing a value splits old and new data into
    /// different groups.
    /// </summary>
    public const string WithNotice = "notice";

    public const string ShortNotice = "short";

    /// <summary>Marked as notice not home, or refused.</summary>
    public const string NotHomeOrRefused = "nothome";

    public const string StoodDown = "stooddown";

    public const string Other = "other";
}

/// <summary>
/// A manager chart's key for what a shift is FOR.
/// </summary>
public static class RosterWorkGroups
{
    /// <summary>
    /// Work groups share the "other" key with outcome groups; they are separate sets and never
    /// compared across.
    /// </summary>
    public const string Support = "support";
    public const string Sleepover = "sleepover";
    public const string Supervision = "supervision";
    public const string Training = "training";
    public const string Other = "other";
}
