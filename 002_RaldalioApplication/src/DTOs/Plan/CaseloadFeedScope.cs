using Raldalio.Application.DTOs.Screens;
using Raldalio.Application.Interfaces;

namespace Raldalio.Application.DTOs.Plan;

/// <summary>
/// Which people the caseload feed is about — Mine for the reports the feed leads from,
/// All for the open screen, Client for one person's reports.
///
/// Own is the signed-in user's own profile report.
/// </summary>
public enum CaseloadFeedScope
{
    /// <summary>
    /// Mine is first and therefore the default when no scope is given.
    /// </summary>
    Mine,
    All,
    Client,
    Own,
    /// <summary>The page was read with no people to be about.</summary>
    None,
    // The names the caseload feed reads: the default list, and the whole caseload it widens to.
    List = Mine,
    Caseload = All,
}
