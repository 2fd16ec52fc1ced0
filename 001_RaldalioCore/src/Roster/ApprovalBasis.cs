/*
 * Why an attendance was approved; value 8 is skipped, and Corrected aliases ManagerReview, 4.
 */
namespace Raldalio.Core.Roster;

public enum ApprovalBasis : byte
{
    CleanCheckOut = 1,
    AfterEndNoCheckIn = 2,
    NothingDue = 3,
    ManagerReview = 4,
    WorkerConfirmed = 5,
    PayrollAsRostered = 6,
    Contractor = 7,
    Imported = 9,
    Corrected = ManagerReview,
}
