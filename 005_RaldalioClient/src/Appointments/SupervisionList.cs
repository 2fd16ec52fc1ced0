namespace Raldalio.Client.Appointments;

using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;

// What the person page's supervisions tile shows of one row: how many notes sit on each, how
// its row names the role and the time, and where the list falls, keeping what is still ahead
// apart from what has been had.
public static class SupervisionList
{
    // The heading and the heads of its sections.
    public const string Label     = "Supervisions";
    public const string AheadHead = "Coming up";
    public const string EarlierHead = "Earlier";

    /// <summary>
    /// Only the date part of the start is stamped, so the time of day never shows here.
    /// </summary>
    public static string Day( ApptPersonSupervisionDto r )
        => NzStamp.ToStamp( r.Start.Date, "d MMM yyyy" );

    // The day, then the time it ran.
    public static string When( ApptPersonSupervisionDto r )
        => SupervisionView.Day( r.Start ) + " · " + SupervisionView.Span( r.Start, r.End );

    // How long it ran, with the day left off.
    public static string Span( ApptPersonSupervisionDto r ) => SupervisionView.Span( r.Start, r.End );

    // The part this person played.
    public static string Role( ApptPersonSupervisionDto r ) => r.AsSupervisor ? "Supervisor" : "Supervised";

    // Who the other end is.
    public static string With( ApptPersonSupervisionDto r )
        => (r.AsSupervisor ? "Supervising " : "Supervised by ") + r.OtherName;

    // How it was had.
    public static string How( ApptPersonSupervisionDto r ) => r.ByPhone ? "By phone" : "In person";

    // Where it has got to, as the words and the tone the badge puts at that stage.
    public static (string State, string Tone) Status( ApptPersonSupervisionDto r )
        => SupervisionView.Status( r.Stage );

    // The clients it was of.
    public static string Clients( ApptPersonSupervisionDto r ) => string.Join( ", ", r.Clients );

    // None, one, or more.
    public static string Notes( int n ) => n switch
    {
        0 => "",
        1 => "1 note",
        _ => $"{n} notes",
    };

    // What the standfirst says, one for the person's own page and one for someone else's.
    public static string Note( bool own, string first ) => own
        ? "Your supervisions: those you were supervised in and, if you run supervisions, those you ran. "
            + "A row opens the supervision, with its notes."
        : first + "'s supervisions that you can open: those you ran, those of staff you manage, or "
            + "every one for an administrator. A row opens the supervision, with its notes.";

    /// <summary>
    /// Someone else's empty list may still hold supervisions the viewer cannot open, hence the
    /// different title.
    /// </summary>
    public static string EmptyTitle( bool own ) => own ? "No supervisions yet" : "No supervisions you can open";

    public static string EmptyNote( bool own, string first ) => own
        ? "Each supervision booked for you shows here, and opens on its own page."
        : $"{first}'s supervisions show to {first}, to whoever ran each one, to {first}'s managers, and to administrators.";

    /// <summary>
    /// Booked and tentative rows count as ahead whatever their start time, as does any stage
    /// SupervisionRules.Live accepts; every other stage falls to Earlier.
    /// </summary>
    public static bool Ahead( ApptPersonSupervisionDto r )
        => r.Stage is SupervisionStage.Booked or SupervisionStage.Tentative || SupervisionRules.Live( r.Stage );

    // What is still ahead, soonest first, then what has been had, latest first.
    public static IReadOnlyList<(string Head, IReadOnlyList<ApptPersonSupervisionDto> Rows)> Sections(
        IEnumerable<ApptPersonSupervisionDto> rows )
    {
        // Materialised once, so the source is read a single time though it is split twice.
        var all    = rows.ToList();
        var ahead  = all.Where( Ahead ).OrderBy( r => r.Start ).ToList();
        // Every row lands in exactly one section, since Earlier is the exact complement of Ahead.
        var earlier = all.Where( r => !Ahead( r ) ).OrderByDescending( r => r.Start ).ToList();
        var sections = new List<(string, IReadOnlyList<ApptPersonSupervisionDto>)>();
        // An empty section is left out, so an empty list yields no sections at all and the page
        // shows its empty title and note instead.
        if ( ahead.Count > 0 )
        {
            sections.Add( (AheadHead, ahead) );
        }

        if ( earlier.Count > 0 )
        {
            sections.Add( (EarlierHead, earlier) );
        }

        return sections;
    }
}
