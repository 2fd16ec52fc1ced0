using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Funding;
using Raldalio.Client.Modules;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using Raldalio.Core.Modules;
using Raldalio.Core.People;

namespace Raldalio.Client.Profile;

/// <summary>
///     The decisions behind the client-profile Funding pane.
/// </summary>
/// <remarks>
///     It holds no state and runs no query; the pane reads its data and calls in.
/// </remarks>
public static class ClientFundingRules
{
    /// <summary>
    ///     The caption the accrual reading offers beside the ledger.
    /// </summary>
    public const string TransferAccrual = "Transfer accrual";

    /// <summary>
    ///     The reading under which <see cref="TransferAccrual" /> is offered.
    /// </summary>
    private const string AccrualReading = "accrual";

    /// <summary>
    ///     Circumference of the spend ring's progress arc — <c>r</c> is 54, so
    ///     <c>2π × 54</c>, which is what <c>stroke-dasharray</c> is measured against.
    /// </summary>
    public const double RingCircumference = 339.29200658769764;

    /// <summary>
    ///     Whether the pane shows claims at all.
    /// </summary>
    /// <remarks>
    ///     Either claim permission shows it.
    /// </remarks>
    public static bool ReadsClaims(bool isAdministrator, Func<string, bool> holds, ModuleSet? modules = null, ModuleLookups? owners = null)
    {
        // With no module set given, every module counts as switched on, so the permissions alone
        // decide.
        var set = modules ?? ModuleSet.Everything;
        return ModuleSurfaces.May(isAdministrator, holds, set, "SERVICE_CLAIMS_VIEW_ALL", owners)
               || ModuleSurfaces.May(isAdministrator, holds, set, "SERVICE_CLAIMS_VIEW_OWN", owners);
    }

    /// <summary>
    ///     Whether the pane shows the funding ledger.
    /// </summary>
    /// <remarks>
    ///     True for anyone who may view or manage funding, and for the person whose own
    ///     record it is — <see cref="IsOwnFundingRecord" /> — where the funding view is
    ///     switched on.
    ///     <paramref name="modules" /> defaults to everything switched on and
    ///     <paramref name="owners" /> is null.
    /// </remarks>
    public static bool ReadsLedger(bool isAdministrator, bool isOwnRecord, Func<string, bool> holds, ModuleSet? modules = null, ModuleLookups? owners = null)
    {
        var set = modules ?? ModuleSet.Everything;
        // The own-record path needs no permission at all, only the funding-view key switched on.
        // The && here binds before the ||.
        return ModuleSurfaces.May(isAdministrator, holds, set, "SERVICES_FUNDING_VIEW", owners)
               || ModuleSurfaces.May(isAdministrator, holds, set, "SERVICES_FUNDING_MANAGE", owners)
               || isOwnRecord && ModuleSurfaces.KeyOn("SERVICES_FUNDING_VIEW", set, owners);
    }

    /// <summary>
    ///     Whether the caller is reading their own funding record.
    /// </summary>
    public static bool IsOwnFundingRecord(int viewerUserId, uint? loginTicks, int clientId) =>
        viewerUserId == clientId && ClientLoginRules.ReadsOwnFunding(loginTicks);

    /// <summary>
    ///     The balance before <paramref name="changing" /> is replaced, starting from
    ///     <paramref name="left" />.
    /// </summary>
    /// <remarks>
    ///     A claim being edited that draws the funding down is already off the balance, so
    ///     its amount is added back; any other claim leaves the balance as it is.
    /// </remarks>
    public static decimal LeftFor(decimal left, ServiceClaimListDto? changing) =>
        changing is { DrawsDownFunding: true } line ? left + line.AmountExcludingGst : left;

