using System;
using System.Linq;

namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>
/// One person's own arrangement of the home page tiles,
/// stored resolved: user, then agency, then position,
/// then the stock layout, with atoms missing from the winner falling to
/// the next layer. Viable atoms only, flat order.
/// A blank layout is how a dashboard is turned off for that person, which
/// is available to anyone whether or not they can design one. A person with no
/// row in the table has never arranged the default.
/// </summary>
public class DashboardLayoutRecord
{
    public int UserId { get; set; }
    /// <summary>
    /// An empty string turns the dashboard off for this person, which is different from having no
    /// row at all.
    /// </summary>
    public string LayoutJson { get; set; } = "";
    public DateTime UpdatedAt { get; set; }
}
