// The roles a visitor can view the demo as, each tied to a seeded person.
using System.Collections.Generic;

using System.Linq;
using Raldalio.Core.Demo;
namespace Raldalio.Core.Demo;

/// <summary>
/// PersonId must name a seeded person in DemoPeople.All; Line is the one-sentence summary shown for
/// the role.
/// </summary>
public sealed record DemoRole(string Key, string Role, int PersonId, string Line);

public static class DemoRoles {
  /// <summary>
  /// Each PersonId appears once, so Of finds at most one role per person; most people, such as
  /// clients, have none.
  /// </summary>
  public static readonly IReadOnlyList<DemoRole> All = new[] {
    new DemoRole("general-manager", "General Manager", 1001, "The whole organisation, its dashboards and sign-offs."),
    new DemoRole("service-manager", "Service Manager", 1002, "The community team and its clients, funding and claims."),
    new DemoRole("residential-manager", "Residential Manager", 1003, "The three houses, their residents and medicines."),
    new DemoRole("team-leader", "Team Leader", 1010, "Birchwood House: its roster, journals and staff."),
    new DemoRole("support-worker", "Support Worker", 1020, "Kieran's own shifts, clients and To do list."),
    new DemoRole("payroll", "Payroll", 1004, "Pay runs, leave and new staff details."),
    new DemoRole("reception", "Reception", 1005, "The office, its visitors and the front desk.")
  };

  // The demo role tied to a person, or null.
  public static DemoRole Of(int personId) =>
    All.FirstOrDefault(r => r.PersonId == personId);
}
