using System;
using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Users;

/// <summary>
/// HR compliance dashboard data for the staff HR tab — per-staff compliance
/// status. Three columns: Drivers Licence, Visa, Police Check.
/// </summary>
public class HRDashboardDto
{
    /// <summary>Summary widget counts.</summary>
    public HRComplianceSummaryDto Summary { get; set; } = new();

    /// <summary>Drivers Licence column.</summary>
    public List<StaffComplianceItemDto> DriversLicenceExpiring { get; set; } = new();

    /// <summary>Visa column.</summary>
    public List<StaffComplianceItemDto> VisaExpiring { get; set; } = new();

    /// <summary>Police Check column.</summary>
    public List<StaffComplianceItemDto> PoliceCheckExpiring { get; set; } = new();
}

/// <summary>
/// Widget summary aggregates for the HR compliance dashboard.
/// </summary>
public class HRComplianceSummaryDto
{
    /// <summary>Total staff.</summary>
    public int TotalStaff { get; set; }

    /// <summary>Count of Drivers Licence records expiring.</summary>
    public int DriversLicenceExpiringCount { get; set; }

    /// <summary>Count of Visa records expiring.</summary>
    public int VisaExpiringCount { get; set; }

    /// <summary>Count of Police Check records expiring.</summary>
    public int PoliceCheckExpiringCount { get; set; }

    /// <summary>Count of staff compliant in all three types.</summary>
    public int AllCompliantCount { get; set; }
}

/// <summary>
/// A single staff member with upcoming compliance alert(s).
/// </summary>
public class StaffComplianceItemDto
{
    /// <summary>The User.Id of the staff member.</summary>
    public int UserId { get; set; }

    /// <summary>Display name.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>Email address.</summary>
    public string? Email { get; set; }

    /// <summary>Role name, e.g. "Support Worker" or "Team Leader".</summary>
    public string? RoleName { get; set; }

    /// <summary>Primary team name, if assigned.</summary>
    public string? TeamName { get; set; }

    /// <summary>The expiry date; null when there is none.</summary>
    public DateTime? ExpiryDate { get; set; }

    /// <summary>
    /// Days until expiry (positive for future, negative for overdue).
    /// Null when ExpiryDate is null.
    /// </summary>
    public int? DaysUntilExpiry { get; set; }

    /// <summary>Compliance status.</summary>
    public ComplianceStatus Status { get; set; }

    /// <summary>
    /// Reference number where set.
    /// </summary>
    public string? Reference { get; set; }
}
