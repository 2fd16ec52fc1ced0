using Raldalio.Application.DTOs.Management;

namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>A crash report held on hand until it is sent.</summary>
/// <param name="Reference">The reference the report goes by.</param>
/// <param name="Request">The report exactly as it was sent, or
/// would be again.</param>
/// <param name="AccountId">Who sent it — null for a report from the
/// login screen.</param>
/// <param name="TenantId">The company it was sent for.</param>
/// <param name="HeldSinceUtc">When the report was first held.</param>
/// <param name="Failure">Why it was not sent — null when there is no
/// failure to tell.</param>
/// <param name="Faults">Failed attempts so far, towards giving
/// up.</param>
/// <param name="MarkedLate">The report is still unsent past the time
/// it was expected to go.</param>
/// <param name="Sending">A send is in flight on this report.</param>
/// <param name="MayBeStored">An attempt failed in a way that does
/// not say the report is gone — running it again could file the
/// same one twice.</param>
public sealed record KeptReport(
    string Reference,
    SubmitCrashReportRequest Request,
    Guid? AccountId,
    Guid? TenantId,
    DateTime HeldSinceUtc,
    string Failure,
    int Faults,
    bool MarkedLate,
    bool Sending,
    bool MayBeStored = false);
