namespace Raldalio.Core.Funding;

using Raldalio.Core.Enums;

/// <summary>
/// The one place the invoicing screens decide what a figure <em>means</em> — what a run's status,
/// a line's disposition and a funder's match result read as, and when a run may take a funder file
/// or be caught up.
/// </summary>
public static class InvoiceRules
{
    /// <summary>Why a line has no billable hours.</summary>
    public enum ZeroFold
    {
        /// <summary>
        /// None means the reason text belongs to the contract and is not grouped under either fold.
        /// </summary>
        None,
        NoShifts,
        NotBilled,
        Other,
        UnlockedShifts = NotBilled,
        UnpaidShifts = 5,
    }

    /// <summary>
    /// Why a SIL line has no billable hours, classified off the reason words the projection writes.
    /// </summary>
    public static ZeroFold ZeroFoldOf(string? why) => why switch
    {
        null or "" => ZeroFold.Other,
        var w when w.StartsWith("No shifts on this service in these dates", StringComparison.Ordinal) || w.StartsWith("The service authorisation allows no hours here", StringComparison.Ordinal) => ZeroFold.NoShifts,
        var w when w.Contains(" hrs of shifts in these dates ", StringComparison.Ordinal) || w.StartsWith("The shifts in these dates add up to no hours", StringComparison.Ordinal) => ZeroFold.NotBilled,
        // A contract whose dates the invoice does not reach is the contract's to say.
        "No contract covers these dates, so they have no rate." => ZeroFold.None,
        _ => ZeroFold.Other,
    };

    /// <summary>What the three streams are called on screens.</summary>
    public static string Label(InvoiceStream stream) => stream switch
    {
        InvoiceStream.Quavavan => "DSS QUAVAVAN",
        InvoiceStream.Egl => "EGL",
        _ => "DSS SIL",
    };

    /// <summary>The prefix a run's number carries, per stream.</summary>
    public static string Prefix(InvoiceStream stream) => stream switch
    {
        InvoiceStream.Quavavan => "INV",
        InvoiceStream.Egl => "EGL",
        _ => "SIL",
    };

    /// <summary>What this stream's invoice lines are — the drill links a line to.</summary>
    public static string LineNoun(InvoiceStream stream) => stream switch
    {
        InvoiceStream.Sil or InvoiceStream.Egl => "service authorisation",
        _ => "contract",
    };

    /// <summary>Whether SIL's reconciliation shape applies to this stream.</summary>
    public static bool FunderReconciles(InvoiceStream stream) => stream == InvoiceStream.Sil;

    /// <summary>Whether an invoice line may be marked as outside this stream's invoice right now.</summary>
    public static bool MayExclude(InvoiceStream stream, InvoiceRunStatus status) =>
        stream == InvoiceStream.Quavavan && status == InvoiceRunStatus.Generated;

    /// <summary>What a run's stored status reads as <b>now</b>.</summary>
    public static string StatusLabel(InvoiceRunStatus status, InvoiceRunOrigin origin) =>
        origin == InvoiceRunOrigin.Pc3Report
            ? "Report"
            : status switch
            {
                InvoiceRunStatus.Generated => "To be invoiced",
                InvoiceRunStatus.PartiallyReconciled => "Partially reconciled",
                InvoiceRunStatus.Reconciled => "Reconciled",
                _ => "Invoiced",
            };

    /// <summary>The meaning under an amount on a run's strip.</summary>
    public static string StripLine(InvoiceRunStatus status, InvoiceRunOrigin origin) =>
        origin == InvoiceRunOrigin.Pc3Report
            ? "Report only"
            : status == InvoiceRunStatus.Generated
                ? "To be invoiced"
                : "Invoiced to the funder";

    /// <summary>What a line's disposition reads as on a screen showing a run's lines.</summary>
    public static string DispositionLabel(InvoiceLineDisposition disposition) => disposition switch
    {
        InvoiceLineDisposition.OnInvoice => string.Empty,
        InvoiceLineDisposition.NotEligible => "Not eligible",
        InvoiceLineDisposition.Excluded => "Excluded",
        InvoiceLineDisposition.WrittenOff => "Written off",
        InvoiceLineDisposition.PaidFromCredit => "Paid from the credit",
        InvoiceLineDisposition.Settled => "Settled from the credit",
        InvoiceLineDisposition.OverFunding => "Over the funding",
        InvoiceLineDisposition.BankedForTopUp => "Banked for a later invoice",
        _ => "Left out",
    };

    /// <summary>
    /// A line's note for display. A line left out with nothing recorded says so; otherwise the
    /// recorded reason, trimmed, or nothing.
    /// </summary>
    public static string DispositionWhy(InvoiceLineDisposition disposition, string? why)
    {
        // A line left out with nothing recorded gets this fixed note, whatever text it carries.
        if (disposition == InvoiceLineDisposition.LeftOutUnrecorded)
        {
            return "Held off the invoice · no reason, person or date recorded";
        }
        // A note that is null, empty or only whitespace shows as nothing.
        return string.IsNullOrWhiteSpace(why) ? string.Empty : why.Trim();
    }

