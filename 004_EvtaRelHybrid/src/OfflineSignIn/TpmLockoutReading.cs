namespace EvtaRel.Hybrid.OfflineSignIn;

/// <summary>
/// Reads how close the TPM's own attempt counter is to a lockout.
/// </summary>
/// <remarks>
/// A lockout is hardware's own answer — nothing this application does changes it,
/// and it wears off on its own.
/// </remarks>
/// <param name="InLockout">
/// Whether an attempt would be refused now, before the PIN has been checked.
/// </param>
/// <param name="FailedTries">
/// Recent wrong PINs, up to <paramref name="MaxTries"/>.
/// </param>
/// <param name="MaxTries">
/// Wrong PINs the TPM allows in a row.
/// </param>
/// <param name="IntervalSeconds">
/// The window a wrong PIN counts in.
/// </param>
/// <param name="RecoverySeconds">
/// How long after the last wrong PIN the count of them starts again.
/// </param>
internal readonly record struct TpmLockoutReading(bool InLockout, uint FailedTries, uint MaxTries, uint IntervalSeconds, uint RecoverySeconds);
