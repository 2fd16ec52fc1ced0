namespace Raldalio.Core.Property;

/// <summary>
/// The service record a vehicle keeps: the rule, its cadences, the last service, the
/// odometer, and an old due date kept as <see cref="LegacyDue"/>.
/// </summary>
public sealed record VehicleServiceRecord(
    VehicleServiceRule Rule,
    int? EveryKm,
    int? EveryMonths,
    int? LastKm,
    DateTime? LastAt,
    int? OdometerKm,
    DateTime? LegacyDue);
