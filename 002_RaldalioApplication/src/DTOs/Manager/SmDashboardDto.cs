using Raldalio.Core;
using Raldalio.Core.Plan;
using Raldalio.Core.Agreements;



using Raldalio.Application.DTOs.Funding;

namespace Raldalio.Application.DTOs.Manager;

// The Service Manager's dashboard: one screenful of the whole service, shaped for
// speed across forty or fifty clients. Two short lists: the staff, and the clients the
// assessment rules say are falling behind.
public sealed class SmDashboardDto
{
    public List<SmStaffDto> Staff { get; set; } = new();
    public List<SmClientDto> Clients { get; set; } = new();
    /// <summary>
    /// A plain count; it can differ from Clients.Count, which lists only the clients falling
    /// behind.
    /// </summary>
    public int FundedClients { get; set; }
    public DateTime AsOf { get; set; }
    // The service manager's service-wide funding rules — across every client's spend against plan
    // for the month and against the window they are authorised for, each to the window's end. The
    // same rules the to-do list and Home raise, gathered for the one place that over-sees them all.
    public List<FundingAuthorisationRowDto>? OverFunding { get; set; }
}

public sealed class SmStaffDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Position { get; set; }
    public string? Team { get; set; }                 // the staffing office
    // The newest case note date on anyone's file — a quick rough guide to who is
    // writing and who has fallen quiet.
    public DateTime? LastWrote { get; set; }
}

public sealed class SmClientDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Team { get; set; }
    public bool InService { get; set; }
    /// <summary>
    /// Empty array, never null, when the client has no funded services.
    /// </summary>
    public string[] ServiceTypes { get; set; } = Array.Empty<string>();   // each funded service family
    // Which of the client's two assessment deadlines is the live one. A client stalls
    // once, on whichever of the two is live — the MyChoices to workplan window, or
    // the MyLife review day — so exactly one of the pair, never both.
    public AssessmentClock Clock { get; set; }
    /// <summary>
    /// Example: a DeadlineOn five days ahead reads -5; once the deadline passes the number turns
    /// positive.
    /// </summary>
    public int DaysPastDeadline { get; set; }           // negative while there is still time
    public DateTime? DeadlineOn { get; set; }           // the date the negative number counts down to
    public DateTime? AuthorisationEnds { get; set; }
    public bool NextAgreementSigned { get; set; }
    // The client's service agreement, when one is in progress: which step it stands at
    // and how long it has been there. Null once every agreement in force is fully
    // signed — a fresh agreement goes from Draft to Sent to Signed inside its
    // authorisation, so after that the expired deadline means someone forgot to
    // issue one at all.
    public AgreementChase? AgreementStep { get; set; }
    public DateTime? AgreementSince { get; set; }
    public int? AgreementDocumentId { get; set; }
    public DateTime? AgreementCreatedOn { get; set; }
    /// <summary>
    /// 0 to 2, like the manager view; 2 means fully signed and shown for attention only.
    /// </summary>
    public int AgreementSignatures { get; set; }          // 0-2; 2 means attention only
    public bool AgreementOwed { get; set; }
    public DateTime? YearlyReviewOn { get; set; }
}
