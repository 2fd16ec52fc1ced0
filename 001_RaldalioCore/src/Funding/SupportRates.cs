namespace Raldalio.Core.Funding;

// The rates one service's claims are charged at.
//
// Each rate is carried as the decimal it will be charged at, so the arithmetic carries no
// floating-point representation error.
public readonly record struct SupportRates(
    decimal DirectSupport,
    decimal Sleepover,
    decimal PublicHoliday,
    decimal PublicHolidaySleepover,
    decimal Mileage,
    decimal MaxMileage,
    decimal Consumables,
    decimal Coordination,
    decimal IncludedCoordinationHours);
