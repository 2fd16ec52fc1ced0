using Raldalio.Application.DTOs.Access;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Funding;

/// <summary>
/// The fixed wording for an agency's shared login and its sign-ins.
/// </summary>
public static class AgencyLoginWords
{
    public const string Lead = "One shared login for everybody this agency sends. It works on the site terminal only, and asks who is signing in every time.";
    public const string NoEmail = "Add the agency's email address first. A login needs one.";
    public const string NoPosition = "No position is set as the agency login in Admin › Positions › Outside logins, so it has the agency's own permissions.";
    public const string SitesFoot = "The login reaches only the houses of the sites ticked here, never by team.";
    public const string SignInsFoot = "The name is typed at sign-in and is not checked. It goes on their notes and in the audit.";
    public const string OffBody = "Nobody can sign in with it, and anybody signed in with it now is signed out.";

    /// <summary>
    /// Where and when one sign-in was, read in NZ time: the house, the day it started and when it ended.
    /// </summary>
    public static string When(AgencySignInRowDto row)
    {
        // The start is turned from UTC to NZ time before its day is taken, so a start late in the
        // UTC day can land on the next NZ date.
        var day = NzStamp.ToStamp(NzClock.FromUtc(row.StartedAt), "d MMM yyyy");
        // No end time means the sign-in is still open.
        var until = row.EndedAt is { } ended
            ? "to " + NzStamp.Clock(NzClock.FromUtc(ended))
            : "still signed in";
        // A blank or whitespace-only site name reads as no house chosen.
        var house = string.IsNullOrWhiteSpace(row.SiteName) ? "No house chosen" : row.SiteName;
        return $"{house} · {day} {until}";
    }
}
