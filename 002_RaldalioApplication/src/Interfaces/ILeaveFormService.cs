using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Leave;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Application logic for leave FORM records — Decisions 2/3/21 of plan-staff-shift-model-v2.
/// A leave form (type 2) is a normal SL-* record: owner rate-proposes a date range, the manager
/// decides. What a leave form owns is the AbsenceDetail row it holds while only an administrator
/// has confirmed the request (Decision 3).
///
/// One AbsenceDetail per leave form — the Reference is GUID:{id}, the same convention earnings
/// use. Idempotent: re-approving updates in place.
/// </summary>
public interface ILeaveFormService
{
    /// <summary>Your leave balances and what's coming off them (phase 2) — paid, sick, the effective dated leave with what it scales off, and your unpaid holds. The caller's own; staff reach it.</summary>
    Task<MyLeaveBalancesDto> GetMyBalancesAsync(CancellationToken ct = default);

    /// <summary>What a request by the caller would come to — staying in force, bridging a public holiday,
    /// the settlement against its balance. Reads only, it never writes, so asking the question is free.</summary>
    Task<LeavePreviewDto> PreviewMineAsync(
        int? leaveTypeId, bool publicHoliday, DateTime start, DateTime end,
        CancellationToken ct = default);

    /// <summary>What approving this form's range would mean right now — public holidays bridged,
    /// hours covered, unmet, and funding against EVERY balance (paid, sick, stacked effective
    /// leave, unpaid). Reads only; the draft exists to show its cost before anyone commits (phase 2, Decision 26).</summary>
    Task<LeavePreviewDto> PreviewFormAsync(
        int recordId, CancellationToken ct = default,
        IReadOnlyCollection<string>? whole = null);

    // ---- Reports — Decision 4 of plan-manager-notification-reports -------------------

    /// <summary>The worker's reports against one leave record, newest first.</summary>
    Task<LeaveReportsDto> ReportsAsync(int recordId);

    /// <summary>File a report on a leave record (Decision 4). Report-only in this cut —
    /// it does NOT reschedule the leave record, so holidays and balances are unchanged.</summary>
    Task<LeaveReportResultDto> ReportAsync(
        int recordId, LeaveReportRequest request);

    // ---- Leave in advance — plan-leave-in-advance Decision 1 -------------------------

    /// <summary>The caller's leave-in-advance facts, when they took some before this leave's start (Decision 4). Null for anyone not eligible — the staff-when-they-ask-it shape.</summary>
    Task<LeaveAdvanceDto?> AdvanceAsync(int recordId, DateTime? start = null);

    /// <summary>Put a decided leave in advance into this leave's days (BE-1): the store of the block days it covers, clipped to the leave, skipping the worker's own existing records.</summary>
    Task<LeaveAdvanceResultDto> PutInLeaveFormAsync(int advanceId);

    /// <summary>Ask to put a leave in advance on an ordinary request: the mail machinery and the user's own page, ringing the administrator. Dedup-guarded; refused on one in tatters or decided (decision 21).</summary>
    Task<LeaveAdvanceResultDto> AskAdvanceAsync(int leaveId);

    // ---- Leave by hand — plan-leave-by-hand Decisions 1-3 ----------------------------

    /// <summary>Take leave by hand against a leave approved in error (BE-2): the manager names the range and how much of the person's own time it uses; a worker taking it sends the query. Every refusal written out; the result shows what the range would cost now.</summary>
    Task<LeaveByHandResultDto> AddByHandAsync(int recordId, LeaveByHandRequest request);

    /// <summary>Take a by-hand entry off — refused once the worker has booked clear of it, the audit entry kept either way.</summary>
    Task<LeaveByHandResultDto> RemoveByHandAsync(int recordId, int absenceId);

    /// <summary>What ending an approved leave early would pay before anyone commits (BE-3): the shifts reduced and replaced time, the public holiday bridge, the remaining hours ratio — the draft's own reducer, read back. Authorised reads it; the worker writes the request (Decision 6).</summary>
    Task<LeaveEndEarlyPreviewDto> EndEarlyPreviewAsync(int recordId, DateTime? back, CancellationToken ct = default);

    /// <summary>A worker asks to end an APPROVED leave early — mail machinery (Decision 6; back = the date they're back, exclusive). Decline returns THE SAME mail as a sub-form: moving back is reduce-by-mail (Decision 27) — the range, temporary "To" recorded on the form — the back date rides along only when declined with the worker still off.</summary>
    Task<FormMoveResultDto> AskEndEarlyAsync(int recordId, LeaveEndEarlyRequest request);

    /// <summary>An administrator ends the approved leave early — only-ever-shrinks applied cut-refundable with a "(shortened early)" note (Decisions 2a, 26/27) — or declines: the leave ends where the request found it and the return goes out with that date, a task for the department and a note for the worker (Decision 30). Refused once the request can no longer be acted on.</summary>
    Task<FormMoveResultDto> DecideEndEarlyAsync(
        int recordId, FormCancellationDecisionRequest request);

    /// <summary>The worker withdraws their unanswered request to end leave early (Decision 31) —
    /// its note completed at once, the department task dissolved, the manager told; the leave
    /// reads again as approved. Only the open request's writer; nothing left anyone's rota (61).</summary>
    Task<FormMoveResultDto> WithdrawEndEarlyAsync(int recordId);
}
