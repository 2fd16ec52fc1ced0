/*
 * Which document attendance needs; EntriesOnly and NoteOnly alias Journal and Note.
 */
namespace Raldalio.Core.Roster;

public enum AttendanceDocumentNeed : byte
{
    Journal = 1,
    Note = 2,
    JournalOrNote = 3,
    EntriesOnly = Journal,
    NoteOnly = Note,
}
