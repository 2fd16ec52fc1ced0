/*
 * Byte-backed ways a medication check was made, from an own session to a corrected entry.
 */
namespace Raldalio.Core.Medications;

public enum CheckMethod : byte
{
    OwnSession = 1,
    CoSignature = 2,
    Legacy = 3,
    CorrectedEntry = 4,
}