    /// <summary>
    ///     The money's destination, stated to the person entering the claim.
    /// </summary>
    /// <remarks>
    ///     <paramref name="ownRecord" /> chooses the form — second person where the
    ///     viewer is the client, "the client" otherwise.
    /// </remarks>
    public static string WhereTheMoneyGoes(PaymentArrangementDto? payee, bool ownRecord = false)
    {
        if (payee is null) return null!;
        // The provider check comes first, so a provider payee gets the provider wording whatever
        // its self-reimbursement or paid-directly settings say.
        if (payee.IsProvider)
            return ownRecord
                ? "This is the provider. The amount comes off your funding and nothing is paid into your account."
                : "This is the provider. The amount comes off the client's funding and nothing is paid into the client's account.";
        if (payee.IsSelfReimbursement)
            return ownRecord
                ? "The money goes into your own bank account, to pay you back for what you paid."
                : "The money goes into the client's own bank account, to pay them back for what they paid.";
        // PayDirect is only consulted for a payee that is neither the provider nor
        // self-reimbursement.
        if (!payee.PayDirect)
            return ownRecord
                ? $"You pay {payee.Name} first, so the money goes into your own bank account to pay you back."
                : $"The client pays {payee.Name} first, so the money goes into the client's own bank account to pay them back.";
        return ownRecord
            ? $"The money goes straight into {payee.Name}'s bank account. You do not pay first."
            : $"The money goes straight into {payee.Name}'s bank account. The client does not pay first.";
    }

    /// <summary>How a payee's "paid directly" setting reads.</summary>
    public static string PaidDirectRead(bool payDirect, bool ownRecord)
    {
        if (payDirect) return "Yes";
        return ownRecord
            ? "No, you pay first and are paid back"
            : "No, the client pays first and is paid back";
    }

    /// <summary>The hint beside the "paid directly" setting.</summary>
    public static string PaidDirectHint(bool ownRecord) =>
        ownRecord
            ? "No means you pay first and every claim needs proof of payment."
            : "No means the client pays first and every claim needs proof of payment.";

    /// <summary>The note asking for proof of payment on a claim that pays the client back.</summary>
    public static string ProofOfPaymentNote(bool ownRecord) =>
        ownRecord
            ? "You have paid this already, so the claim pays you back. Attach a copy of the bank transaction showing your name and the payment, or a receipt showing it was paid."
            : "The client has paid this already, so the claim pays them back. Attach a copy of the bank transaction showing the client's name and the payment, or a receipt showing it was paid.";

    /// <summary>The message shown where no payee is recorded, so no claim could be paid.</summary>
    public static string NoPayees(bool ownRecord, bool mayAdd, string howToAdd) =>
        (ownRecord ? "You have" : "This client has")
        + " no payment information recorded, so there is nobody a claim could be paid to. "
        + (mayAdd
            ? howToAdd
            : ownRecord
                ? "Ask your service manager to add the person or business being paid."
                : "Ask your manager to add a payee.");

    /// <summary>
    ///     The ledger's primary caption for <paramref name="pane" />.
    /// </summary>
    /// <returns>
    ///     null where adding is not on offer.
    /// </returns>
    public static string? BandPrimary(string pane, string reading, bool allowsClaims,
        bool mayAddClaims = false, bool mayManageFunding = false,
        bool mayManageDeposits = false, bool mayAddPaymentInformation = false,
        bool mayChangePlannedPurchases = false) =>
        pane switch
        {
            "ledger" => reading == "ledger" && allowsClaims && mayAddClaims ? "Add claim" : null,
            "payments" => mayAddPaymentInformation || mayManageFunding ? "Add payment information" : null,
            "planned" => mayChangePlannedPurchases ? "Add planned purchase" : null,
            "deposits" => mayManageDeposits ? "Record a deposit" : null,
            _ => null,
        };

    /// <summary>
    ///     The identifier the primary caption's click returns for <paramref name="pane" /> —
    ///     <c>addclaim:{document}</c>, <c>addpayment</c>, <c>addplanned:{line}</c>,
    ///     <c>adddeposit</c>; null for any other pane.
    /// </summary>
    public static string? BandPrimaryScope(string pane, int documentId, int serviceLineId) =>
        pane switch
        {
            "ledger" => $"addclaim:{documentId}",
            "payments" => "addpayment",
            "planned" => $"addplanned:{serviceLineId}",
            "deposits" => "adddeposit",
            _ => null,
        };

    /// <summary>
    ///     The ledger's secondary caption, reading <paramref name="reading" />.
    /// </summary>
    /// <returns>
    ///     <c>"Adjust funding"</c> on the ledger reading, <see cref="TransferAccrual" /> on the
    ///     accrual reading, null otherwise or where funding may not be adjusted.
    /// </returns>
    public static string? BandSecondary(string pane, string reading, bool mayAdjustFunding) =>
        pane == "ledger" && mayAdjustFunding
            ? reading switch
            {
                "ledger" => "Adjust funding",
                AccrualReading => TransferAccrual,
                _ => null,
            }
            : null;

