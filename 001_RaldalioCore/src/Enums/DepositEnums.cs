namespace Raldalio.Core.Enums;

/// <summary>How a deposit-funded service ended, when the client changed provider.</summary>
public enum DepositExitOutcome
{
    /// <summary>
    /// Values start at 1, so zero means no exit outcome has been recorded.
    /// </summary>
    RefundedToClient = 1,
    TransferredToAnotherProvider = 2,
    RetainedByWrittenAgreement = 3
}

/// <summary>What a deposit ledger row records: money in, or money out.</summary>
public enum DepositMovementKind
{
    /// <summary>
    /// Values start at 1; zero is not a valid movement kind.
    /// </summary>
    Received = 1,
    Refunded = 2
}

/// <summary>What is done to a client's deposit from the profile: a refund, or the decision at exit.</summary>
public enum DepositAction
{
    Refund = 1,
    Exit = 2
}

/// <summary>Where a refund beyond the unspent balance is booked once an administrator overrides it.</summary>
public enum DepositOutcome
{
    WriteOff = 1
}
