namespace Raldalio.Core.Funding;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Raldalio.Core.Entities.Tenant.Services;
using Raldalio.Core.Enums;

/// <summary>
/// Which claims may be put onto a different authorisation, and why the ones that may not be
/// have to be corrected a different way.
///
/// A claim is made on one service's funding. Moving the claim moves the <b>budget</b> with it,
/// so a claim that has been paid, invoiced or put in a direct credit is corrected with an
/// adjustment instead.
/// </summary>
public static class ClaimCorrectionRules
{
    /// <summary>
    /// "16 May 2025", as people read it. Pinned to New Zealand, like every date on screen:
    /// an engine running anywhere must not render the same date as something else.
    /// </summary>
    private static readonly CultureInfo Nz = NzCulture.Nz;

    /// <summary>
    /// Whether the Ministry has paid this claim: its status says so, or it carries a date
    /// paid.
    /// </summary>
    public static bool IsPaid(ServiceClaim claim) =>
        claim.Status == ServiceClaimStatus.Paid
        || claim.DatePaid.Year > 1900;

    /// <summary>
    /// Why these claims cannot be moved, or null when they can.
    /// They are about money and about claim types, so they are
    /// enforced in the engine, not in a screen someone could have left out.
    /// </summary>
    public static string? MoveRefusal(ServiceClaim claim)
    {
        // An administration or accrual draw belongs to the service authorisation it was
        // taken from.
        if (claim.AdministrationFee
            || claim.FundingPurpose is FundingPurpose.Administration or FundingPurpose.Accrual)
        {
            // Checked first, so an administration or accrual claim gets this reason even when it
            // has also been paid or invoiced.
            return "An administration or accrual draw belongs to the service authorisation it"
                + " was taken from, so it is not moved on its own.";
        }

        // The IRD part moves with the claim it belongs to, never alone.
        if (claim.IRDClaim)
        {
            return "This is the IRD part of a split claim. Move the claim it belongs to, and"
                + " this part moves with it.";
        }

        // A denied claim charged nothing against the budget, so there is nothing to put back.
        if (claim.Status == ServiceClaimStatus.Denied)
        {
            return "A denied claim charges nothing, so there is nothing to move.";
        }

        // Credits and refunds are refused before the paid test, so their reason is never the
        // adjustment one.
        if (claim.Status is ServiceClaimStatus.Credit or ServiceClaimStatus.Refunded)
        {
            return "A credit or a refund stays with the claim it was raised against.";
        }

        // Tested before DirectCreditId, because this is the reason that means something a
        // person can act on, where "in a direct credit" is not.
        if (IsPaid(claim))
        {
            return "This claim has been paid, so it is not moved. Correct it with an"
                + " adjustment, which keeps the payment where it was made.";
        }

        // Reached only by unpaid claims, since paid ones have already returned above.
        if (claim.DirectCreditId != null)
        {
            return "This claim is in a direct credit. Take it out of the direct credit to"
                + " move it, or correct it with an adjustment once it is paid.";
        }

        // Neither a claim on an invoice run nor one already invoiced has any business moving.
        if (claim.InvoiceStatus != ClaimInvoiceStatus.NotInvoiced || claim.InvoiceRunId != null)
        {
            return "A funder has been invoiced for this claim, so it stays on the service that"
                + " was invoiced. Once it is paid, correct it with an adjustment.";
        }

        return null;
    }

    /// <summary>
    /// Whether a claim has been paid and is therefore corrected with an adjustment instead
    /// of by moving it.
    ///
    /// A credit or a refund nets against the claim it was raised for, and an administration
    /// fee or IRD part is corrected through the claim it belongs to, so none of those is
    /// corrected in its own name.
    /// </summary>
    public static bool CorrectedByAdjustment(ServiceClaim claim) =>
        !claim.AdministrationFee
        && !claim.IRDClaim
        && claim.Status
            is not ServiceClaimStatus.Denied
                and not ServiceClaimStatus.Credit
                and not ServiceClaimStatus.Refunded
        && IsPaid(claim);

