namespace Raldalio.Application.DTOs.Offline;

/// <summary>
/// The words a region's state reports.
/// </summary>
public static class OfflineFamilyStates
{
    /// <summary>
    /// Lower-case words reported as they stand; callers compare against these constants, not their
    /// own literals.
    /// </summary>
    public const string On = "on";
    public const string Off = "off";
    public const string Starting = "starting";
    public const string Present = "present";
    public const string Missing = "missing";
}
