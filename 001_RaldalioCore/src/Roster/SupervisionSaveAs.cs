/*
 * Where a supervision is saved; Client and Staff alias the two note kinds.
 */
namespace Raldalio.Core.Roster;

public enum SupervisionSaveAs : byte
{
    SupervisionOnly = 1,
    ClientNote = 2,
    StaffNote = 3,
    Client = ClientNote,
    Staff = StaffNote,
}
