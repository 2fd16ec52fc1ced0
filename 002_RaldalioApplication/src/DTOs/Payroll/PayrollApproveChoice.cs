/*
 * Eight approval choices held in a byte and numbered 1 to 8, which leaves 0 with no name.
 */
namespace Raldalio.Application.DTOs.Payroll;

public enum PayrollApproveChoice : byte
{
    AsSuggested = 1,
    AsRostered = 2,
    ToCheckOut = 3,
    SuggestedOrAcceptedInPc3 = 4,
    ForPay = 5,
    WholeShift = 6,
    ThoseShown = 7,
    LateUnlocked = 8
}