    /// <summary>How a line's amount reads; a negative amount is a reversal whatever its disposition.</summary>
    public static string AmountNoun(InvoiceLineDisposition disposition, decimal amount)
    {
        // A negative amount is checked before the disposition, so a negative line that was paid
        // from the credit still reads as a reversal.
        if (amount < 0) return "a reversal, not money owed";
        // Every other disposition, including on-invoice lines, reads as not yet claimed.
        return disposition switch
        {
            InvoiceLineDisposition.PaidFromCredit => "paid from the credit",
            InvoiceLineDisposition.Settled => "taken from the credit",
            InvoiceLineDisposition.OverFunding => "not invoiced",
            _ => "not yet claimed",
        };
    }

    /// <summary>
    /// What is said under the amount in the line's own cell: what is keeping the service authorisation open.
    /// </summary>
    public static string DispositionSub(InvoiceLineDisposition disposition) => disposition switch
    {
        InvoiceLineDisposition.Settled => "the service authorisation closes when this run is invoiced",
        InvoiceLineDisposition.OverFunding => "waiting for a transfer or a write-off",
        _ => string.Empty,
    };

    /// <summary>
    /// Whether a line's amount carries the invoiced figure. A run adopted from a report does not.
    /// </summary>
    public static bool CarriesInvoicedFigure(InvoiceRunOrigin origin) => origin != InvoiceRunOrigin.Pc3Report;

    /// <summary>What a line's amount carries off the invoice — what was taken from the credit, where it was paid from one.</summary>
    public static decimal OffInvoice(InvoiceLineDisposition disposition, decimal amount, decimal? takenFromCredit) =>
        disposition == InvoiceLineDisposition.PaidFromCredit && takenFromCredit is { } taken
            ? taken
            : amount;

    /// <summary>Whether an invoiced run raised here may take a funder file.</summary>
    public static bool TakesFunderFile(InvoiceStream stream, InvoiceRunStatus status, InvoiceRunOrigin origin) =>
        stream is InvoiceStream.Quavavan or InvoiceStream.Sil && status != InvoiceRunStatus.Generated
            && origin == InvoiceRunOrigin.Raised;

    /// <summary>
    /// What happens when a DSS SIL report is taken on an invoice: reconciled when every billed line
    /// matched, partially reconciled otherwise.
    /// </summary>
    public static InvoiceRunStatus SilFunderStatus(IEnumerable<InvoiceMatchResult?> billedLines) =>
        billedLines.All(r => r.GetValueOrDefault() == InvoiceMatchResult.Matched)
            ? InvoiceRunStatus.Reconciled
            : InvoiceRunStatus.PartiallyReconciled;

    /// <summary>
    /// Whether a DSS SIL run may be caught up, and what to say instead. Null when it may.
    /// </summary>
    public static string? CatchUpRefusal(
        InvoiceStream stream, InvoiceRunStatus status, InvoiceRunOrigin origin, bool isTopUp, bool isCatchUp) =>
        stream != InvoiceStream.Sil
            ? "Only a DSS SIL invoice can be caught up."
            : status == InvoiceRunStatus.Generated
                ? "Invoice this run before catching it up."
                : origin != InvoiceRunOrigin.Raised
                    ? "A report is not an invoice this app sent, so it cannot be caught up."
                    : isTopUp
                        ? "A top-up cannot be caught up. Catch up the invoice it tops up."
                        : isCatchUp
                            ? "A catch-up cannot be caught up again. Catch up the invoice it catches up." :
                            null;

    /// <summary>
    /// Whether a disposition leaves the line waiting on a decision.
    /// </summary>
    public static bool IsDecision(InvoiceLineDisposition disposition) =>
        disposition is InvoiceLineDisposition.LeftOutUnrecorded or InvoiceLineDisposition.OverFunding
            or InvoiceLineDisposition.BankedForTopUp;

    /// <summary>How a line's match result reads on a screen, and what it means.</summary>
    public static (string Label, string Meaning) MatchLabel(InvoiceMatchResult result) => result switch
    {
        InvoiceMatchResult.Matched => ("Matched", "Paid exactly what was invoiced."),
        InvoiceMatchResult.PaidDifferently => ("Paid differently", "The funder paid a different amount. Anything short of what was invoiced is still owed."),
        InvoiceMatchResult.Rejected => ("Rejected", "The funder paid none of it. Each line says what happens next."),
        _ => ("Not in the file", "Nothing in the ministry statement matches them. They may be on the next one."),
    };

    /// <summary>The reference a run is known by — prefix, year and the stream's counter.</summary>
    public static string Reference(InvoiceStream stream, int year, int sequence) =>
        $"{Prefix(stream)}-{year:0000}-{sequence:0000}";
}
