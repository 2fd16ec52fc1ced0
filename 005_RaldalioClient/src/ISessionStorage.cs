namespace Raldalio.Client;

/// <summary>
/// Interface for abstracting session storage to support both Blazor WebAssembly and Server implementations.
/// </summary>
public interface ISessionStorage
{
    Guid? SessionId { get; }
    Guid? UserAccountId { get; }
    string? UserName { get; }
    Guid? TenantId { get; }

    /// <summary>
    /// Null arguments keep the previous values; only a new session id raises SessionChanged.
    /// </summary>
    void SetSession(Guid sessionId, Guid? userAccountId = default, string? userName = default, Guid? tenantId = default);

    void SetUserName(string? userName);

    void ClearSession();

    /// <summary>
    /// The login ticket this device keeps for its account; null where the implementation keeps
    /// none.
    /// </summary>
    string? LoginTicket => null;

    /// <summary>Remembers the login ticket; does nothing where the implementation keeps none.</summary>
    void SetLoginTicket(string loginTicket)
    {
    }

    /// <summary>
    /// Raised when the session changes; implementations that do not track changes never raise it.
    /// </summary>
    event Action? SessionChanged
    {
        add
        {
        }
        remove
        {
        }
    }
}

/// <summary>
/// Which tenants an answer has shown to be real organisations. Process memory, filled only
/// from answers; a tenant nothing has answered for reads as not real.
/// </summary>
public static class KnownOrganisations
{
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<Guid, bool> Real = new();

    public static void Answered(Guid tenantId, bool? realOrganisation)
    {
        if (realOrganisation is { } answer)
        {
            // A null answer leaves what was known before; a false answer overwrites an earlier
            // true.
            Real[tenantId] = answer;
        }
    }

    public static bool IsReal(Guid tenantId)
    {
        return Real.TryGetValue(tenantId, out bool real) && real;
    }
}
