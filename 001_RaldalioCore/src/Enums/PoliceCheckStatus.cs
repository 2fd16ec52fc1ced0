/*
 * Check states; Flagged equals Failed, Cleared and Valid equal Current, and WithConditions is
 * five.
 */
namespace Raldalio.Core.Enums;

public enum PoliceCheckStatus
{
    NotRequired = 0,
    Pending = 1,
    Current = 2,
    Expired = 3,
    Failed = 4,
    Flagged = Failed,
    Cleared = Current,
    Valid = Current,
    WithConditions = 5,
}
