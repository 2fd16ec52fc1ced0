namespace Raldalio.Client;

/// <summary>
/// Cache isolation that does nothing, for hosts without a cache.
/// </summary>
public sealed class NoCacheIsolation : ICacheIsolation
{
    /// <summary>
    /// Holds no state, so one shared instance serves every host.
    /// </summary>
    public static NoCacheIsolation Instance { get; } = new();

    /// <inheritdoc />
    public bool NoStore => false;

    /// <inheritdoc />
    public void Isolate()
    {
    }

    /// <inheritdoc />
    public void Release()
    {
    }
}
