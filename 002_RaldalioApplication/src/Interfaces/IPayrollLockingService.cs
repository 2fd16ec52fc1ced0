using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Payroll;

namespace Raldalio.Application.Interfaces;

public interface IPayrollLockingService
{
    /// <summary>The pay cycle's overdue leave, the
    /// human-resources leave-in-advance hand-offs, the subset claims
    /// held for payroll, those approved outside the system,
    /// and newly-added constitution members without a subset,
    /// the people leaving the payroll are added to this run as unpaid,
    /// and the run's pay period against its
    /// pay cycle, the lock date set, and the approvals reminder's
    /// turn.</summary>
    Task<PayrollLockingDto> GetLockingAsync();

    /// <summary>
    /// Every staff member's visits approved in one order.
    /// Refuses a member whose visits are not
    /// allowed to reach pay, and an empty selection.
    /// </summary>
    Task<ApptApproveSuggestedResultDto> ApproveAsync(PayrollApproveRequest request);

    /// <summary>The reminder: written to each
    /// named staff member's leader, by line, until each is in the record
    /// ready to pay, and "each staff member" covers a member who has two
    /// lines, as a violations leader's does against a student leader's. Refused
    /// where the recipient is no leader.</summary>
    Task<PayrollRemindResultDto> RemindAsync(PayrollRemindRequest request);

    /// <summary>The approvals reminder's turn, set from its place in the
    /// record, validated the way it is on read (0, Organisation, no
    /// apostrophes or slashes, stored nowhere else).</summary>
    Task<PayrollApprovalsDueResultDto> SetApprovalsDueAsync(PayrollApprovalsDueRequest request);
}
