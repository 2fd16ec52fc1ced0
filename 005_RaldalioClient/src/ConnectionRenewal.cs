namespace Raldalio.Client;

/// <summary>
/// A shared generation counter: whoever notices that the connections have gone stale calls
/// <see cref="Renew"/>, and the next request builds a fresh connection.
/// </summary>
public sealed class ConnectionRenewal
{
    private int _generation;

    /// <summary>
    /// A volatile read, so a Renew made on another thread is seen without taking a lock.
    /// </summary>
    public int Generation => Volatile.Read(ref _generation);

    /// <summary>
    /// Atomic, so two callers renewing at once give two increments and none is lost. A handler then
    /// catches up to the latest value in a single swap.
    /// </summary>
    public void Renew() => Interlocked.Increment(ref _generation);
}
