namespace Raldalio.Core.Property;

/// <summary>
/// How early the owner is warned of a coming service, in kilometres and in days.
/// </summary>
public sealed record VehicleServiceWarn(int Km, int Days)
{
    /// <summary>The seed when a vehicle names no value of its own.</summary>
    public static readonly VehicleServiceWarn Seed = new(VehicleServiceRules.SeedWarnKm,
                                                         VehicleServiceRules.SeedWarnDays);
}
