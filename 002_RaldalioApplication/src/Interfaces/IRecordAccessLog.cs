using Raldalio.Core.Enums;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Who read what, for the governance registers: one small append-only line per
/// read. Shared notes opt OUT of line-per-note -- line-per-ACT
/// survives in the shape of a day/batch summary: one line per staffer per record TYPE
/// per day, carrying the count of records opened that day. A half-written optimisation
/// is a regression: a line-per-item mode is deleted.
/// </summary>
public interface IRecordAccessLog
{
    /// <summary>Write (or UPDATE, by the daily dedupe) one read line. No-op when the
    /// identity cannot be resolved (never a phantom "someone").</summary>
    Task RecordAsync(
        int subjectUserId,
        string recordType,
        RecordAccessKind kind = RecordAccessKind.Viewed,
        string? recordId = null,
        string? purpose = null);

    /// <summary>
    /// Write one SUMMARY line -- "Listed n records of type T for subject S" -- for a
    /// list-shaped read that deliberately does NOT log per item (the
    /// shared-note list). The line carries only (type, count, purpose), so several
    /// calls merge into one line for the whole request. No-op when the subject is
    /// unresolved, the list is empty, or yields no readable type.
    /// </summary>
    Task RecordListedAsync(
        IEnumerable<int> subjectUserIds,
        string recordType,
        string? purpose = null);

    /// <summary>
    /// Write one REFUSAL line -- a role that could not see an access register said so and
    /// wrote nothing (not a silent zero). Bypasses the dedupe: every
    /// refusal is a line of its own.
    /// </summary>
    Task RecordRefusedAsync(
        int subjectUserId,
        string recordType,
        string detail,
        string? recordId = null);
}
