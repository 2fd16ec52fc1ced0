using System.Globalization;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Funding;

/// <summary>
/// Adjustments — the accountant's specialist screen for moving money between a client's own funds.
///
/// A pure rulebook: it says what each correction means, whether a reason is worth keeping, which
/// authorisations a partner may even be named against, and when a correction is refused.
/// </summary>
public static class AdjustmentRules
{
    /// <summary>
    /// The floor on the reason, in characters.
    /// </summary>
    public const int ReasonFloor = 12;

    /// <summary>The list label — short enough for a picker.</summary>
    public static string Label(AdjustmentMovement movement) => movement switch
    {
        AdjustmentMovement.BringForward => "Bring funding forward",
        AdjustmentMovement.ReturnAdministration => "Return administration",
        AdjustmentMovement.WrongFundingType => "Wrong funding type",
        AdjustmentMovement.WrongClient => "Wrong client",
        AdjustmentMovement.DepositToFundingLine => "Deposit to a funding line",
        AdjustmentMovement.WriteOff => "Write off",
        AdjustmentMovement.CarryOn => "Carry funding on",
        AdjustmentMovement.AccrualToFunding => "Accrual to funding",
        AdjustmentMovement.FundingToAccrual => "Funding to accrual",
        _ => "Adjustment",
    };

    /// <summary>The one-line description under the selector.</summary>
    public static string Describes(AdjustmentMovement movement) => movement switch
    {
        AdjustmentMovement.BringForward => "Next period's support into this period's",
        AdjustmentMovement.ReturnAdministration => "Administration into spendable funding",
        AdjustmentMovement.WrongFundingType => "One fund into another, same client",
        AdjustmentMovement.WrongClient => "One client's funding into another's",
        AdjustmentMovement.DepositToFundingLine => "The client's deposit into a line's support",
        AdjustmentMovement.WriteOff => "An amount the funder will not pay, or a credit nothing can use",
        AdjustmentMovement.CarryOn => "This period's unused funding into the next period's",
        AdjustmentMovement.AccrualToFunding => "The client's accrual back into a period's funding",
        AdjustmentMovement.FundingToAccrual => "A period's funding into the client's accrual",
        _ => string.Empty,
    };

    /// <summary>
    /// What <b>the authorisation the change is about</b> says it did, read for one leg of the movement.
    ///
    /// <b>Outgoing</b> means money came <i>off</i> that authorisation; <b>incoming</b> means it arrived there
    /// from an authorisation or from the accrual. A write-off reads the same on either leg.
    /// </summary>
    public static string LegReads(AdjustmentMovement movement, bool outgoing) => movement switch
    {
        AdjustmentMovement.BringForward => outgoing ? "Brought forward into an earlier period" : "Brought forward from a later period",
        AdjustmentMovement.ReturnAdministration => outgoing ? "Returned to spendable funding" : "Returned from administration",
        AdjustmentMovement.WrongFundingType => outgoing ? "Correction: moved to another fund" : "Correction: received from another fund",
        AdjustmentMovement.WrongClient => outgoing ? "Correction: moved to another client's service authorisation" : "Correction: received from another client's service authorisation",
        AdjustmentMovement.DepositToFundingLine => outgoing ? "Moved to a funding line" : "Moved from the deposit",
        AdjustmentMovement.WriteOff => "Written off",
        AdjustmentMovement.CarryOn => outgoing ? "Carried on to the next period" : "Carried on from the previous period",
        AdjustmentMovement.AccrualToFunding or AdjustmentMovement.FundingToAccrual =>
            outgoing ? "Moved to the accrual" : "Moved from the accrual",
        _ => "Adjustment",
    };

    /// <summary>True when the direction names a second authorisation that has to be chosen and is ruled on.</summary>
    public static bool NeedsCounterparty(AdjustmentMovement movement) => movement switch
    {
        AdjustmentMovement.BringForward or AdjustmentMovement.WrongFundingType or AdjustmentMovement.WrongClient
            or AdjustmentMovement.CarryOn => true,
        _ => false,
    };

