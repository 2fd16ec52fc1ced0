using Raldalio.Application.Interfaces;

namespace Raldalio.Application.DTOs.Funding;

/// <summary>
/// The funding pace statuses (OnTrack / Overspending / Underspending / AuthorisationEnded).
/// </summary>
public enum FundingPaceStatus
{
    /// <summary>
    /// Values carry no explicit numbers, so inserting or reordering members shifts what each stored
    /// or sent number means.
    /// </summary>
    OnTrack,
    Overspending,
    Underspending,
    AuthorisationEnded,
    Behind = Overspending,
    Underspend = Underspending,
    Closed = AuthorisationEnded,
}

/// <summary>
/// Separate from FundingPaceStatus; both have an OnTrack member, so qualify the enum name when both
/// are in scope.
/// </summary>
public enum FundingStatus
{
    OnTrack,
    UnderUtilized,
    LowFunds,
    OverBudget,
    ExpiringSoon
}

/// <summary>Whether a projection found work on the run or on the roster.</summary>
public enum ProjectedSource { ClaimRun, Roster,
    Scheduled = Roster,
    Support = Roster, }
