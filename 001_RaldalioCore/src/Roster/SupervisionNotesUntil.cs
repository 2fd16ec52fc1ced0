/*
 * The cut-off for supervision notes, from changes closing to the day after.
 */
namespace Raldalio.Core.Roster;

public enum SupervisionNotesUntil : byte
{
    ChangesClose = 1,
    EndOfDay = 2,
    DayAfter = 3,
}