    /// <summary>Whether a claim is one the client finds on the statement.</summary>
    public static bool OnStatement(ServiceClaimListDto claim) =>
        claim.Status is ServiceClaimStatus.Paid or ServiceClaimStatus.Denied;

    /// <summary>Which date the claim's money is settled on — paid, or to be.</summary>
    public static DateTime SettledOn(ServiceClaimListDto claim) => claim.DatePaid ?? claim.Date;

    /// <summary>
    ///     The statement's rows, in settlement order.
    /// </summary>
    public static List<ServiceClaimListDto> StatementOrder(IEnumerable<ServiceClaimListDto> claims) =>
        claims.Where(OnStatement).OrderBy(SettledOn).ThenBy(c => c.Id).ToList();

    /// <summary>Whether a claim has been paid.</summary>
    public static bool IsPaid(ServiceClaimListDto claim) => claim.Status == ServiceClaimStatus.Paid;

    /// <summary>
    ///     Every supports claim the panel shows — the submitted ones, then the corrections
    ///     beside them.
    /// </summary>
    public static IEnumerable<ServiceClaimListDto> Counted(ServiceDocumentClaimsDto claims) =>
        claims.SupportClaims.Concat(claims.Corrections ?? new List<ServiceClaimListDto>());

    /// <summary>
    ///     The money not yet landed and not yet rejected — the held and in-debt figures.
    /// </summary>
    /// <remarks>
    ///     Only claims that draw the funding down count; a claim whose payment has been
    ///     submitted is in debt, any other open one is held.
    /// </remarks>
    public static (decimal Held, decimal InDebt) Unsettled(IEnumerable<ServiceClaimListDto> supportClaims)
    {
        var held = 0m;
        var inDebt = 0m;
        foreach (var claim in supportClaims)
        {
            // Claims that do not draw the funding down are left out of both figures, whatever
            // their status.
            if (!claim.DrawsDownFunding) continue;
            // Settled claims are neither held nor in debt.
            if (claim.Status is ServiceClaimStatus.Paid or ServiceClaimStatus.Denied) continue;
            // Every other open status, not only a submitted claim, is counted as held.
            if (claim.Status == ServiceClaimStatus.PaymentSubmitted)
                inDebt += claim.AmountExcludingGst;
            else
                held += claim.AmountExcludingGst;
        }

        return (held, inDebt);
    }

    /// <summary>
    ///     What a claim lands on the client's statement as — negative, because money is
    ///     paid out of funding.
    /// </summary>
    public static decimal SignedAmount(ServiceClaimListDto claim) => -claim.AmountExcludingGst;

    /// <summary>
    ///     The spend ring's three segments: paid, unsettled and left.
    /// </summary>
    /// <remarks>
    ///     Paid is the paid claims that draw the funding down; unsettled is the rest of the
    ///     support spent, floored at zero; left is the support left, floored at zero.
    /// </remarks>
    public static (decimal Paid, decimal Unsettled, decimal Left) RingSegments(
        FundingPotsDto pots, IEnumerable<ServiceClaimListDto> supportClaims)
    {
        // Only paid claims that draw the funding down count here, so this paid figure can be lower
        // than the paid total used by WhereItWent.
        var paid = supportClaims
            .Where(c => c.DrawsDownFunding && IsPaid(c))
            .Sum(c => c.AmountExcludingGst);
        // Unsettled is whatever the pot counts as spent beyond the paid claims. It is floored so
        // the ring never draws a negative segment. For example, with 500 spent and 650 paid,
        // unsettled is 0.
        var unsettled = Math.Max(0m, pots.SupportSpent - paid);
        // A pot that has gone past its support shows an empty left segment rather than a negative
        // one.
        var left = Math.Max(0m, pots.SupportLeft);
        return (paid, unsettled, left);
    }

