namespace EvtaRel.Hybrid;

/// <summary>The lock that only one running copy holds.</summary>
public interface IInstanceLock : IDisposable
{
    bool Held { get; }

    bool TryTake(TimeSpan wait);
}
