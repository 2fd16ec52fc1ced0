using Raldalio.Core.Utils;

namespace Raldalio.Core.Funding;

/// <summary>The part of a payment the credit rules read, separated from where it came from so
/// the check can be read on its own.</summary>
public sealed record CreditApplySide(
    int Id,
    int ClientId,
    int? ContractorId,
    decimal Invoiced,
    PaymentQueueState State,
    bool IrdClaim,
    int? AppliedToClaimId = null);

/// <summary>
/// What makes one credit fit under one claim, and the lines a claim or a credit carries about it.
/// </summary>
public static class CreditApplyRules
{
    /// <summary>
    /// A claim still waiting to be paid. A claim that is held, denied or paid cannot carry a
    /// credit: nothing is being paid whose amount should come down.
    /// </summary>
    public static bool CanCarry(PaymentQueueState state) => state is
        PaymentQueueState.Pending or PaymentQueueState.PendingReview or
        PaymentQueueState.Confirmed or PaymentQueueState.Future;

    /// <summary>
    /// What is left of a claim after the credits already carried under it: the whole claim, less
    /// what has been applied, and never less than none.
    /// </summary>
    public static decimal Room(CreditApplySide claim, decimal alreadyApplied) =>
        Math.Max(0m, Math.Abs(claim.Invoiced) - Math.Abs(alreadyApplied));

    /// <summary>
    /// Why a credit cannot be applied to this claim — or <c>null</c> when it can. The first
    /// reason it fails is the one shown; the order is the order a person would notice them.
    /// It changes nothing.
    /// </summary>
    public static string? Refusal(CreditApplySide credit, CreditApplySide claim,
        decimal alreadyApplied)
    {
        // A credit is a queued row with a negative amount; a zero or positive amount is refused
        // even when the state reads Credit. A confirmed credit gets its own message because taking
        // back its claim's confirmation is the way out.
        if (credit.State != PaymentQueueState.Credit || credit.Invoiced >= 0m)
            return credit.State == PaymentQueueState.Confirmed
                ? "This credit is already confirmed with the claim it was applied to. Take that claim's confirmation back first."
                : "Only a credit waiting in the queue is applied to a claim.";

        // Checked before anything about the claim, so a credit already carried elsewhere is never
        // counted twice under a second claim.
        if (credit.AppliedToClaimId is not null)
            return "This credit is already applied to a claim. Remove it from that claim first.";

        // The claim must be a positive amount and not the credit itself, so a credit never nets
        // against another credit or against itself.
        if (claim.Id == credit.Id || claim.Invoiced <= 0m || claim.IrdClaim)
            return "A credit is applied to a claim the contractor is being paid, not to another credit or to the IRD part of a payment.";

        // Client is checked before contractor: a client mismatch is the graver stop and is the
        // reason shown when both differ.
        if (claim.ClientId != credit.ClientId)
            return "A credit is applied only to a claim for the same client. A credit on one client's funding is never spent on another's.";

        // A credit with no contractor never fits, even a claim that also has none, because a null
        // contractor on the claim never equals the credit's.
        if (credit.ContractorId is not int cred || claim.ContractorId != cred)
            return "A credit is applied only to a claim paid to the same contractor.";

        // State is tested after identity, so a person told "held or paid" already knows the
        // pairing itself was right.
        if (!CanCarry(claim.State))
            return "That claim is held, denied or paid, so it cannot carry a credit. Apply it to a claim still waiting to be paid.";

        // Room compares absolute values, so it reads the same whichever sign alreadyApplied is
        // passed with; a claim of 100.00 carrying 30.00 has 70.00 left.
        var room = Room(claim, alreadyApplied);
        // A credit exactly equal to the room fits; only a larger one is refused. With 70.00 left,
        // a 70.00 credit passes and 70.01 does not.
        if (Math.Abs(credit.Invoiced) > room)
            return alreadyApplied > 0m
                ? $"That claim has {Money(room)} left to carry after the credits already applied to it, and this credit is {Money(Math.Abs(credit.Invoiced))}."
                : $"That claim is {Money(Math.Abs(claim.Invoiced))} and this credit is {Money(Math.Abs(credit.Invoiced))}. A credit is applied to a claim at least as large as it.";

        // Null is the only answer meaning the credit fits; every refusal is a non-empty sentence.
        return null;
    }

    /// <summary>The line a claim carries with the credits applied to it: what came off, and what
    /// is paid.</summary>
    public static string LessCredits(decimal invoiced, decimal applied, int count)
        => "less " + (count == 1 ? "a " + Money(applied) + " credit" : Money(applied) + " in " + count + " credits")
           + " · pays " + Money(invoiced - applied);

    /// <summary>One line a claim carries about its credits, in the order a reader wants them:
    /// the name of the claim a credit sits under, else the credits applied to a claim, else the
    /// caption the row already had (used unchanged when neither is present).</summary>
    public static string WithCredit(string? caption, string? appliedTo,
        decimal invoiced, decimal applied, int count)
        => (appliedTo is not null ? AppliedTo(appliedTo)
            : count > 0 && invoiced > 0m ? LessCredits(invoiced, applied, count) : null) switch
        {
            var line when string.IsNullOrWhiteSpace(line) => caption ?? string.Empty,
            var line when !string.IsNullOrWhiteSpace(caption) => caption + " · " + line,
            { } line => line,
        };

    // a credit is money that reduced a claim's payment — so the money is never the thing that
    // explains it. A credit's own row names its claim; a claim tells its amount less what is
    // off it.

    /// <summary>The line a credit row carries naming its claim.</summary>
    public static string AppliedTo(string claimName)
        => "applied to " + claimName + " · comes off its payment";

    /// <summary>
    /// What the queue says against a bank row whose whole is a negative: the stop, then the remedy.
    /// </summary>
    public static string NegativeRow(string partyPaid, decimal amount)
        => $"The payment to {partyPaid} comes to {Money(amount)}: a credit is on this bank row without the claim it was applied to. "
         + $"Confirm that claim too, or take the credit's claim's confirmation back, then make the file again.";

    /// <summary>
    /// The sign is drawn as a minus character in front of the dollar sign, and the digits always
    /// come from the absolute value, so −1,234.50 shows as "−$1,234.50".
    /// </summary>
    private static string Money(decimal amount)
        => (amount < 0m ? "−" : "") + "$" + Math.Abs(amount).ToString("N2", NzCulture.Nz);
}
