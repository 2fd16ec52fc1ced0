namespace Raldalio.Core.Funding;

// Everything a support plan has claimed, in hours, kilometres and weeks.
public readonly record struct SupportWork(
    decimal DirectHours,
    decimal CoordinationHours,
    decimal ReviewHours,
    decimal PublicHolidayHours,
    decimal SleepoverHours,
    decimal PublicHolidaySleepoverHours,
    decimal MileageKm,
    // How many weeks have had claims.
    int Weeks);
