namespace Raldalio.Core.Enums;

/// <summary>
/// What the invoice-reconciliation matcher found for one invoice on one payment file. Only
/// <see cref="PaidDifferently"/> creates a follow-up alert to work.
/// </summary>
public enum InvoiceMatchResult
{
    /// <summary>
    /// Settled in full. The structured case: the claim ran free and the provider originated
    /// the payment instruction against this invoice's own ID, which takes precedence over
    /// either description code.
    /// </summary>
    Matched = 1,

    /// <summary>
    /// A payment arrived against the right ParticipantKey, on a free claim, but for the wrong
    /// amount. The reconciliation-exception case: one alert, never a blocker, and the invoice
    /// stays open until it is resolved.
    /// </summary>
    PaidDifferently = 2,

    /// <summary>
    /// Nothing in the file at all. Deliberately not an alert: it is the quiet backstop for
    /// payments that genuinely never happened, and alerting would flood the queue.
    /// </summary>
    NotInFile = 3,

    /// <summary>
    /// The file recorded the payment as returned or not cleared. Never treated as paid, and
    /// it marks only the one invoice that could be matched, so a run of zeros never appears.
    /// </summary>
    Rejected = 4,
    Paid = Matched,
    Part = PaidDifferently,
    InFile = Matched,
    PaidDifferent = PaidDifferently,
}
