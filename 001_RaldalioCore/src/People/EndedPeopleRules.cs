using Raldalio.Core.Enums;

namespace Raldalio.Core.People;

/// <summary>
/// Who may see a person who is no longer working, decided in one place so that the
/// two people-pages, the system-wide search and the activity log's client finder all
/// agree.
///
/// The rule: a Leader and above always sees the row, marked <c>Ended</c>; anyone below
/// a Leader must hold <see cref="DataViewLabels.ViewTerminated"/> on top of the permission
/// that put them in the list (Worker Profile Management / Client Profiles Management).
/// </summary>
public static class EndedPeopleRules
{
    /// <summary>
    /// The rank at which the display of ended people switches on.  From v1.1.17 this is
    /// <see cref="AuthorityLevel.Supervisor"/> — the lowest of the four leadership bands — so that
    /// Supervisors, Managers and Directors are one group.
    /// </summary>
    public static int LeaderRank => AuthorityLevel.Supervisor.GetMinRank();

    /// <summary>
    /// Any one of these grants sight of ended people. Holding ViewTerminated alone is enough below
    /// Leader rank, and a super admin sees them whatever their rank.
    /// </summary>
    public static bool SeesEnded(bool isSuperAdmin, int rank, bool holdsViewTerminated)
        => isSuperAdmin || rank >= LeaderRank || holdsViewTerminated;
}
