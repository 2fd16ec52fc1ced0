/*
 * Note targets, user or site, and five visibility levels starting from Public at zero.
 */
namespace Raldalio.Core.Enums;

public enum NoteTargetType
{
    User = 0,
    Site = 1
}

public enum NoteViewStatus
{
    Public = 0,
    StaffUp = 1,
    CoordinatorUp = 2,
    ManagementOnly = 3,
    ClientVisible = 4
}
