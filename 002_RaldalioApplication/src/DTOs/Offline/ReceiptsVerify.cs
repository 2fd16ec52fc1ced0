namespace Raldalio.Application.DTOs.Offline;

/// <summary>
/// Word for one key's record, or for what the check could not do at all.
/// </summary>
public static class ReceiptsVerify
{
    /// <summary>The most keys one question may ask about.</summary>
    public const int MaxKeys = 100;

    /// <summary>
    /// Per-key words are mixed case, while whole-check failures use upper-case codes, so the two
    /// kinds cannot be confused.
    /// </summary>
    public const string Found = "Found";
    public const string Missing = "Missing";

    /// <summary>
    /// Reported for the whole question rather than one key, for example when more than MaxKeys keys
    /// are asked about.
    /// </summary>
    public const string KeysRefused = "VERIFY_KEYS_REFUSED";
    public const string Starting = "VERIFY_STARTING";
}
