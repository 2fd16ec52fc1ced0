/*
 * Machine codes for refusing a staged upload, each prefixed STAGED_ so none matches a replay code.
 */
namespace Raldalio.Core.Replay;

public static class StagedUploadCodes
{
    public const string HeaderInvalid = "STAGED_HEADER_INVALID";
    public const string Empty = "STAGED_EMPTY";
    public const string HashMismatch = "STAGED_HASH_MISMATCH";
    public const string TooLarge = "STAGED_TOO_LARGE";
    public const string IdInUse = "STAGED_ID_IN_USE";
    public const string StagedMissing = "STAGED_MISSING";
    /// <summary>
    /// The member name and the code differ here: ClaimedByAnother sends STAGED_CLAIMED.
    /// </summary>
    public const string ClaimedByAnother = "STAGED_CLAIMED";
}
