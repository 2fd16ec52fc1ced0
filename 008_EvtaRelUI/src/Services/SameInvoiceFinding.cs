namespace EvtaRel.UI.Services;

/// The line a payee's invoice number was already found on.
public sealed record SameInvoiceFinding(int PayeeId, string Reference, string Line)
{
    /// The line, when both the payee and the (trimmed) invoice number are the ones found.
    public string? LineFor(int? payeeId, string? reference)
        => PayeeId == payeeId && Reference == (reference ?? string.Empty).Trim() ? Line : null;

    /// Who raised the claim found, where it is one on the same service period.
    public string? EnteredBy { get; init; }
}
