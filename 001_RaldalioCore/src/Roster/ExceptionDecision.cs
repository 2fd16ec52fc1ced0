namespace Raldalio.Core.Roster;

/// <summary>
/// Whether an exception was accepted or not at the review — "no action" stands in
/// for 2C's C_Exception_N_actionTaken zero, which landed on
/// about 1776 of the 2364 migrated review rows.
/// </summary>
public enum ExceptionDecision : byte
{
    /// <summary>
    /// NoAction is 3, so it is not the default. Zero names no decision.
    /// </summary>
    Accepted = 1,
    NotAccepted = 2,
    NoAction = 3,
}
