namespace Raldalio.Application.Interfaces;

/// <summary>
/// Slows guessing without locking anyone out: every wrong entry waits a
/// little longer, and a right entry clears the record.
/// </summary>
public interface ISignInThrottle
{
    /// <summary>
    /// Begins a password attempt, keyed by username and source — and by
    /// account id when known.
    /// </summary>
    ISignInAttempt BeginPassword(string userName, string address, Guid? userAccountId = null);

    /// <summary>
    /// Measures the same counts as <see cref="BeginPassword"/> without
    /// starting an attempt.
    /// </summary>
    TimeSpan? PasswordPause(string userName, string address, Guid? userAccountId = null);

    /// <summary>
    /// Begins a PIN attempt on this session.
    /// </summary>
    ISignInAttempt BeginPin(Guid sessionId);

    /// <summary>
    /// Begins a setup-code attempt from this source.
    /// </summary>
    ISignInAttempt BeginSetupCode(string address);
}

/// <summary>
/// One attempt's turn with the throttle: <see cref="Wait"/> says whether it
/// must wait, and one of <see cref="Failed"/>/<see cref="Succeeded"/> then
/// records this attempt's own outcome.
/// </summary>
public interface ISignInAttempt : IDisposable
{
    /// <summary>The time, if this attempt must keep waiting; null when it
    /// may proceed.</summary>
    TimeSpan? Wait { get; }

    /// <summary>This attempt went wrong.</summary>
    void Failed();

    /// <summary>This attempt succeeded.</summary>
    void Succeeded();
}
