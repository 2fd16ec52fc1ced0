namespace Raldalio.Application.Replay;

/// <summary>Whether a phone's upload may be accepted at all, and the record's standing
/// within one phone's keep-on.</summary>
/// <remarks>
/// <para>The session standing is deliberately the whole-account switch, not this
/// phone's: a fairly stopped upload gates every device the person signed in on, which
/// it keeps because putting a second, root-scoped switch beside it failed to re-enable
/// one and was withdrawn. This adds the narrow meaning to the switch already built:
/// that phone will not take another operation for that record until you ask again.</para>
/// <para>Removing the device's key lifts the hold as it lifts its own; a second
/// acceptance does not lift it silently. Session standing is read where the session
/// already is, on a hot path, and the two are carried apart because they answer two
/// different questions.</para>
/// </remarks>
public interface IPhoneReplayStanding
{
    /// <summary>
    /// Answers for the whole account the session belongs to, not for one phone, so a single bar
    /// covers every signed-in device.
    /// </summary>
    Task<bool> BarredAsync(Guid sessionId, CancellationToken ct = default);

    /// <summary>Whether this one phone has been told not to take another operation for
    /// one record. The flag is revoking-server-owned and travels back to its phone on
    /// the next sign-in; a phone that was offline when it was set is shipped the same
    /// directive the next time it speaks.</summary>
    Task<bool> KeptOnBarredAsync(Guid phoneId, CancellationToken ct = default);
}