    /// <summary>
    /// True when money comes off the chosen authorisation. A write-off is outgoing only when it writes off a credit.
    /// </summary>
    public static bool ChosenLegIsOutgoing(AdjustmentMovement movement, bool writeOffIsCredit = false) => movement switch
    {
        AdjustmentMovement.WrongFundingType or AdjustmentMovement.WrongClient
            or AdjustmentMovement.CarryOn or AdjustmentMovement.FundingToAccrual => true,
        AdjustmentMovement.WriteOff => writeOffIsCredit,
        _ => false,
    };

    /// <summary>
    /// The authorisation the money comes out of, or null when none pays: the chosen one when it is the
    /// outgoing leg (except for an administration return), otherwise the counterparty where there is one.
    /// </summary>
    public static FundedAuthorisation? PayingAuthorisation(
        AdjustmentMovement movement,
        bool chosenIsOutgoing,
        FundedAuthorisation chosen,
        FundedAuthorisation? counterparty)
    {
        // The chosen authorisation is the incoming leg here. Only a direction that names a partner
        // has a payer. Without a counterparty the result is null, even when one is required.
        if (!chosenIsOutgoing)
        {
            // A direction without a partner, such as a deposit or accrual move landing on the
            // chosen authorisation, has no authorisation paying out.
            return NeedsCounterparty(movement) ? counterparty : null;
        }
        // An administration return is never treated as paying out of the chosen authorisation,
        // even when the caller passes it as outgoing. Every other outgoing direction pays from the
        // chosen one.
        return movement != AdjustmentMovement.ReturnAdministration ? chosen : null;
    }

    /// <summary>True when the movement goes into or out of the client's accrual.</summary>
    public static bool IsAccrual(AdjustmentMovement movement) =>
        movement is AdjustmentMovement.AccrualToFunding or AdjustmentMovement.FundingToAccrual;

    /// <summary>
    /// True unless the movement is a deposit move, which never reaches a funder invoice.
    /// </summary>
    public static bool ReachesInvoicing(AdjustmentMovement movement) =>
        movement != AdjustmentMovement.DepositToFundingLine;

    /// <summary>
    /// Which saved corrections a reversal has <b>cancelled</b>: for each row that reverses another, the first
    /// not-yet-cancelled row whose fourth element matches the reversal's reversal-of id, on the same
    /// service-document account, with the opposite amount. Both rows are then cancelled.
    /// Pure over the pairing rows; tuples are
    /// (adjustment id, service-documentation account, signed amount, status id, reversal of id).
    /// </summary>
    public static HashSet<int> CancelledByReversal(
        IEnumerable<(int Id, int ServiceDocumentId, decimal Amount, int StatusId, int? ReversalId)> uninvoiced)
    {
        // The input is materialised once. It is scanned again for every reversal, and a lazy
        // source would otherwise be enumerated repeatedly.
        var rows = uninvoiced.ToList();
        var cancelled = new HashSet<int>();
        // Only rows carrying a reversal-of id drive the pairing. The reversals are visited in
        // input order, so an earlier reversal claims its match before a later one can.
        foreach (var reversal in rows.Where(o => o.ReversalId is not null))
        {
            // The candidate must not already be cancelled, so one saved row is never paired with
            // two reversals. It must match on status id, service-document account and the exactly
            // negated amount. With two equal candidates, the first in input order wins. For
            // example, a reversal of -150.00 on account 7 pairs only with a +150.00 row on account
            // 7.
            var counter = rows.Where(o =>
                    !cancelled.Contains(o.Id)
                    && o.StatusId == reversal.ReversalId
                    && o.ServiceDocumentId == reversal.ServiceDocumentId
                    && o.Amount == -reversal.Amount)
                .Select(o => (int?)o.Id).FirstOrDefault();
            // A reversal with no match is left out, so only rows cancelled as a pair are returned.
            if (counter is not null)
            {
                // The matched row is added before the reversal. The exclusion check in the
                // candidate search then sees it straight away on the next pass.
                cancelled.Add(counter.Value);
                cancelled.Add(reversal.Id);
            }
        }
        // Empty input, or input with no reversals, gives an empty set.
        return cancelled;
    }

