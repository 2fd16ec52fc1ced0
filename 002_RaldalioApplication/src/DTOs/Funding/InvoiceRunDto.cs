using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Funding;

public class InvoiceRunDto
{
    public int Id { get; set; }
    public InvoiceStream Stream { get; set; }
    public string StreamLabel { get; set; } = string.Empty;
    public string Reference { get; set; } = string.Empty;
    public string? FunderInvoiceNumber { get; set; }
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }
    public InvoiceRunStatus Status { get; set; }
    public string StatusLabel { get; set; } = string.Empty;
    public InvoiceRunOrigin Origin { get; set; }
    public int LineCount { get; set; }
    public int LeftOutCount { get; set; }
    public decimal SubTotal { get; set; }
    public decimal Gst { get; set; }
    /// <summary>
    /// SubTotal, Gst and Total are separate stored values, not derived from one another here.
    /// </summary>
    public decimal Total { get; set; }
    public DateTime GeneratedAt { get; set; }
    public string? GeneratedByName { get; set; }
    public DateTime? InvoicedAt { get; set; }
    public string? InvoicedByName { get; set; }

    /// <summary>
    /// The category, with its fields — not redundant with Stream.
    /// </summary>
    public bool IsSil { get; set; }
    public bool IsTopUp { get; set; }
    /// <summary>
    /// The re-invoice link pairs ReinvoiceOfRunId with ReinvoiceOfNumber. CatchUpOfRunId pairs with
    /// CatchUpOfNumber in the same way.
    /// </summary>
    public int? ReinvoiceOfRunId { get; set; }
    public string? ReinvoiceOfNumber { get; set; }
    public int? CatchUpOfRunId { get; set; }

    /// <summary>The original invoice this one re-bills.</summary>
    public string? CatchUpOfNumber { get; set; }

    /// <summary>
    /// Can a snap re-bill run off this one. The screen branches on this, not on
    /// a literal number.
    /// </summary>
    public bool CanCatchUp { get; set; }

    /// <summary>
    /// Can this run be taken to the funder's structured file.
    /// </summary>
    public bool TakesFunderFile { get; set; }
}

public class InvoiceFunderSummaryDto
{
    public string? FileName { get; set; }
    public DateTime LoadedAt { get; set; }
    public string? LoadedByName { get; set; }
    public int Paid { get; set; }
    public decimal PaidAmount { get; set; }
    public int Rejected { get; set; }
    public decimal RejectedAmount { get; set; }
    public int NotInFile { get; set; }
    public int PaidDifferently { get; set; }
    public decimal PaidDifferentlyAmount { get; set; }

    /// <summary>
    /// PaidDifferentlyAmount and this are different sums over the same PaidDifferently lines.
    /// </summary>
    public decimal PaidDifferentlyPaid { get; set; }
    /// <summary>
    /// Counts lines still needing a decision after the file was matched.
    /// </summary>
    public int ToDecide { get; set; }
}

public class InvoiceRunDetailDto
{
    public InvoiceRunDto Run { get; set; } = new();
    public List<InvoiceLineDto> Lines { get; set; } = new();
    public List<InvoiceLineDto> LeftOut { get; set; } = new();
    public decimal BilledTotal { get; set; }
    public decimal LeftOutTotal { get; set; }
    /// <summary>
    /// Null until a funder file has been loaded against the run.
    /// </summary>
    public InvoiceFunderSummaryDto? Funder { get; set; }
    public List<InvoiceAlertDto> Alerts { get; set; } = new();
    public List<InvoiceMatchGroupDto> Reconciliation { get; set; } = new();

    /// <summary>
    /// The next re-invoice number. Null ⇒ no replacement yet.
    /// </summary>
    public string? NextReinvoiceNumber { get; set; }

    /// <summary>
    /// Starts empty, never null.
    /// </summary>
    public List<string> Reinvoices { get; set; } = new();
}
