namespace Raldalio.Client;

/// <summary>
/// Marks work that nobody is waiting for. The mark flows with the running call, including the
/// continuations it spawns, so <see cref="ReturnGate"/> gives those sends the background turn.
/// </summary>
public static class InTheBackground
{
    /// <summary>
    /// AsyncLocal makes the mark flow into awaited calls and spawned tasks but not back out to the
    /// caller.
    /// </summary>
    private static readonly System.Threading.AsyncLocal<bool> Active = new();

    /// <summary>Whether the running call is background work.</summary>
    public static bool IsActive => Active.Value!;

    /// <summary>Marks every send on the running call until the returned scope is disposed,
    /// which restores the previous mark.</summary>
    public static Scope Begin()
    {
        bool was = Active.Value;
        Active.Value = true;
        return new Scope(was);
    }

    public readonly struct Scope : IDisposable
    {
        private readonly bool _was;
        public Scope(bool was) => _was = was;
        /// <summary>
        /// Restores the earlier mark rather than clearing it, so nested scopes stay marked until
        /// the outermost ends.
        /// </summary>
        public void Dispose() => Active.Value = _was;
    }
}