    /// <summary>True when the two authorisations belong to different clients.</summary>
    public static bool CrossesClients(AdjustmentMovement movement) => movement == AdjustmentMovement.WrongClient;

    /// <summary>
    /// The authorisations a partner row may be raised against — built per direction. Bring-forward and
    /// carry-on draw on later authorisations of the chosen client's <b>own service line</b>; a wrong funding
    /// type on that client's other lines; a wrong client on every other client. Other directions get none.
    /// The chosen authorisation itself is never offered as its own partner.
    /// </summary>
    public static List<FundedAuthorisation> CounterpartiesFor(
        AdjustmentMovement movement,
        FundedAuthorisation chosen,
        IEnumerable<FundedAuthorisation> all) => movement switch
        {
            AdjustmentMovement.BringForward or AdjustmentMovement.CarryOn => all
                .Where(a => a.ServiceDocumentId != chosen.ServiceDocumentId
                    && a.ClientId == chosen.ClientId && a.ServiceLineId == chosen.ServiceLineId
                    && a.StartDate > chosen.StartDate)
                .OrderBy(a => a.StartDate).ToList(),
            AdjustmentMovement.WrongFundingType => all
                .Where(a => a.ServiceDocumentId != chosen.ServiceDocumentId
                    && a.ClientId == chosen.ClientId && a.ServiceLineId != chosen.ServiceLineId)
                .OrderBy(a => a.ClientName).ThenBy(a => a.StartDate).ToList(),
            AdjustmentMovement.WrongClient => all
                .Where(a => a.ServiceDocumentId != chosen.ServiceDocumentId && a.ClientId != chosen.ClientId)
                .OrderBy(a => a.ClientName).ThenBy(a => a.StartDate).ToList(),
            _ => new List<FundedAuthorisation>(),
        };

    /// <summary>
    /// The refusal to raise a partner row before the screen opens, or null when there is one to
    /// record against, or when the direction needs no counterparty at all. Each refusal names the
    /// plain answer to <i>why</i>, and the one thing that would open a working rather than a refusal.
    /// </summary>
    public static AdjustmentRefusal? RefusalFor(
        AdjustmentMovement movement,
        FundedAuthorisation chosen,
        IReadOnlyCollection<FundedAuthorisation> counterparties)
    {
        // A direction needing no partner never refuses here. A direction that needs one is refused
        // only when the candidate list is empty.
        if (!NeedsCounterparty(movement) || counterparties.Count > 0)
        {
            return null;
        }
        // Every direction reaching this switch has NeedsCounterparty true, so the default arm
        // returns null only for a direction added to that set without a refusal of its own.
        return movement switch
        {
            AdjustmentMovement.BringForward => new AdjustmentRefusal(
                $"There is no later {chosen.ServiceName} service authorisation to bring forward from.",
                $"{chosen.ClientName}'s {chosen.ServiceName} runs to {chosen.EndDate.ToString("d MMM yyyy", Nz)} and nothing "
                + "follows it yet. The service authorisations flow on and do not cross over, so the funds cannot move "
                + "until the new one exists.",
                "Waiting on the next service authorisation",
                $"Record the new {chosen.ServiceName} service authorisation first, then raise this again."),
            AdjustmentMovement.CarryOn => new AdjustmentRefusal(
                $"There is no later {chosen.ServiceName} service authorisation to carry this on to.",
                $"{chosen.ClientName}'s {chosen.ServiceName} runs to {chosen.EndDate.ToString("d MMM yyyy", Nz)} and nothing "
                + "follows it yet. The funding can only be carried on into the line's next period.",
                "Waiting on the next service authorisation",
                $"Record the new {chosen.ServiceName} service authorisation first, or write the amount off if nothing "
                + "will follow."),
            AdjustmentMovement.WrongFundingType => new AdjustmentRefusal(
                $"{chosen.ClientName} holds no other funding type to correct this from.",
                $"This correction moves money between two of one client's funds, and {chosen.ClientName} has only "
                + $"{chosen.ServiceName}.",
                "This correction does not apply",
                "If the money belongs to a different client, use the wrong-client correction instead."),
            AdjustmentMovement.WrongClient => new AdjustmentRefusal(
                "There is no other funded client to correct this to.",
                "This correction moves money between two clients' service authorisations, and no other funded one is in reach.",
                "This correction does not apply",
                "Check the team scope, or correct within this client's own funds."),
            _ => null,
        };
    }

