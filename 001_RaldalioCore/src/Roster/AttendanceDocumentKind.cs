/*
 * Which record attendance is documented in, a journal or a note.
 */
namespace Raldalio.Core.Roster;

public enum AttendanceDocumentKind : byte
{
    JournalForSilElseNote = 1,
    JournalOrNote = 2,
    Journal = 3,
    Note = 4,
}
