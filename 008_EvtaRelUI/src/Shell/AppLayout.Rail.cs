using Raldalio.Client.Shell;
using Raldalio.Client.ValraNix;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Shell;

public partial class AppLayout : LayoutComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The rail's entries, one for each centre <see cref="ShellRailRules.CentresFor"/> can
    /// name, in the rail's order; which of them show is decided per person from that set.
    /// Faults and own work are added apart, and the ValraNix account has its own rail.
    /// </summary>
    static AppLayout()
    {
        _items =
        [
            new(ShellRailRules.Dashboard, "Dashboard", "dashboard"),
            new(ShellRailRules.ToDoList, "To do list", "tray"),
            new(ShellRailRules.Mail, "Mail", "mail"),
            new(ShellRailRules.People, "People", "people"),
            new(ShellRailRules.MyTeam, "My team", "users"),
            new(ShellRailRules.Teams, "Teams", "teams"),
            new(ShellRailRules.Appointments, "Roster", "calendar"),
            new(ShellRailRules.Residential, "Residential", "home"),
            new(ShellRailRules.Forms, "Forms", "form"),
            new(ShellRailRules.Policies, "Policies", "book"),
            new(ShellRailRules.Property, "Property", "box"),
            new(ShellRailRules.Funding, "Funding", "money"),
            new(ShellRailRules.Payments, "Payments", "card"),
            new(ShellRailRules.Agreements, "Service agreements", "document"),
            new(ShellRailRules.Payroll, "Payroll", "payroll"),
            new(ShellRailRules.Comms, "Communications", "send"),
            new(ShellRailRules.Governance, "Governance", "gov"),
            new(ShellRailRules.Meetings, "Meetings", "meet"),
            new(ShellRailRules.Visitors, "Visitors", "passport"),
            new(ShellRailRules.Admin, "Admin", "admin"),
            new(ShellRailRules.Demo, "Demo", "star"),
        ];
        _faultsItem = new("faults", "Faults", "alert");
        _workItem = new("work", "My work", "hours");
        _valraNixItems = [.. ValraNixRailRules.Items.Select(i => new DsShellRail.RailItem(i.Key, i.Label, i.Icon))];
    }
}
