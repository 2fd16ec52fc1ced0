namespace Raldalio.Application.DTOs.Users;

// One user's departure in full — its checks, the claims window and the
// reasons it can close with.
public sealed class OffboardingDto
{
    public int UserId { get; set; }
    public bool IsClient { get; set; }
    public DateTime LeftOn { get; set; }
    public DateTime? FinishedAt { get; set; }
    public OffboardingFinishedEarlyDto? FinishedEarly { get; set; }
    /// <summary>
    /// The date after which no claims can be made on the departure; it follows from LeftOn and
    /// ClaimsWindowMonths.
    /// </summary>
    public DateTime ClaimsWindowCloses { get; set; }
    public int ClaimsWindowMonths { get; set; }
    public bool CanFinishEarly { get; set; }
    /// <summary>
    /// Why the departure cannot be finished early, shown where CanFinishEarly is false.
    /// </summary>
    public string? FinishEarlyRefusal { get; set; }
    public string? LastTeamName { get; set; }
    public string? LastTeamLeaderName { get; set; }
    public List<OffboardingCheckDto> Checks { get; set; } = new();
    public List<OffboardingReasonDto> Reasons { get; set; } = new();
}

// The offboarding board's row — one user whose departure is being wound up:
// everything open or recently finished. HoldingSub is the property's address
// for a client, empty for a team member.
public sealed class OffboardingRowDto
{
    public int UserId { get; set; }
    public string Name { get; set; } = "";
    public bool IsClient { get; set; }
    public DateTime LeftOn { get; set; }
    public string Holding { get; set; } = "";
    public string HoldingSub { get; set; } = "";
    public string? LastTeamLeaderName { get; set; }
    /// <summary>
    /// Done and Open count the departure's checks, so 4 done and 2 open is 6 checks in all.
    /// </summary>
    public int Done { get; set; }
    public int Open { get; set; }

    // No open requirements left, only the claims-window close to go on.
    public bool OnlyWindow { get; set; }

    // Has property out on loan.
    public bool PropertyOut { get; set; }
}

// One reason a departure can close with — Key the string the finish call names.
public sealed class OffboardingReasonDto
{
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
}

// Ticks or unticks one check on a departure.
public sealed class OffboardingTickRequest
{
    public string Key { get; set; } = "";
    public bool Done { get; set; }
    public string? Note { get; set; }
}

// Closes a departure with one of the tenant's reasons.
public sealed class FinishOffboardingRequest
{
    /// <summary>
    /// Must be one of the Key values in the departure's Reasons list.
    /// </summary>
    public string? Reason { get; set; }
    public string? Note { get; set; }
}

// The tenant's claims window, its seeded default and the choices offered.
public sealed class OffboardingSettingsDto
{
    public int ClaimsWindowMonths { get; set; }
    /// <summary>
    /// The default the tenant started with, so the page can offer to reset to it.
    /// </summary>
    public int SeedClaimsWindowMonths { get; set; }
    /// <summary>
    /// The only month counts the settings page offers for the claims window.
    /// </summary>
    public List<int> AllClaimsWindowMonths { get; set; } = new();
}

public sealed class UpdateOffboardingSettingsRequest
{
    public int ClaimsWindowMonths { get; set; }
}
