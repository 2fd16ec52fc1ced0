namespace Raldalio.Application.DTOs.Manager;

/// <summary>
/// Administration's dashboard reduced to what an Assistant works on — no payroll, invoicing,
/// funding figures or to-do list. What is left are the assistant's own jobs: agreements going
/// out, and credentials about to lapse.
/// </summary>
public sealed class AssistantDashboardDto
{
    /// <summary>
    /// Null where the reader may not see this section; the same holds for AgreementsToSend.
    /// </summary>
    public List<AdminExpiringAuthorisationDto>? ExpiringAuthorisations { get; set; }

    /// <summary>Credential rows already expired inside the window.</summary>
    public int ExpiringExpired { get; set; }

    /// <summary>The to-do items for agreements.</summary>
    public List<ManagerToDoListRowDto>? AgreementsToSend { get; set; }
}

/// <summary>
/// Which dashboard sections a role may open. <see cref="Everything"/> opens them all.
/// </summary>
public sealed record GmDashboardReach(bool Roster, bool Agreements, bool Funding)
{
    /// <summary>Every section.</summary>
    public static readonly GmDashboardReach Everything = new(true, true, true);
}
