namespace Raldalio.Application.DTOs.Admin;

/// <summary>
/// The area a maintenance change is filed under.
/// </summary>
public static class AdminActivityArea
{
    /// <summary>
    /// The value is stored with the change, so a rename splits the history across two words.
    /// </summary>
    public const string Access = "Access";
    public const string Configuration = "Configuration";
}
