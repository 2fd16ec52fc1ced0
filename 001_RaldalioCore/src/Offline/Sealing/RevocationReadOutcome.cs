/*
 * Result of reading a revocation list: Verified is zero, the other three are ways it failed.
 */
namespace Raldalio.Core.Offline.Sealing;

public enum RevocationReadOutcome
{
    Verified = 0,
    NoKey = 1,
    Malformed = 2,
    BadSignature = 3,
}
