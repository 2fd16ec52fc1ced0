namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>Tenant-wide claims window: termination the stage reaches for is
/// this many months back plus the current one. Null at
/// a tenant that has never opened the settings form: the account-dashboard
/// button stays through the window, and nothing
/// silently ends at a threshold nobody agreed - the cost alert HARD rule,
/// held through seed data upgrades the same way. Not timezoned.</summary>
public class OffboardingSettings
{
    public int Id { get; set; }
    /// <summary>
    /// Counts the months back in addition to the current month: 3 covers the three months before
    /// this one plus this one.
    /// </summary>
    public int ClaimsWindowMonths { get; set; }
    public DateTime SetAt { get; set; }
    public int? SetByUserId { get; set; }
}
