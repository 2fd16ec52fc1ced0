using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Import;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Services;

/// <summary>
/// One invoice read once, as the import sees it - what the file is, what was read
/// out of it, how it fits the client the form is for, and what is said about it.
/// </summary>
public sealed record ClaimInvoiceRead(
    string FileName, ClaimInvoiceStep Step, ClaimInvoicePdf? Parsed,
    ClaimInvoiceFit? Fit, string? Said, ClaimReadOutcome ReportOutcome)
{
    /// <summary>Whether the file is kept alongside the claim when nothing could be read out of it.</summary>
    public bool KeepsFile => Step is ClaimInvoiceStep.Unopenable or ClaimInvoiceStep.NoText;

    /// <summary>What this invoice fills the form with, when it is to be filled.</summary>
    public ClaimInvoiceSeed? Seed =>
        Step is ClaimInvoiceStep.Fill or ClaimInvoiceStep.Ask && Parsed is { } cip && Fit is { } fit
            ? ClaimInvoiceSeed.Of(cip, fit)
            : null;

    /// <summary>What was read, measured against what a fill needs.</summary>
    public PrefillOutcome Outcome =>
        ClaimPrefillRules.Read(Parsed, Fit, true, false);

    /// <summary>The same read, with whether a payee may be added, and whether it is the client's own record.</summary>
    public PrefillOutcome OutcomeFor(bool mayAddPayee, bool ownRecord = false) =>
        ClaimPrefillRules.Read(Parsed, Fit, mayAddPayee, ownRecord);
}
