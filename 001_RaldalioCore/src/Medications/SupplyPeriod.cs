/*
 * Supply periods; the Pack names alias Weekly and Fortnightly, so they compare equal.
 */
namespace Raldalio.Core.Medications;

public enum SupplyPeriod : byte
{
    Weekly = 1,
    Fortnightly = 2,
    Monthly = 3,
    WeeklyPack = Weekly,
    FortnightlyPack = Fortnightly
}
