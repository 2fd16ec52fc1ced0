namespace Raldalio.Application.DTOs.Admin;

/// <summary>
/// The list a maintenance change was made to, so a list opens its own recent
/// changes.
/// </summary>
public static class AdminActivityCategory
{
    /// <summary>
    /// The value is stored as a plain word, and a list opens its recent changes by matching it.
    /// </summary>
    public const string RecordAccess = "RecordAccess";
    public const string NoteTiers = "NoteTiers";
    public const string Positions = "Positions";
    public const string Reference = "Reference";

    /// <summary>
    /// The organisation's own settings.
    /// </summary>
    public const string Settings = "Settings";
}
