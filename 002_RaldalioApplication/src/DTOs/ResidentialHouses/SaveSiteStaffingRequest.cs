namespace Raldalio.Application.DTOs.ResidentialHouses;

/// <summary>
/// A site's staffing -- the minimum, the hours, and who manages it.
/// </summary>
public sealed class SaveSiteStaffingRequest
{
    /// <summary>
    /// The fewest a house of this site may sit at.
    /// </summary>
    public int MinOnSite { get; set; }

    /// <summary>
    /// Yes when the hours were set this time.
    /// </summary>
    public bool SetBudget { get; set; }

    /// <summary>
    /// Its hours a week to work to.
    /// </summary>
    public int? WeeklyBudgetHours { get; set; }

    /// <summary>
    /// Yes when the manager was set this time.
    /// </summary>
    public bool SetManager { get; set; }

    /// <summary>
    /// Who manages it.
    /// </summary>
    public int? ManagerUserId { get; set; }
}
