namespace Raldalio.Core.Roster;

/// <summary>How it went, as judged by the system rather than stated by the worker.</summary>
public enum ModuleResult : byte
{
    /// <summary>
    /// This starts at 1, so 0 names no result.
    /// </summary>
    Done = 1,
    /// <summary>The module touching the ends — fewer than the minimum.</summary>
    NotFinished = 2,
}
