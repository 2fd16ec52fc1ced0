using Raldalio.Client.Admin;
using Raldalio.Client.Agreements;
using Raldalio.Client.Funding;
using Raldalio.Client.Meetings;
using Raldalio.Client.Modules;
using Raldalio.Client.Property;
using Raldalio.Client.Teams;
using Raldalio.Client.Visitors;
using Raldalio.Core.Modules;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Shell;

/// <summary>
/// The settings areas this account sees. Adults and clients are the same contract;
/// `For` decides which.
/// </summary>
public sealed record SettingsCards(bool TeamDefault, bool Notifications, bool DashboardCards, bool Roster);

/// <summary>
/// Maps the centres from ShellRailRules.CentresFor to settings areas, so a centre switched off
/// there also hides its area here.
/// </summary>
public static class SettingsCardRules
{
    /// <summary>
    /// Team default is shown only with more than one own team; with one there is nothing to choose.
    /// A client always sees notifications, even without the teams centre.
    /// </summary>
    public static SettingsCards For(IReadOnlySet<string> centres, int ownTeams, bool client = false) => new(
        TeamDefault: centres.Contains("teams") && ownTeams > 1,
        Notifications: centres.Contains("teams") || client,
        // Follows from the dashboard centre the account holds.
        DashboardCards: centres.Contains("dashboard"),
        // A client never receives the roster section.
        Roster: !client && (centres.Contains("appointments") || centres.Contains("residential")));
}
