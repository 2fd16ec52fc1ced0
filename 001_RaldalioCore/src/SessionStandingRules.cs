using Raldalio.Core.Entities.Master;
using Raldalio.Core.Enums;

namespace Raldalio.Core;

// Where a session sits right now, given the moment asked about.
//
// It is a pure function of a row and a time: it never reads the clock, never writes, and is
// deterministic, so a watcher can run it over every current sitting and get the same answer
// each time. Both ends are UTC, which is the only thing a monitoring page watched from another
// country can honestly ask.
public static class SessionStandingRules
{
    // Eight hours, as UserSessionConfiguration.IdleLimit holds it.
    public static readonly TimeSpan IdleLimit = TimeSpan.FromHours(8);

    /// <summary>
    /// Ended rows are judged on the gap between last activity and the end; open rows on the gap to
    /// nowUtc. A gap of exactly IdleLimit still counts as inside it.
    /// </summary>
    public static SessionStanding Of(UserSession? session, DateTime nowUtc)
    {
        // A missing row reads as Invalid, never Absent; Absent is not produced here.
        if (session is null)
            return SessionStanding.Invalid;

        // A row closed as TimedOut stays TimedOut, and a row closed normally more than eight hours
        // after its last activity counts as TimedOut too, since it had already lapsed.
        return session.EndTime is { } ended
            ? session.SessionType != SessionType.TimedOut && ended - session.LastActivityTime <= IdleLimit
                ? SessionStanding.Ended
                : SessionStanding.TimedOut
            : nowUtc - session.LastActivityTime <= IdleLimit
                ? SessionStanding.Valid
                : SessionStanding.TimedOut;
    }

    // What a monitoring page shows for each of these, so the page and the row cannot disagree
    // about the spelling of "timed out".
    public static string Name(SessionStanding standing) => standing switch
    {
        SessionStanding.Valid => "valid",
        SessionStanding.Absent => "absent",
        SessionStanding.Invalid => "invalid",
        SessionStanding.TimedOut => "timed-out",
        SessionStanding.Ended => "ended",
        _ => throw new ArgumentOutOfRangeException(nameof(standing), standing, null),
    };
}
