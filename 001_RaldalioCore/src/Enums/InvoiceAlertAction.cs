namespace Raldalio.Core.Enums;

/// <summary>
/// What the provider decided to do about a follow-up alert raised by the reconciliation
/// matcher. The matcher reports; the provider resolves. Null on the alert until the
/// provider has acted.
/// </summary>
public enum InvoiceAlertAction
{
    /// <summary>
    /// The missing amount intended for an earlier service was held and
    /// reissued later - reconcile by bringing the align date forward.
    /// </summary>
    BringForward = 1,

    /// <summary>
    /// Proceed with the current invoice and reconcile the missing amount
    /// on a later file as completed.
    /// </summary>
    CarryOn = 2,

    /// <summary>
    /// Held in the client deposit for a later top-up instead of paying
    /// the differently-paid or unlisted amount now.
    /// </summary>
    BankForTopUp = 3,

    /// <summary>
    /// Unlike the other actions, this one carries no description here.
    /// </summary>
    MoveToLiveService = 4,

    /// <summary>A warning that a line was left off the invoice on purpose.</summary>
    Excluded = 5,

    /// <summary>A warning that a line waits for a later invoice.</summary>
    Deferred = 6,

    // The names the invoice run screen reads.
    CarryBeyondCap = CarryOn,
    ResolveTopUped = BankForTopUp,
    MoveEndedServiceShifts = MoveToLiveService,
}
