/*
 * Byte-backed channels a dose record can arrive through; no member is zero, so default is unnamed.
 */
namespace Raldalio.Core.Medications;

public enum DoseChannel : byte
{
    Hybrid = 1,
    Terminal = 2,
    Phone = 3,
    SiteTerminal = 4,
    PC3 = 5,
}