    /// <summary>
    ///     The arc, in circumference units, for a segment of <paramref name="part" /> out of
    ///     <paramref name="budget" />.
    /// </summary>
    /// <returns>The arc, capped at <see cref="RingCircumference" />.</returns>
    public static double Arc(decimal part, decimal budget) =>
        budget <= 0m ? 0 : Math.Min(RingCircumference, (double)(Math.Max(0m, part) / budget) * RingCircumference);

    /// <summary>How the client's paid claims divide among what they were claimed for.</summary>
    /// <remarks>
    ///     Grouped by the claim's <c>PurposeDisplay</c>, largest first. Returned empty where
    ///     nothing has been paid.
    /// </remarks>
    public static List<PurposeShare> WhereItWent(IEnumerable<ServiceClaimListDto> supportClaims)
    {
        // Every paid claim counts here, whether or not it draws the funding down. Each share's
        // percentage is taken against this total, including groups dropped below.
        var satisfied = supportClaims.Where(IsPaid).ToList();
        var total = satisfied.Sum(c => c.AmountExcludingGst);
        // A total of zero or less, including where no claim is paid, leaves nothing to divide.
        if (total <= 0m) return new();

        // Groups that come to less than half a cent are dropped.
        var groups = satisfied
            .GroupBy(c => string.IsNullOrWhiteSpace(c.PurposeDisplay) ? "Not recorded" : c.PurposeDisplay)
            .Select(g => (Name: g.Key, Total: g.Sum(c => c.AmountExcludingGst)))
            .Where(g => g.Total >= 0.005m)
            .OrderByDescending(g => g.Total)
            .ToList();
        // This is reached where every group came to under half a cent.
        if (groups.Count == 0) return new();
        var largest = groups.Max(g => g.Total);

        // Each bar is the group's total as a percentage of the largest group's total, rounded to
        // one decimal place, with a floor of 1.5. For example, with the largest group at 400, a
        // group of 150 gets a bar of 37.5, and a group of 2 (0.5) gets 1.5.
        return groups
            .Select(g => new PurposeShare(
                g.Name,
                FundingText.Money(g.Total),
                $"{FundingText.Percent(g.Total, total)}%",
                // The bar is sized against the largest group, floored so the smallest
                // group stays visible.
                largest <= 0m ? 0 : Math.Max(1.5, Math.Round((double)(g.Total / largest) * 100d, 1))))
            .ToList();
    }

    /// <summary>How a rate's value reads.</summary>
    public static string RateValue(ServiceRateDto rate) => RateWords.Format(rate.LimitType, rate.Value);

    /// <summary>What a rate's limit type says for itself; null where there is nothing to say.</summary>
    public static string? RateNote(ServiceRateDto rate) =>
        RateWords.CardNote(RateWords.Of(rate.LimitType)) is { Length: > 0 } note ? note : null;

    /// <summary>How a service's permitted purchases read, and whether they are unset, fixed or a choice.</summary>
    public static PurchasesRead Purchases(ServiceLineFundingDto funding)
    {
        // Only ServicePurchase.None reads as unset.
        var unset = funding.PurchasedServices == ServicePurchase.None;
        // Fixed needs a set value that is not a choice. Editable follows PurchaseIsChoice alone,
        // so an unset value can still be editable.
        return new(
            unset ? ServicePurchaseRules.Label(ServicePurchase.None) : ServicePurchaseRules.Label(funding.PurchasedServices),
            unset,
            !unset && !funding.PurchaseIsChoice,
            funding.PurchaseIsChoice);
    }

    /// <summary>Names why the service type carries no rates; null where a rate card applies.</summary>
    public static string RatesAbsentReason(ServiceLineFundingDto? funding) => funding switch
    {
        { Exists: true, IsApplicable: false } =>
            $"{funding.ServiceTypeName} is delivered against the service authorisation, not drawn from an allocation — there is no rate card to hold.",
        { Exists: true } => null!,
        _ => "No funding record exists yet — one is created with the first service authorisation.",
    };

    /// <summary>
    ///     Whether a service authorisation carries funding.
    /// </summary>
    public static bool CarriesFunding(ServiceDocumentListDto document) => document.Pots is not null;

    /// <summary>Whether a service authorisation is neither current nor future.</summary>
    public static bool IsEarlier(ServiceDocumentListDto document, DateTime today) =>
        ClientServicesRules.DocumentStatus(document, today) is not ("Current" or "Future");

