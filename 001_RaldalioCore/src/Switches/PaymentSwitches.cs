namespace Raldalio.Core.Switches;

/// <summary>
/// Payments and claims: which claims a payment run moves and which a hold releases.
/// </summary>
public static class PaymentSwitches
{
    /// <summary>A direct credit is run only from the file that was made.</summary>
    public static readonly SwitchKey RunNeedsFileMade = new(
        "payments.run-needs-file-made",
        "A direct credit is run only from the file that was made: the same file and the " +
        "same claims as when it was made, none of them already paid. A claim already paid is " +
        "left out when the file is made.");

    /// <summary>Once a bank file is made, its claims are held until it is run or cancelled.</summary>
    public static readonly SwitchKey FileMadeHoldsItsClaims = new(
        "payments.file-made-holds-its-claims",
        "Once a bank file is made, its claims cannot be held, denied, taken back or corrected, " +
        "no claim joins it and the file is not made again, until it is run or the file is cancelled.");

    /// <summary>Releasing a hold refuses a claim that has been paid.</summary>
    public static readonly SwitchKey ReleaseRefusesPaid = new(
        "payments.release-refuses-paid",
        "A claim that has been paid cannot be released from a hold.");

    /// <summary>Denying or correcting a claim refuses one that has been paid.</summary>
    public static readonly SwitchKey DenyCorrectRefusePaidStatus = new(
        "payments.deny-correct-refuse-paid-status",
        "A claim marked Paid cannot be denied or corrected, even when no paid date is recorded.");

    /// <summary>Claims are confirmed or taken back 25 at a time, each group saved on its own.</summary>
    public static readonly SwitchKey ConfirmAtMost25 = new(
        "payments.confirm-at-most-25",
        "Claims are confirmed or taken back 25 at a time, each group saved on its own.");

    /// <summary>A confirmation or a take back is written to the client's log per claim it moved.</summary>
    public static readonly SwitchKey ConfirmAuditsWhatMoved = new(
        "payments.confirm-audits-what-moved",
        "A confirmation or a take back is written to the client's log only for the claims it " +
        "moved.");

    /// <summary>
    /// The credits against a claim together cannot be for more than was paid.
    /// </summary>
    public static readonly SwitchKey CreditsCappedInTotal = new(
        "payments.credits-capped-in-total",
        "The credits against a claim together cannot be for more than was paid. Where one payee " +
        "has several paid claims for the same service period and purpose, their credits are " +
        "capped together.");

    /// <summary>Every switch in this group, for a caller that needs one place's list.</summary>
    public static readonly IReadOnlyList<SwitchKey> All =
    [
        RunNeedsFileMade,
        FileMadeHoldsItsClaims,
        ReleaseRefusesPaid,
        DenyCorrectRefusePaidStatus,
        ConfirmAtMost25,
        ConfirmAuditsWhatMoved,
        CreditsCappedInTotal,
    ];
}
