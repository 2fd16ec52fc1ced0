/*
 * Nine damage report stages numbered one to nine; zero, the default value, names none of them.
 */
namespace Raldalio.Core.Enums;

public enum DamageReportStatus
{
    Reported = 1,
    Assessed = 2,
    QuoteReceived = 3,
    Approved = 4,
    InRepair = 5,
    Completed = 6,
    InsuranceClaimed = 7,
    InsurancePaid = 8,
    Closed = 9
}
