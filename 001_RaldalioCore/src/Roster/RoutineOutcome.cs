namespace Raldalio.Core.Roster;

/// <summary>
/// What a worker records for one item (cost ticket 7, note 4, H 204; part-4 V23.10.3 replay-3 parts K and L, decisions 5.29.13, 5.29.14):
/// Done for every answer, Not done, with a reason.
/// </summary>
/// <remarks>This is the whole of the new roster's answer sheet — there is <i>no</i> note-only outcome: a note goes on Done or Not done like any other note, or nowhere (decision 5.29.14, H 203). The two codes are fixed data.</remarks>
public enum RoutineOutcome : byte
{
    /// <summary>
    /// These are the only two outcomes.
    /// </summary>
    Done = 1,
    NotDone = 2,
}
