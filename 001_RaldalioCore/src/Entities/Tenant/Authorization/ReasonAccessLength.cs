namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>How long access given for a reason lasts.</summary>
public enum ReasonAccessLength
{
    RestOfDay,
    ThirtyMinutes,
    OneHour,
    UntilSignedOut,
    UntilEndOfDay = RestOfDay,
}
