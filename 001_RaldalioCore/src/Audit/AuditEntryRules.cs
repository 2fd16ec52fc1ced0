using System;

namespace Raldalio.Core.Audit;

/// <summary>
/// Words and witnesses for an entry once it has been read — not the History tab
/// (<see cref="PersonHistoryRules"/>) or the log page (<see cref="AuditLogRules"/>).
/// </summary>
public static class AuditEntryRules
{
    /// <summary>What a viewer with no permission on the changed field's tab is shown in place of its value.</summary>
    public const string QuietValue = "value not shown — read it on the record";

    /// <summary>What takes its place when the changed field is a contact detail the viewer may not open.</summary>
    public const string ContactNotOpen = "value not open to you";

    /// <summary>
    /// Whether the entry records a change that happened, as against one that did not — the
    /// question <see cref="AuditLogRules.InScope"/> turns on.
    /// </summary>
    /// <remarks>
    /// Anything other than <see cref="AuditOutcome.Succeeded"/> is an attempt that changed nothing.
    /// </remarks>
    public static bool IsChange(AuditOutcome outcome) => outcome == AuditOutcome.Succeeded;

    /// <summary>How long ago something was — deliberately blunt, because a log entry matters by whether it happened, when, and how often, not by which second.</summary>
    /// <remarks>
    /// Separated so the wording can be tested without a clock: a test that used the real
    /// time passing would start failing the instant a minute ticked over.
    /// </remarks>
    public static string Ago(TimeSpan elapsed)
    {
        // Each step truncates, so 59.9 minutes reads as "59 minutes ago" and 47 hours reads as
        // "Yesterday".
        if (elapsed.TotalMinutes < 1) return "Just now";
        if (elapsed.TotalMinutes < 60) return $"{Counted((int)elapsed.TotalMinutes, "minute")} ago";
        if (elapsed.TotalHours < 24) return $"{Counted((int)elapsed.TotalHours, "hour")} ago";
        if (elapsed.TotalDays < 2) return "Yesterday";
        // From two days on, the wording is always plural, so it never needs Counted.
        return $"{(int)elapsed.TotalDays} days ago";
    }

    /// <summary>
    /// Only exactly one takes the singular, so 0 would read as "0 minutes".
    /// </summary>
    private static string Counted(int n, string noun) =>
        n == 1 ? "1 " + noun : $"{n} {noun}s";

    /// <summary>
    /// The words shown in place of an entry's value when the viewer may not see it.
    /// </summary>
    public static string WithheldWords(bool contactDetail) =>
        contactDetail ? ContactNotOpen : QuietValue;

    /// <summary>
    /// The outcome an affected-entity relation implies, for an entry that does not record
    /// one: an empty relation is an edit opened and abandoned, anything else a change.
    /// </summary>
    public static AuditOutcome OutcomeOf(string? relatedEntityType) =>
        relatedEntityType == "" ? AuditOutcome.Abandoned : AuditOutcome.Succeeded;

    /// <summary>The outcome beside an entry's time — <c>""</c> for the ordinary case, so calling it unconditionally never pads a row that was a change with nothing on it.</summary>
    public static string WordFor(AuditOutcome outcome) => outcome switch
    {
        AuditOutcome.Failed => "the save failed",
        AuditOutcome.Refused => "not permitted",
        AuditOutcome.Abandoned => "changed nothing",
        _ => "",
    };

    /// <summary>The profile field a changed entity sits on, or the unknown field for an entry written without one.</summary>
    public static ProfileField FieldOf(string? relatedEntityType) =>
        string.IsNullOrEmpty(relatedEntityType) ? ProfileFieldMap.Unknown : ProfileFieldMap.For(relatedEntityType);
}

/// <summary>
/// What a Funding audit category reads as on the person's record.
/// </summary>
public static class FundingAuditWords
{
    /// <param name="category"><c>FundingAuditCategory</c> on the server.</param>
    public static string Label(string category) => category switch
    {
        "ServiceLineCreated" => "Line opened",
        "ServiceLineUpdated" => "Line changed",
        "ServiceLineHeld" => "Line held",
        "ServiceLineResumed" => "Line resumed",
        "DocumentCreated" => "Service authorisation added",
        "DocumentUpdated" => "Service authorisation changed",
        "DocumentDeleted" => "Service authorisation removed",
        "AdminPercentageChanged" => "Admin percentage",
        "RatesChanged" => "Rates changed",
        "ClaimCreated" => "Claim raised",
        "ClaimUpdated" => "Claim corrected",
        "ClaimDeleted" => "Claim removed",
        "ClaimHeld" => "Claim held",
        "ClaimCleared" => "Claim cleared",
        "ClaimReturned" => "Claim returned",
        "FunderCreated" => "Funder added",
        "FunderUpdated" => "Funder changed",
        "FunderDeleted" => "Funder removed",
        "FundersImported" => "Funders imported",
        "PlannedPurchaseAdded" => "Purchase planned",
        "PlannedPurchaseChanged" => "Purchase changed",
        "PaymentSubmitted" => "Payment information submitted",
        "PaymentApproved" => "Payment information approved",
        "PaymentReturned" => "Payment information returned",
        "PaymentSentToFinance" => "Sent to Finance",
        "PaymentGstConfirmed" => "GST confirmed",
        "PaymentDeclinedByFinance" => "Declined by Finance",
        "ClaimConfirmed" => "Claim confirmed for payment",
        "ClaimUnconfirmed" => "Confirmation taken back",
        "ClaimPaymentHeld" => "Claim held before payment",
        "ClaimReleased" => "Claim released",
        "ClaimDenied" => "Claim denied",
        "ClaimCorrected" => "Claim corrected",
        "DirectCreditOpened" => "Direct credit opened",
        "DirectCreditFileMade" => "Bank file made",
        "DirectCreditRun" => "Direct credit run",
        "DirectCreditChanged" => "Direct credit updated",
        "ClaimPaidTwice" => "Paid twice: recover or credit",
        "ServiceExitRaised" => "Exit raised",
        "ServiceExitChanged" => "Exit changed",
        "ServiceExitWithdrawn" => "Exit withdrawn",
        "ServiceExitApproved" => "Exit approved",
        "ServiceExitDeclined" => "Exit declined",
        _ => category,
    };
}
