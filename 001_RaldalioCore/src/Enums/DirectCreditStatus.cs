namespace Raldalio.Core.Enums;

/// <summary>
/// Where a provider's stored Direct Credit instruction stands against the bank file.
/// Open — the instruction is not yet represented in any ABA file awaiting processing.
/// FileMade — it is in an ABA file already passed to the bank.
/// Run — the file has been processed through the bank.
/// </summary>
public enum DirectCreditStatus
{
    /// <summary>
    /// Open is zero, so a new instruction with no status set is Open.
    /// </summary>
    Open = 0,
    FileMade = 1,
    Run = 2,
    BankedOut = Run,
}
