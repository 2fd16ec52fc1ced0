/*
 * Checks recorded leave changes against current absences and builds an undo plan: split-off
 * absences are cancelled, and the others get back their prior end and leave type.
 */
namespace Raldalio.Core.Payroll;

using Raldalio.Core.Roster;

/// <summary>Restores the approved leave that a fix changed, and cancels the leave it split off.</summary>
public static class LeaveFixUndo
{
    public static Plan For(IReadOnlyList<Change> changes, IReadOnlyDictionary<int, Current> now)
    {
        var steps = new List<Step>();
        var moved = new List<int>();
        foreach (var c in changes)
        {
            // An absence counts as moved if it is missing, no longer approved, or its end or leave
            // type differs from what the fix left.
            if (!now.TryGetValue(c.AbsenceId, out var n) || n.State != AbsenceState.Approved || n.End != c.AfterEnd || n.LeaveTypeId != c.AfterLeaveTypeId)
            {
                moved.Add(c.AbsenceId);
                continue;
            }
            // A null BeforeEnd keeps the current end.
            steps.Add(c.IsSplit
                ? new Step(c.AbsenceId, true, n.End, n.LeaveTypeId)
                : new Step(c.AbsenceId, false, c.BeforeEnd ?? n.End, c.BeforeLeaveTypeId));
        }
        // One moved absence discards every step, so undo is all or nothing.
        return new Plan(moved.Count == 0 ? steps : [], moved);
    }

    public sealed record Change(int AbsenceId, bool IsSplit, DateTime? BeforeEnd, int? BeforeLeaveTypeId, DateTime AfterEnd, int? AfterLeaveTypeId);
    public sealed record Current(int Id, DateTime End, int? LeaveTypeId, AbsenceState State);
    public sealed record Step(int AbsenceId, bool Cancel, DateTime End, int? LeaveTypeId);
    public sealed record Plan(IReadOnlyList<Step> Steps, IReadOnlyList<int> Moved)
    {
        /// <summary>
        /// An empty change list yields no steps, so CanUndo is false.
        /// </summary>
        public bool CanUndo => Moved.Count == 0 && Steps.Count > 0;
    }
}