    /// <summary>
    /// The signed amount one saved leg represents against the client's accrual — negated when the money
    /// comes out of the accrual into funding.
    /// </summary>
    public static decimal AccrualClaimAmount(AdjustmentMovement movement, decimal amount) =>
        movement == AdjustmentMovement.AccrualToFunding ? -amount : amount;

    /// <summary>
    /// The refusal message for an accrual-draw line that outgrew the client's accrual, or null
    /// when it fits — the same shape as <see cref="ShortRefusal"/>.
    /// </summary>
    public static string? AccrualShortRefusal(string clientName, decimal held, decimal amount) =>
        amount <= held
            ? null
            : $"{clientName}'s accrual holds {held.ToString("C2", Nz)}, so {amount.ToString("C2", Nz)} cannot come out of it.";

    /// <summary>
    /// The refusal message for a deposit-to-funding-line amount the deposit cannot cover, or null when
    /// it fits — the same shape as <see cref="AccrualShortRefusal"/>. A negative <paramref name="held"/>
    /// is shown as zero.
    /// </summary>
    public static string? DepositShortRefusal(string clientName, decimal held, decimal amount) =>
        amount <= held
            ? null
            : $"{clientName}'s deposit holds {Math.Max(0m, held).ToString("C2", Nz)}, so {amount.ToString("C2", Nz)} cannot be moved from it.";

    /// <summary>
    /// The refusal message for an outgoing amount the authorisation cannot cover, or null when it fits.
    /// </summary>
    public static string? ShortRefusal(FundedAuthorisation paying, decimal amount) =>
        amount <= paying.Remaining
            ? null
            : $"{paying.ServiceName} {paying.StartDate.ToString("d MMM yyyy", Nz)} to {paying.EndDate.ToString("d MMM yyyy", Nz)} "
            + $"has {paying.Remaining.ToString("C2", Nz)} left, so {amount.ToString("C2", Nz)} cannot come out of it.";

    /// <summary>
    /// The ceiling for carrying funding on: the larger of what remains on the outgoing authorisation and
    /// the credit not yet carried on (never below zero).
    /// </summary>
    public static decimal CarryOnLimit(decimal remaining, decimal credit, decimal carriedSince) =>
        Math.Max(remaining, Math.Max(0m, credit - carriedSince));

    /// <summary>
    /// What <b>this line actually carried on</b> below zero: when the line is below zero and something was
    /// carried on, the smaller of the shortfall and the carried amount; otherwise zero.
    /// </summary>
    public static decimal CarriedOnBelowZero(decimal left, decimal carriedOn) =>
        left >= 0 || carriedOn <= 0 ? 0 : Math.Min(-left, carriedOn);

