/*
 * Bounds on a phone's offline copy: roster days back and ahead, visit days ahead, notes per client
 * and visits kept.
 */
namespace Raldalio.Core.Offline.Copy;

public static class PhoneCopyLimits
{
    public const int RosterDaysBack = 1;
    public const int RosterDaysAhead = 14;
    public const int VisitDaysAhead = 7;
    public const int NotesPerClient = 20;
    public const int VisitsKept = 120;
}
