namespace Raldalio.Core;

/// <summary>Why a phone can no longer sign in with its PIN.</summary>
public enum PhoneStatusReason
{
    None,
    PinTries,
    PhoneAccessOff,
    RemovedByAdministrator,
    ReplacedAtLimit,
    ReplacedBySetUp,
}