    /// <summary>
    /// The picker's matching — every term present somewhere in the already-assembled row text,
    /// case-insensitive. An empty query matches everything.
    /// </summary>
    public static bool FinderMatches(string row, string query) =>
        string.IsNullOrWhiteSpace(query)
        || query.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .All(word => row.Contains(word, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Whole clients of <paramref name="ordered"/>, in first-seen order, until at least
    /// <paramref name="take"/> elements are taken — never a partial client's share, so the last client
    /// taken may carry the count past <paramref name="take"/>.
    /// </summary>
    public static List<T> TakeWholeClients<T>(IReadOnlyList<T> ordered, Func<T, int> clientOf, int take)
    {
        var result = new List<T>();
        // GroupBy keeps the order in which each client first appears, and it pulls every row of a
        // client into that group. If one client's rows are not adjacent in the input, they still
        // come out together.
        foreach (var client in ordered.GroupBy(clientOf))
        {
            // The count is checked before a group is added, so the last client is taken whole.
            // With take = 5 and groups of 3 and 4, all 7 rows are returned. A take of zero or less
            // returns an empty list.
            if (result.Count >= take)
            {
                break;
            }
            // A client's rows are never split across the cut.
            result.AddRange(client);
        }
        return result;
    }

    /// <summary>
    /// The picker's order: authorisations current on <paramref name="today"/> first, then the latest start first.
    /// </summary>
    public static List<FundedAuthorisation> PickerOrder(IEnumerable<FundedAuthorisation> rows, DateTime today) =>
        rows
            .OrderBy(a => a.StartDate.Date <= today.Date && a.EndDate.Date >= today.Date ? 0 : 1)
            .ThenByDescending(a => a.StartDate)
            .ToList();

    /// <summary>
    /// The refusal for a reason that names the client on the other leg, or null when it does not.
    /// Any word of that client's name of two characters or more counts, case-insensitive.
    /// </summary>
    public static string? NameCheckRefusal(string reason, string counterpartyClientName)
    {
        // A blank reason has nothing to check against, so it passes this rule. The length rule in
        // ReasonRefusal refuses it separately.
        if (string.IsNullOrWhiteSpace(reason))
        {
            return null;
        }
        // With no name on the other leg there is nothing to look for.
        if (string.IsNullOrWhiteSpace(counterpartyClientName))
        {
            return null;
        }
        // The name is split on single spaces only, so a hyphenated part is matched as one word.
        foreach (var word in counterpartyClientName.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            // Single-letter parts such as initials are skipped, because they would match almost
            // any reason. The match is a substring, so a two-letter part like "Li" is also found
            // inside "delivery".
            if (word.Length >= 2 && reason.Contains(word, StringComparison.OrdinalIgnoreCase))
            {
                return "The reason names " + counterpartyClientName + ", the client on the other leg. It is kept with the entry, "
                    + "but the other client's name cannot be in it — take it out and say what happened instead.";
            }
        }
        return null;
    }

    /// <summary>The refusal for a reason shorter than <see cref="ReasonFloor"/>, or null when it is long enough.</summary>
    public static string? ReasonRefusal(string reason) =>
        !string.IsNullOrWhiteSpace(reason) && reason.Trim().Length >= ReasonFloor
            ? null
            : $"Say why this is being moved — {ReasonFloor} characters or more. It is kept with the entry and never shown to a client.";

    /// <summary>The live prompt under the reason box, or null once the reason is long enough.</summary>
    public static string? ReasonStatus(string reason)
    {
        // Surrounding whitespace does not count towards the floor, matching ReasonRefusal. For
        // example, "  late claim  " counts as 10 characters, not 14.
        var length = string.IsNullOrWhiteSpace(reason) ? 0 : reason.Trim().Length;
        if (length >= ReasonFloor)
        {
            return null;
        }
        // A blank or whitespace-only reason gets the short prompt rather than a count of 12.
        if (length == 0)
        {
            return "Say why";
        }
        // This is always between 1 and ReasonFloor - 1 here. For example, a 9-character reason
        // needs 3 more.
        var more = ReasonFloor - length;
        // The noun is made singular only when exactly one character is missing.
        return $"Say a little more about why: {more} more {(more == 1 ? "character" : "characters")}";
    }

    /// <summary>The hint shown beside the reason box.</summary>
    public static string ReasonFloorHint => $"At least {ReasonFloor} characters.";

    /// <summary>
    /// The banner's reference — <c>ADJ-{year}-{sequence:0000}</c>.
    /// </summary>
    public static string Reference(int year, int sequence) =>
        $"ADJ-{year:0000}-{sequence:0000}";

    /// <summary>
    /// The receipt banner's own reference — <c>RCT-{year}-{sequence:0000}</c>, sharing the per-year
    /// pattern of <see cref="Reference"/> without colliding.
    /// </summary>
    public static string ReceiptReference(int year, int sequence) =>
        $"RCT-{year:0000}-{sequence:0000}";

    /// <summary>Business location — New Zealand.</summary>
    private static readonly CultureInfo Nz = NzCulture.Nz;
}
