/*
 * Ten form kinds numbered one to ten; zero names none, so an unset value matches nothing.
 */
namespace Raldalio.Core.Enums;

public enum FormType
{
    Incident = 1,
    Leave = 2,
    ClientReview = 3,
    HazardReport = 4,
    EmployeeAccident = 5,
    Feedback = 6,
    ProfileChangeRequest = 7,
    StaffReview = 8,
    AvailabilityPatternRequest = 9,
    StaffExpenseClaim = 10,
}
