using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Leave;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Application logic for leave FORM records.
/// A leave form (type 2) is a normal SL-* record: owner rate-proposes a date range, the manager
/// decides. What a leave form owns is the AbsenceDetail row it holds while only an administrator
/// has confirmed the request.
///
/// One AbsenceDetail per leave form — the Reference is GUID:{id}, the same convention earnings
/// use. Idempotent: re-approving updates in place.
/// </summary>
public interface ILeaveFormService
{
    /// <summary>Your leave balances and what's coming off them — paid, sick, the effective dated leave with what it scales off, and your unpaid holds. The caller's own; staff reach it.</summary>
    Task<MyLeaveBalancesDto> GetMyBalancesAsync(CancellationToken ct = default);

    /// <summary>What a request by the caller would come to — staying in force, bridging a public holiday,
    /// the settlement against its balance. Reads only, it never writes, so asking the question is free.</summary>
    Task<LeavePreviewDto> PreviewMineAsync(
        int? leaveTypeId, bool publicHoliday, DateTime start, DateTime end,
        CancellationToken ct = default);

    /// <summary>What approving this form's range would mean right now — public holidays bridged,
    /// hours covered, unmet, and funding against EVERY balance (paid, sick, stacked effective
    /// leave, unpaid). Reads only; the draft exists to show its cost before anyone commits.</summary>
    Task<LeavePreviewDto> PreviewFormAsync(
        int recordId, CancellationToken ct = default,
        IReadOnlyCollection<string>? whole = null);

    // ---- Reports -------------------

    /// <summary>The worker's reports against one leave record, newest first.</summary>
    Task<LeaveReportsDto> ReportsAsync(int recordId);

    /// <summary>File a report on a leave record. Report-only in this cut —
    /// it does NOT reschedule the leave record, so holidays and balances are unchanged.</summary>
    Task<LeaveReportResultDto> ReportAsync(
        int recordId, LeaveReportRequest request);

    // ---- Leave in advance -------------------------

    /// <summary>The caller's leave-in-advance facts, when they took some before this leave's start. Null for anyone not eligible — the staff-when-they-ask-it shape.</summary>
    Task<LeaveAdvanceDto?> AdvanceAsync(int recordId, DateTime? start = null);

    /// <summary>Put a decided leave in advance into this leave's days: the store of the block days it covers, clipped to the leave, skipping the worker's own existing records.</summary>
    Task<LeaveAdvanceResultDto> PutInLeaveFormAsync(int advanceId);

    /// <summary>Ask to put a leave in advance on an ordinary request: the mail machinery and the user's own page, ringing the administrator. Dedup-guarded; refused on one in tatters or decided.</summary>
    Task<LeaveAdvanceResultDto> AskAdvanceAsync(int leaveId);

    // ---- Leave by hand ----------------------------

    /// <summary>Take leave by hand against a leave approved in error: the manager names the range and how much of the person's own time it uses; a worker taking it sends the query. Every refusal written out; the result shows what the range would cost now.</summary>
    Task<LeaveByHandResultDto> AddByHandAsync(int recordId, LeaveByHandRequest request);

    /// <summary>Take a by-hand entry off — refused once the worker has booked clear of it, the audit entry kept either way.</summary>
    Task<LeaveByHandResultDto> RemoveByHandAsync(int recordId, int absenceId);

    /// <summary>What ending an approved leave early would pay before anyone commits: the shifts reduced and replaced time, the public holiday bridge, the remaining hours ratio — the draft's own reducer, read back. Authorised reads it; the worker writes the request.</summary>
    Task<LeaveEndEarlyPreviewDto> EndEarlyPreviewAsync(int recordId, DateTime? back, CancellationToken ct = default);

    /// <summary>A worker asks to end an APPROVED leave early — mail machinery (back = the date they're back, exclusive). Decline returns THE SAME mail as a sub-form: moving back is reduce-by-mail — the range, temporary "To" recorded on the form — the back date rides along only when declined with the worker still off.</summary>
    Task<FormMoveResultDto> AskEndEarlyAsync(int recordId, LeaveEndEarlyRequest request);

    /// <summary>An administrator ends the approved leave early — only-ever-shrinks applied cut-refundable with a "(shortened early)" note — or declines: the leave ends where the request found it and the return goes out with that date, a task for the department and a note for the worker. Refused once the request can no longer be acted on.</summary>
    Task<FormMoveResultDto> DecideEndEarlyAsync(
        int recordId, FormCancellationDecisionRequest request);

    /// <summary>The worker withdraws their unanswered request to end leave early —
    /// its note completed at once, the department task dissolved, the manager told; the leave
    /// reads again as approved. Only the open request's writer; nothing left anyone's rota.</summary>
    Task<FormMoveResultDto> WithdrawEndEarlyAsync(int recordId);
}
