using System.ComponentModel.DataAnnotations;

namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>
/// The org default for a group: stock's, an agency's,
/// or a position's (replacing a user's when they hold it), already resolved
/// to tiles. Falls below a user's own record; a missing tile in it falls to
/// the next layer too.
/// </summary>
public class DashboardDefaultRecord
{
    /// <summary>
    /// Names which group the layout is for, such as stock, an agency or a position.
    /// </summary>
    public string Target { get; set; } = "";
    public string LayoutJson { get; set; } = "";
    public DateTime UpdatedAt { get; set; }
    public int? UpdatedBy { get; set; }
}
