/*
 * Five expense standings, where Approved and UnderReview share the numbers of ToBePaid and
 * WaitingForApproval.
 */
using Raldalio.Application.DTOs.Funding;

namespace Raldalio.Application.DTOs.Payroll;

public enum PayrollExpenseStanding
{
    WaitingForApproval,
    ToBePaid,
    Paid,
    Declined,
    Other,
    Approved = ToBePaid,
    UnderReview = WaitingForApproval,
}
