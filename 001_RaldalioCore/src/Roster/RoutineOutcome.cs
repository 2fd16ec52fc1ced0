namespace Raldalio.Core.Roster;

/// <summary>
/// What a worker records for one item:
/// Done for every answer, Not done, with a reason.
/// </summary>
/// <remarks>This is the whole of the new roster's answer sheet — there is <i>no</i> note-only outcome: a note goes on Done or Not done like any other note, or nowhere. The two codes are fixed data.</remarks>
public enum RoutineOutcome : byte
{
    /// <summary>
    /// These are the only two outcomes.
    /// </summary>
    Done = 1,
    NotDone = 2,
}
