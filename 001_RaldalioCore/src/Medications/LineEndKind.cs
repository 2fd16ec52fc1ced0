/*
 * Byte-backed reasons a medication line ended, from being replaced to deletion in error.
 */
namespace Raldalio.Core.Medications;

public enum LineEndKind : byte
{
    Replaced = 1,
    PrescriptionEnded = 2,
    PackEndedEarly = 3,
    DeletedInError = 4,
}
