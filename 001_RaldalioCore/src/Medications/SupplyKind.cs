/*
 * Kinds of medication supply entry, including a cancelled last refill and a correction.
 */
namespace Raldalio.Core.Medications;

public enum SupplyKind : byte
{
    PharmacySupply = 1,
    HouseRefill = 2,
    LastRefill = 3,
    LastRefillCancelled = 4,
    Correction = 5,
}
