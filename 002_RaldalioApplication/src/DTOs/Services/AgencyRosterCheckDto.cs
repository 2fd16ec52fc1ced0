using Raldalio.Core.Funding;

namespace Raldalio.Application.DTOs.Services;

/// <summary>
/// Why: the agency's invoice has been read into the roster, so a
/// worker can match it, shift by shift, against what was agreed. The
/// agreed roster comes in as Clients In Care (planned) and the
/// invoice as a second column. The left is a plan; the right is
/// asserted, by an agency that is not on the committee. The decision
/// is not anyone's to make alone and will not pass a key check until
/// it is settled.
/// </summary>
public sealed class AgencyRosterDto
{
    /// <summary>Why: the agency saved on the claims, used to pre-fill it.</summary>
    public int AgencyId { get; set; }

    /// <summary>
    /// Which person's roster this is; the shifts below all belong to this one client.
    /// </summary>
    public int ClientId { get; set; }
    public string AgencyName { get; set; } = "";
    public string ClientName { get; set; } = "";

    /// <summary>
    /// Starts empty rather than null, so a roster with no shifts serialises as an empty list.
    /// </summary>
    public List<AgencyRosterShiftDto> Shifts { get; set; } = new();
}

public sealed class AgencyRosterLineDto
{
    /// <summary>
    /// State and Resolution are separate fields, so a line keeps what was found beside what the
    /// worker decided about it.
    /// </summary>
    public AgencyLineState State { get; set; }
    public AgencyLineResolution Resolution { get; set; }

    /// <summary>Why: what a Changed, Dropped, Added or Split answer goes back on. <c>null</c> when it is read from, or saved straight off, the lines themselves.</summary>
    public string? ShiftKey { get; set; }

    /// <summary>
    /// Null alongside a null ShiftKey when the line is not tied to a stored shift.
    /// </summary>
    public int? ShiftId { get; set; }
    /// <summary>
    /// The invoice and roster times are each nullable, so a line billed but never rostered, or
    /// rostered but never billed, still fits.
    /// </summary>
    public DateTime? InvoiceStart { get; set; }
    public DateTime? InvoiceEnd { get; set; }
    public string? Person { get; set; }
    public bool Sleepover { get; set; }
    public DateTime? RosterStart { get; set; }
    public DateTime? RosterEnd { get; set; }
    /// <summary>
    /// Carried per line, so one invoice can hold locked and open lines side by side.
    /// </summary>
    public bool Locks { get; set; }
}

/// <summary>Why: the answers a worker has kept for this invoice, returned with it so the screen comes back the way it was left.</summary>
public sealed class AgencyRosterCheckDto
{
    /// <summary>
    /// The claim this check is kept against; the agency and client ids travel beside it so the
    /// screen can show them without a second lookup.
    /// </summary>
    public int ServiceClaimId { get; set; }
    public int AgencyId { get; set; }
    public string AgencyName { get; set; } = "";
    public int ClientId { get; set; }
    public string? Reference { get; set; }

    /// <summary>Why: the contract is open ended, so the roster has been walked through and saved front and back.</summary>
    public bool ReadLines { get; set; }

    /// <summary>
    /// Kept beside ReadLines, so a check can be answered by hand without every line being walked.
    /// </summary>
    public AgencyManualAnswer ManualAnswer { get; set; }
    public string? Note { get; set; }
    public string? Summary { get; set; }
    public string? CheckedByName { get; set; }
    public DateTime CheckedAt { get; set; }

    /// <summary>
    /// Starts empty rather than null, so a check saved with no lines reads back as an empty list.
    /// </summary>
    public List<AgencyRosterLineDto> Lines { get; set; } = new();
    public bool CanFix { get; set; }
}

/// <summary>
/// Why: what is saved when the worker has worked through the rosters by
/// hand. The wording of each difference is their own, and it is theirs to
/// agree: the application reads no date, shift or person.
/// </summary>
public sealed class SaveAgencyRosterCheckRequest
{
    /// <summary>Why: the agency, saved against the worker and shown on the month's report.</summary>
    public int AgencyId { get; set; }

    /// <summary>Why: the person, saved against the worker and shown on the month's report.</summary>
    public int ClientId { get; set; }

    public bool ReadLines { get; set; }
    public AgencyManualAnswer ManualAnswer { get; set; }
    public string? Note { get; set; }
    public string? Summary { get; set; }

    /// <summary>Why: only shifts the worker has approved, a refusal at a time.</summary>
    public List<AgencyRosterLineDto> Lines { get; set; } = new();

    /// <summary>Why: billed shifts the worker has cleared, against each saved elsewhere.</summary>
    public List<string> ManualShiftKeys { get; set; } = new();
}

/// <summary>
/// Counts of what a save did. Refused holds keys rather than a count, so the screen can say which
/// lines were turned away.
/// </summary>
public sealed class SaveAgencyRosterCheckResultDto
{
    public int Changed { get; set; }
    public int Added { get; set; }
    public List<string> Refused { get; set; } = new();
    public int Locked { get; set; }
}
