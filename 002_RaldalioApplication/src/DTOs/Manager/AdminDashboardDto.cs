using Raldalio.Application.DTOs.Funding;

namespace Raldalio.Application.DTOs.Manager;

/// <summary>
/// The admin's dashboard for one week — what is still owed, what has stalled, and what is about to run
/// out — as of a chosen week.
/// </summary>
public sealed class AdminDashboardDto
{
    /// <summary>The pay week, 1 or 2.</summary>
    public int PayWeek { get; set; } = 1;

    /// <summary>The week this dashboard is <em>as of</em>.</summary>
    public DateTime AsOf { get; set; }

    public DateTime? PeriodStart { get; set; }
    public DateTime? PeriodEnd { get; set; }

    /// <summary>
    /// The fortnight can differ from the period; both are null where none applies.
    /// </summary>
    public DateTime? FortnightStart { get; set; }
    public DateTime? FortnightEnd { get; set; }

    /// <summary>Week 1 or 2 of the fortnight, or <c>null</c>.</summary>
    public int? WeekOfFortnight { get; set; }

    public int QueueClaims { get; set; }
    public int QueueOnHold { get; set; }
    /// <summary>Confirmed but not yet paid.</summary>
    public int? QueueConfirmed { get; set; }
    /// <summary>In review.</summary>
    public int? QueueInReview { get; set; }

    /// <summary>Pay runs awaiting an invoice.</summary>
    public int ReadyToInvoiceRuns { get; set; }

    /// <summary>
    /// Null where the figure is not shown to this reader; it sits apart from OverBudgetByAQuarter.
    /// </summary>
    public int? OverBudgetClients { get; set; }

    /// <summary>Clients over their authorised funding for the quarter.</summary>
    public int OverBudgetByAQuarter { get; set; }
    public List<FundingAuthorisationRowDto>? OverFunding { get; set; }

    public int ExpiringTotal { get; set; }
    /// <summary>
    /// The expired are a subset of ExpiringTotal, so this count is never larger than it.
    /// </summary>
    public int ExpiringExpired { get; set; }

    /// <summary>
    /// The head of the to-do list; the full list is a drill-down.
    /// </summary>
    public List<ManagerToDoListRowDto> ToDoList { get; set; } = new();

    /// <summary>
    /// An empty list means nothing is about to lapse.
    /// </summary>
    public List<AdminExpiringAuthorisationDto> ExpiringAuthorisations { get; set; } = new();

    /// <summary>Credentials to keep from lapsing.</summary>
    public List<ManagerToDoListRowDto>? Credentials { get; set; }

    /// <summary>"Do not lapse unnoticed" window for the credentials card.</summary>
    public int? CredentialWindowDays { get; set; }

    /// <summary>Whether funding figures show.</summary>
    public bool ShowsFunding { get; set; }

    /// <summary>Whether the payment-status streams show.</summary>
    public bool ShowsPayments { get; set; } = true;

    /// <summary>Whether the expiring-documents list shows.</summary>
    public bool ShowsExpiring { get; set; } = true;

    /// <summary>Whether Mark done buttons appear.</summary>
    public bool CanMarkRuns { get; set; } = true;

    /// <summary>The run cards — see <see cref="AdminRunDto"/>.</summary>
    public List<AdminRunDto> Runs { get; set; } = new();

    /// <summary>Claims by pay stream.</summary>
    public List<AdminPaymentStreamDto> PaymentStreams { get; set; } = new();
}

/// <summary>One stream's work this week, by how far each claim has got.</summary>
public sealed class AdminPaymentStreamDto
{
    public string Name { get; set; } = string.Empty;
    public int Clients { get; set; }
    public int Waiting { get; set; }
    public int Confirmed { get; set; }
    public int OnHold { get; set; }
    public int Paid { get; set; }
    /// <summary>Of the paid, those ready to invoice.</summary>
    public int ReadyToInvoice { get; set; }
}

public sealed class AdminExpiringAuthorisationDto
{
    public string ClientName { get; set; } = string.Empty;
    public int ClientId { get; set; }
    public int ServiceLineId { get; set; }
    public string ServiceName { get; set; } = string.Empty;
    public DateTime EndDate { get; set; }
    public string? Team { get; set; }
}

public sealed class AdminRunDto
{
    /// <summary>The stable identifier of the run.</summary>
    public string Key { get; set; } = string.Empty;

    /// <summary>The cycle the next mark belongs to.</summary>
    public string NextCycleKey { get; set; } = string.Empty;

    /// <summary>When the run is next due.</summary>
    public DateTime NextDue { get; set; }

    /// <summary>When the run was last done, and by whom.</summary>
    public DateTime? LastDoneOn { get; set; }
    public string? LastDoneByName { get; set; }

    /// <summary>
    /// Whether <see cref="LastDoneOn"/> is taken from the work itself rather than from a recorded mark.
    /// </summary>
    public bool Derived { get; set; }

    /// <summary>What a derived <see cref="LastDoneOn"/> was taken from.</summary>
    public string? LastDoneFrom { get; set; }
}

/// <summary>The cycle key a Mark done button posts.</summary>
public sealed class MarkRunDoneRequest
{
    /// <summary>
    /// Must be an AdminRunDto's NextCycleKey.
    /// </summary>
    public string CycleKey { get; set; } = string.Empty;
}

/// <summary>The pay week to set, 1 or 2.</summary>
public sealed class SetPayWeekRequest
{
    public int Week { get; set; } = 1;
}
