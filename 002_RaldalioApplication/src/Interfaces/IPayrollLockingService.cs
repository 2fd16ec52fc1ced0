using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Payroll;

namespace Raldalio.Application.Interfaces;

/// <summary>Stage 83 / stage 91 of the About Pay procedure.</summary>
public interface IPayrollLockingService
{
    /// <summary>Doctrine 2024 §51.9, §91.7: the pay cycle's overdue leave (71.9), the
    /// human-resources leave-in-advance hand-offs (71.11), the subset claims
    /// held for payroll (71.16), those approved outside the system (71.17),
    /// and newly-added constitution members without a subset (71.14),
    /// the people leaving the payroll are added to this run as unpaid
    /// (statement 39, doctrine 2024 §51.16), and the run's pay period against its
    /// pay cycle, the lock date set, and the approvals reminder's
    /// turn.</summary>
    Task<PayrollLockingDto> GetLockingAsync();

    /// <summary>
    /// Doctrine 2024 §51.19.1, every staff member's visits approved in one order,
    /// the way stage 77 is. Refuses a member whose visits are not
    /// allowed to reach pay (16.20), and an empty selection (16.24).
    /// </summary>
    Task<ApptApproveSuggestedResultDto> ApproveAsync(PayrollApproveRequest request);

    /// <summary>Stage 91's reminder (doctrine 2024 §51.19.1, 16.29): written to each
    /// named staff member's leader, by line, until each is in the record
    /// ready to pay, and "each staff member" covers a member who has two
    /// lines, as a violations leader's does against a student leader's. Refused
    /// where the recipient is no leader (16.24).</summary>
    Task<PayrollRemindResultDto> RemindAsync(PayrollRemindRequest request);

    /// <summary>The approvals reminder's turn, set from stage 92's place in the
    /// record, validated the way it is on read (16.31: 0, Organisation, no
    /// apostrophes or slashes, stored nowhere else).</summary>
    Task<PayrollApprovalsDueResultDto> SetApprovalsDueAsync(PayrollApprovalsDueRequest request);
}
