using Raldalio.Application.Interfaces;

namespace Raldalio.Application.DTOs.Forms;

/// <summary>Words between the database and the screen; kept here so screen and service cannot drift apart.</summary>
public static class SurveyScopes
{
    /// <summary>
    /// Stored and sent as plain words, so renaming a value breaks rows already saved with the old
    /// word.
    /// </summary>
    public const string All = "all";
    public const string Teams = "teams";
    public const string People = "people";
}
