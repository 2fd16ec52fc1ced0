using Raldalio.Core.Enums;

namespace Raldalio.Core.Funding;

/// <summary>
/// The pure decisions the service-claim form makes while you type.
/// </summary>
public static class ClaimRules
{
    /// <summary>
    /// Three twenty-thirds to full decimal precision: the GST share of a 15%-inclusive figure.
    /// Rounding it earlier would shift cents on large amounts.
    /// </summary>
    public const decimal GstFraction = 0.1304347826086956521739130435m;

    /// <summary>
    /// Periods ending more than this many days ahead are held as Future rather than Pending.
    /// </summary>
    public const int FutureDays = 7;

    public const string ChangeLockedRefusal =
        "This claim is locked. Only the person who added it can change it, and only until it has been reviewed.";

    public const string IrdHalfChangeRefusal =
        "The IRD half of a split claim is corrected with the contractor's claim, not on its own.";


    public const string DeleteReasonRequired =
        "Say why this claim is being deleted. The reason is kept with the History entry.";

    /// <summary>
    /// Why a claim cannot be deleted, when one holds the key.
    /// </summary>
    public const string DeleteNotYoursRefusal =
        "Only the person who added this claim, while it is Pending, Future or held for review, or someone who can manage claims can delete it.";
    public const string DeleteSettledRefusal =
        "Only an administrator can delete a claim that is further along than Pending, Future or held for review. Credit it instead where the payee was overpaid.";
    public const string DeleteInRunRefusal =
        "A claim in a direct credit cannot be deleted. Take it out of the direct credit first.";

    /// <summary>
    /// How many days may pass between the end of a support period and entering it.
    /// </summary>
    public const int ClaimableAfterDays = 7;

    public const string PayInAdvanceNeedsNote =
        "Enter a note if payment has been requested in advance. The claim cannot be added without one.";

    public const string NotYetClaimable = "You are not able to add claims into this period yet.";

    /// <summary>
    /// The most recent claim period returned when at least one ended within the last two weeks.
    /// </summary>
    public const int RecentlyEndedDays = 14;

    /// <summary>
    /// The reason given when a claim is refused for want of its invoice.
    /// </summary>
    public const string NoInvoiceRefusal =
        "Attach the invoice or receipt before adding this claim — a claim is paid against the document it is for.";

    /// <summary>
    /// The reason given when removing a file would leave a claim without one.
    /// </summary>
    public const string LastFileRefusal =
        "A claim keeps its invoice or receipt. Attach the replacement before removing the last file on it.";

    /// <summary>
    /// The opening-request scope a claim is reopened by: <c>view:claim:&lt;id&gt;</c>.
    /// </summary>
    public const string OpenScope = "view:claim:";

    /// <summary>
    /// Whether a claim's cost is the provider's own.
    /// </summary>
    /// <remarks>
    /// Administration and Set Up Fee are lines on the Guidelines tab; Accrual is paid in order to
    /// be repaid. All three are provider sustainability, and a form or a list that reads the cost
    /// off an NDIS support's price while one is chosen draws a support in a provider-costs claim.
    /// </remarks>
    public static bool IsProviderPurpose(FundingPurpose purpose) =>
        purpose is FundingPurpose.Administration or FundingPurpose.SetupFee or FundingPurpose.Accrual;

    /// <summary>
    /// The Goods and Services Tax the payee owes, out of a figure that includes it.
    /// </summary>
    /// <remarks>
    /// Three twenty-thirds of the amount — the tax inside a figure that includes 15% GST — rounded
    /// to cents once, so the invoices, the journal batches and the claim all say the same figure.
    /// </remarks>
    public static decimal Gst(decimal invoiced, bool payeeGstRegistered) =>
        payeeGstRegistered ? Math.Round(invoiced * GstFraction, 2, MidpointRounding.AwayFromZero) : 0m;