    /// <summary>Whether a service authorisation ended before today.</summary>
    public static bool HasEnded(ServiceDocumentListDto document, DateTime today) =>
        document.EndDate.Date < today.Date;

    /// <summary>Whole weeks remaining, rounded up, never below zero.</summary>
    public static int WeeksLeft(ServiceDocumentListDto document, DateTime today) =>
        Math.Max(0, (int)Math.Ceiling((document.EndDate.Date - today.Date).TotalDays / 7d));

    /// <summary>
    ///     The secondary line each service-authorisation chip displays after its title.
    /// </summary>
    /// <remarks>
    ///     Support left is the pot's support left, less <paramref name="projected" /> while
    ///     the service authorisation has not ended.
    /// </remarks>
    public static string ChipSummary(ServiceDocumentListDto document, DateTime today, decimal projected = 0m)
    {
        // The projected amount comes off only while the service authorisation is still running.
        // Once it has ended, the pot's figure stands as the unspent amount. For example, with
        // support left at 1,200 and 300 projected, the chip reads 900 left; after the end date it
        // reads 1,200 unspent. The result is not floored, so a projection larger than the support
        // left shows a negative amount.
        var left = (document.Pots?.SupportLeft ?? 0m) - (HasEnded(document, today) ? 0m : projected);
        return HasEnded(document, today)
            ? $"{FundingText.Money(left)} unspent · ended {FundingText.Day(document.EndDate)}"
            : $"{FundingText.Money(left)} left · {FundingText.Plural(WeeksLeft(document, today), "week", "weeks")}";
    }

    /// <summary>
    ///     Why the client has no service authorisation in force, or null where one is current.
    /// </summary>
    public static string? Between(IEnumerable<ServiceDocumentListDto> documents, DateTime today)
    {
        // Service authorisations without funding do not count.
        var carrying = documents.Where(CarriesFunding).ToList();
        // The result is null both where nothing carries funding and where any funded service
        // authorisation is current.
        if (carrying.Count == 0 || carrying.Any(d => ClientServicesRules.DocumentStatus(d, today) == "Current"))
            return null;
        // The next service authorisation to come, else the last one to end.
        var next = carrying.Where(d => d.StartDate.Date > today.Date).OrderBy(d => d.StartDate).FirstOrDefault();
        // This is the earliest start strictly after today. A future service authorisation is
        // preferred over naming the last one that ended.
        if (next is not null) return $"No service authorisation is in force. The next one starts on {Date(next.StartDate)}.";
        var last = carrying.Where(d => d.EndDate.Date < today.Date).OrderByDescending(d => d.EndDate).FirstOrDefault();
        // The result can still be null where no funded service authorisation starts after today or
        // ended before it.
        return last is null ? null : $"No service authorisation is in force. The last one ended on {Date(last.EndDate)}.";
    }

    /// <summary>The date shape the drawers use, read in NZ.</summary>
    private static string Date(DateTime value) => value.ToString("d MMM yyyy", NzCulture.Nz);

    /// <summary>The spend-pace label and its style class for a document's claims.</summary>
    public static (string Label, string? Class) Pace(ServiceDocumentClaimsDto claims, DateTime today)
    {
        var spend = claims.SpendRate;
        // A missing spend rate and a past end date both read as ended, with no style class.
        // Because this check comes first, an ended service authorisation never shows as
        // overspending.
        if (spend is null || claims.EndDate.Date < today.Date)
            return ("Service authorisation ended", null);
        // Overspending is checked before underspending, so it wins where both could apply.
        // Underspending then needs at least 56 days since the start, a budget above zero, and
        // actual spend under 60% of that budget. With a fortnightly budget of 1,000, an actual of
        // 599 is underspending and 600 is on track.
        if (spend.IsOverspending)
            return ("Overspending", "bad");
        // No underspending until eight weeks have elapsed.
        if ((today.Date - claims.StartDate.Date).TotalDays >= 14d * 4
            && spend.FortnightlyBudget > 0
            && spend.FortnightlyActual < spend.FortnightlyBudget * 0.6m)
            return ("Underspending", "warn");
        // This is reached before the eighth week whatever the spend, and afterwards whenever spend
        // is neither over nor below the 60% mark.
        return ("On track", "ok");
    }
}
