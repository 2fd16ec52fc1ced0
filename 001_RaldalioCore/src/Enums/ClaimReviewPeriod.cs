namespace Raldalio.Core.Enums;

/// <summary>The period an over-limit review rule totals over; Fortnight is the default.</summary>
public enum ClaimReviewPeriod
{
    Fortnight,
    Week,
    Month,
    Monthly = Month,
    PerQuarter = 3,
}