    /// The invoiced figure with the tax taken off it — what lands against an NDIS support. 
    public static decimal ExcludingGst(decimal invoiced, bool payeeGstRegistered) =>
        Math.Round(invoiced - Gst(invoiced, payeeGstRegistered), 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Whether a claim's GST is claimed back by writing two journal lines rather than one.
    /// </summary>
    /// <remarks>
    /// Written only when the tax is collectible AND sits on the provider's own document. An
    /// invoice the contractor collects itself never takes the tax on ours, so there is nothing to
    /// claim back and the cost line keeps the whole figure.
    /// </remarks>
    public static bool SplitsGst(bool payeeGstRegistered, InvoiceAddressedTo addressedTo) =>
        payeeGstRegistered && addressedTo is InvoiceAddressedTo.Provider or InvoiceAddressedTo.Provider;

    /// <summary>
    /// What a newly recorded claim's status should be, before any reviewer has seen it.
    /// </summary>
    public static ServiceClaimStatus DeriveStatus(DateTime periodEnd, bool payInAdvance, decimal invoiced, DateTime today)
    {
        // Compared by date only, so the time of day never moves a claim across the line. With
        // today 1 March, an end of 8 March is Pending, 9 March is Future.
        if (periodEnd.Date > today.Date.AddDays(FutureDays))
            return payInAdvance ? ServiceClaimStatus.PayInAdvance : ServiceClaimStatus.Future;

        // A negative invoiced amount is a credit note; zero counts as Pending.
        return invoiced < 0 ? ServiceClaimStatus.Credit : ServiceClaimStatus.Pending;
    }

    /// A credit-note claim, whatever it was called when it was recorded. 
    public static bool IsCredit(
        decimal invoiced, ServiceClaimStatus status, ServiceClaimStatus? statusBeforeReview = null) =>
        invoiced < 0 || status == ServiceClaimStatus.Credit
        || statusBeforeReview == ServiceClaimStatus.Credit;

    /// <summary>
    /// Whether the end of its support period is far enough away that paying the contractor
    /// before it begins can be requested.
    /// Offered only on a new claim — once a payment is in place, deferring is not changed from
    /// within the claim. The same judgement is made again in the database when the claim is
    /// saved; this decides whether the control is drawn, so a member is never offered a way
    /// that gate refuses.
    /// </summary>
    public static bool OffersPayInAdvance(DateTime periodEnd, DateTime today) =>
        periodEnd.Date > today.Date.AddDays(FutureDays);

    /// <summary>
    /// Whether a claim held back for a future period has reached the end of that period.
    /// </summary>
    public static bool HasComeDue(ServiceClaimStatus status, DateTime periodEnd, DateTime today) =>
        status is ServiceClaimStatus.Future or ServiceClaimStatus.PayInAdvance
        && periodEnd.Date < today.Date;

    /// A claim that was entered but cannot be paid or cancelled through the normal path. 
    public static bool IsReadOnly(ServiceClaimStatus status) =>
        status is ServiceClaimStatus.Processing or ServiceClaimStatus.Paid
            or ServiceClaimStatus.Refunded;

    /// <summary>
    /// Statuses in which a correction would not touch anything already paid out.
    /// </summary>
    /// <remarks>
    /// A claim the reviewer has held or returned is by definition not paid out.
    /// </remarks>
    public static bool IsUnsettled(
        ServiceClaimStatus status, ClaimReviewStatus review = ClaimReviewStatus.None) =>
        status == ServiceClaimStatus.Pending || status == ServiceClaimStatus.Future
        // On Hold is ordinarily an hour check; sent for review it is a person's decision,
        // unsettled for every question this class answers about it.
        || (status == ServiceClaimStatus.OnHold && HeldForReview(review));

    /// A claim an administrator has sent back or is holding for review. 
    public static bool HeldForReview(ClaimReviewStatus review) =>
        review is ClaimReviewStatus.PendingReview or ClaimReviewStatus.Returned;

    /// <summary>
    /// Whether a claim can be deleted outright.
    /// </summary>
    /// <remarks>
    /// Deleting is for correcting a record that was drafted — in error, from something that
    /// turned out to be a duplicate, because it belonged to another client and is more
    /// readily drafted again. It is not for withdrawing a claim that was in good faith.
    /// </remarks>
    public static bool CanDelete(
        ServiceClaimStatus status, bool isAdministrator, bool holdsDeleteKey, bool addedIt,
        ClaimReviewStatus review = ClaimReviewStatus.None) =>
        status != ServiceClaimStatus.Processing &&
        (isAdministrator ||
            (holdsDeleteKey && IsUnsettled(status, review)) ||
            (addedIt && IsUnsettled(status, review)));

    /// <summary>
    /// Whether the person who added a claim may still change it.
    /// </summary>
    /// <remarks>
    /// This is the same test the claims list's Edit button uses, gathered here so the form, the
    /// list and the lock notice on the claim's own page cannot disagree about who may open a
    /// claim.
    /// </remarks>
    public static bool SubmitterMayChange(
        bool addedIt, ServiceClaimStatus status, ClaimReviewStatus review) =>
        addedIt
        && (review is ClaimReviewStatus.None or ClaimReviewStatus.Returned)
        && (IsUnsettled(status, review) || status == ServiceClaimStatus.PayInAdvance);

    /// <summary>
    /// Whether this person may correct a claim at all — the single test the view, the edit form,
    /// the delete button and the delete itself each ask, so they cannot disagree.
    /// </summary>
    public static bool MayChange(
        bool irdHalf, ServiceClaimStatus status, ClaimReviewStatus review,
        bool recordsClaims, bool entersClaims, bool addedIt) =>
        !irdHalf
        && !IsReadOnly(status)
        && (recordsClaims || (entersClaims && SubmitterMayChange(addedIt, status, review)));

    /// A claim that already reached payment may not simply disappear.
    public static bool DeleteNeedsReason(
        ServiceClaimStatus status, ClaimReviewStatus review = ClaimReviewStatus.None) =>
        !IsUnsettled(status, review);

    /// <summary>
    /// Claims open seven days after the authorisation starts: a start of 1 March is claimable from
    /// 8 March.
    /// </summary>
    public static bool PeriodIsClaimable(DateTime authorisationStart, DateTime today) =>
        authorisationStart.Date.AddDays(ClaimableAfterDays) <= today.Date;

    /// <summary>
    /// Ended before today and no more than fourteen days ago: an end of 1 March is recent from 2 to
    /// 15 March.
    /// </summary>
    public static bool EndedRecently(DateTime authorisationEnd, DateTime today) =>
        authorisationEnd.Date < today.Date && authorisationEnd.Date.AddDays(RecentlyEndedDays) >= today.Date;

    /// <summary>
    /// Whether a support period ended so long ago that its claims are left to staff who record claims.
    /// </summary>
    /// <remarks>
    /// Past the two weeks a contractor who may only enter claims is told the page is not for
    /// them — the same records their manager sees in the claims list.
    /// </remarks>
    public static bool EndedLongAgo(DateTime authorisationEnd, DateTime today) =>
        authorisationEnd.Date.AddDays(RecentlyEndedDays) < today.Date;

    /// <summary>
    /// Why a contractor who may only enter claims is turned away from a support period that ended.
    /// </summary>
    /// <remarks>
    /// Past the two weeks a claim for that period is the office's to add. <c>null</c> when
    /// someone who records claims may enter the late one.
    /// </remarks>
    public static string? SettledPeriodRefusal(DateTime authorisationEnd, DateTime today, bool recordsClaims)
    {
        // Someone who records claims is never refused here; for anyone else the period must be
        // more than fourteen days past.
        if (recordsClaims || !EndedLongAgo(authorisationEnd, today)) return null;
        return $"This service authorisation ended {authorisationEnd.ToString("d MMM yyyy", NzCulture.Nz)}, more than two weeks ago. A claim for a period that ended that long ago is added by staff who record claims.";
    }

    /// <summary>
    /// Why a claim starting after a support ended is turned away — the office's, from the client's
    /// page as from their own; <c>null</c> when the support's cutoff is no matter of dates here.
    /// </summary>
    public static string? AfterDocumentEnd(
        bool stopsAtEnd, string service, DateTime authorisationEnd, DateTime today,
        bool ownRecord = false)
    {
        // An authorisation ending today still takes claims; only a past end is refused, and only
        // for supports that stop at their end.
        if (!stopsAtEnd || authorisationEnd.Date >= today.Date) return null;
        return $"This service authorisation ended {authorisationEnd.ToString("ddd d MMM yyyy", NzCulture.Nz)}, and {service} takes no new claim once it has ended. "
            + (ownRecord
                ? "Record it on your current service authorisation."
                : "Record it on the client's current service authorisation.");
    }

    /// <summary>
    /// Whether claiming this much from the remainder would draw it below zero.
    /// </summary>
    /// <remarks>
    /// The office may press on with a figure the plan cannot meet — the renewed plan is on its way
    /// and the readiness check will say so. A contractor who enters claims acts under the plan in
    /// hand, which they cannot know has been renewed, so for them it is refused outright.
    /// </remarks>
    public static bool Exceeds(decimal excludingGst, decimal left) => excludingGst > left;

    /// <summary>
    /// The one set of file types a claim's supporting files may be, in the order they are offered
    /// and offered back.
    /// </summary>
    /// <remarks>
    /// One list, agreed between the guard <see cref="IsAllowedFile"/> enforces, the two choosers'
    /// filters and the <c>accept</c> they send.
    /// </remarks>
    public static readonly IReadOnlyList<string> FileTypes =
        [".jpg", ".jpeg", ".png", ".bmp", ".pdf", ".docx", ".odt", ".xlsx", ".xlsm", ".xlsb", ".xls", ".xlm"];

    /// <summary>The media types each extension arrives with — what the file may declare
    /// for the extension it carries.</summary>
    public static readonly IReadOnlyDictionary<string, string[]> FileMediaTypes =
        new Dictionary<string, string[]>
        {
            [".jpg"] = ["image/jpeg"], [".jpeg"] = ["image/jpeg"], [".png"] = ["image/png"],
            [".bmp"] = ["image/bmp", "image/x-ms-bmp"], [".pdf"] = ["application/pdf"],
            [".docx"] = ["application/vnd.openxmlformats-officedocument.wordprocessingml.document"],
            [".odt"] = ["application/vnd.oasis.opendocument.text"],
            [".xlsx"] = ["application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"],
            [".xlsm"] = ["application/vnd.ms-excel.sheet.macroEnabled.12"],
            [".xlsb"] = ["application/vnd.ms-excel.sheet.binary.macroEnabled.12"],
            [".xls"] = ["application/vnd.ms-excel"], [".xlm"] = ["application/vnd.ms-excel"]
        };

    /// <summary>
    /// Whether an uploaded file is one a claim may be posted with.
    /// </summary>
    public static bool IsAllowedFile(string fileName) =>
        FileTypes.Contains(Path.GetExtension(fileName).ToLowerInvariant());

    /// <summary>
    /// What to call a claim: its invoice number when it carries one, otherwise its id.
    /// Invoice numbers are scoped per payee by an index, so this is only readable alongside
    /// <see cref="Address"/>, which names the client the claim belongs to.
    /// </summary>
    public static string Name(string? invoiceNumber, int claimId) =>
        string.IsNullOrWhiteSpace(invoiceNumber) ? "Claim " + IdWord(claimId) : invoiceNumber.Trim();

    /// <summary>
    /// Where a bare claim name can be read: the client's page, under its Funding tab, open at the
    /// claim.
    /// </summary>
    public static string Address(int clientId, int claimId) =>
        $"/people/{clientId}?tab=funding&open={OpenScope}{claimId}";

    /// <summary>
    /// The claim an opening request named, when it named one.
    /// </summary>
    public static int? AddressedClaim(string? open) =>
        open?.StartsWith(OpenScope, StringComparison.Ordinal) == true
        && int.TryParse(open.AsSpan(OpenScope.Length),
            System.Globalization.NumberStyles.None,
            System.Globalization.CultureInfo.InvariantCulture, out var id) && id > 0
            ? id
            : null;

    /// <summary>
    /// Just the number — for somewhere the client is already implied and the link is being added
    /// separately (a page heading, with the card and the window title beside it).
    /// </summary>
    public static string NumberOrId(string? invoiceNumber, int claimId) =>
        string.IsNullOrWhiteSpace(invoiceNumber) ? IdWord(claimId) : invoiceNumber.Trim();

    /// <summary>
    /// "#34", present in the claim's own language: an administrator sees the same record keyed
    /// <c>34</c>, and the word does not say which one is meant.
    /// </summary>
    private static string IdWord(int claimId) =>
        $"#{claimId.ToString(System.Globalization.CultureInfo.InvariantCulture)}";
}