    /// <summary>
    /// Whether a service document may take this claim — checked against the service's own dates
    /// and its own remaining budget, because a claim is an expense against both.
    /// </summary>
    public static string? MoveTargetRefusal(
        ServiceClaim claim, int clientId, FundedAuthorisation target, decimal amount)
    {
        if (target.ServiceDocumentId == claim.ServiceDocumentId)
        {
            return "The claim is already on that service authorisation.";
        }

        if (target.ClientId != clientId)
        {
            return "A claim moves only between one client's own services. A claim made against"
                + " the wrong client is corrected with an adjustment.";
        }

        // A ClaimStartDate in or before 1900 is treated as unset, and the claim's Date stands in
        // for it; the time of day is dropped before comparing.
        var start = (claim.ClaimStartDate.Year > 1900 ? claim.ClaimStartDate : claim.Date).Date;
        // Both ends are inclusive: a claim starting on the target's EndDate is accepted.
        if (start < target.StartDate.Date || start > target.EndDate.Date)
        {
            // Said in the sentence, not only in the heading.
            return $"{target.ServiceName} {Range(target)} does not cover the claim, which"
                + $" starts {start.ToString("d MMM yyyy", Nz)}.";
        }

        // Only the amount passed in is compared with Remaining, and only the start date with the
        // range; equal to Remaining is allowed.
        if (amount > target.Remaining)
        {
            return $"{target.ServiceName} {Range(target)} has"
                + $" {target.Remaining.ToString("C2", Nz)} left, so this claim of"
                + $" {amount.ToString("C2", Nz)} cannot move into it.";
        }

        return null;
    }

    /// <summary>
    /// One authorisation's dates, the way everything here says them.
    /// </summary>
    private static string Range(FundedAuthorisation a) =>
        a.StartDate.ToString("d MMM yyyy", Nz)
        + " to "
        + a.EndDate.ToString("d MMM yyyy", Nz);

    /// <summary>
    /// The claims that move with <paramref name="claim"/>: on the same service document and
    /// period, the IRD parts with the same direct credit and the same status, and for a wage
    /// reimbursement the accrual draw of the same day.
    /// </summary>
    public static List<ServiceClaim> MovesWith(ServiceClaim claim, IEnumerable<ServiceClaim> onDocument) =>
        onDocument.Where(c =>
            c.Id != claim.Id
            && c.ServiceDocumentId == claim.ServiceDocumentId
            && c.ClaimStartDate.Date == claim.ClaimStartDate.Date
            && c.ClaimEndDate.Date == claim.ClaimEndDate.Date
            && ((c.IRDClaim
                 && c.DirectCreditId == claim.DirectCreditId
                 && c.Status == claim.Status)

                // A wage reimbursement is made towards its day's accrual draw.
                || (claim.FundingPurpose == FundingPurpose.WageReimbursement
                    && c.FundingPurpose == FundingPurpose.Accrual
                    && c.Date.Date == claim.Date.Date)))
            .ToList();

    /// <summary>
    /// Whether <paramref name="claim"/> may be the adjustment corrected by
    /// <paramref name="receivingDocumentId"/> — checked on the <b>target</b>, because a
    /// granted adjustment already carries its target, so checking the adjustment's own
    /// document could never refuse anything.
    /// </summary>
    public static string? AdjustmentClaimRefusal(
        ServiceClaim claim, int receivingDocumentId, decimal amount, decimal alreadyCorrected)
    {
        if (claim.ServiceDocumentId != receivingDocumentId)
        {
            return "The claim is not on the service authorisation the money goes back into.";
        }

        // Checked first: a claim that may still be moved is moved, not adjusted around.
        if (MoveRefusal(claim) == null)
        {
            return "This claim has not been paid, so move it to the right service instead of"
                + " adjusting around it.";
        }

        if (!CorrectedByAdjustment(claim))
        {
            // Here the claim cannot be moved and is not corrected by adjustment, so the move
            // reason is the nearest explanation; it is never null at this point.
            return MoveRefusal(claim);
        }

        // Example: a budget amount of $100 with $60 already corrected leaves $40, so $50 is
        // refused and $40 is allowed.
        var left = claim.BudgetAmount - alreadyCorrected;
        if (amount > left)
        {
            // Over-corrected claims (left below zero) get the same "in full" message as exactly
            // spent ones.
            return left <= 0
                ? "This claim has already been corrected in full."
                : $"Only {left.ToString("C2", Nz)} of this claim is left to correct.";
        }

        return null;
    }
}
