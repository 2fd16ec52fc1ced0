namespace Raldalio.Client;

/// <summary>
/// In-memory implementation of session storage for Blazor WebAssembly.
/// This implementation does not persist data across page refreshes, but that's
/// intentional for WASM applications which typically don't require persistent browser sessions.
/// </summary>
public class SessionStorage : ISessionStorage
{
    /// <summary>
    /// Gets or sets the current session identifier.
    /// </summary>
    public Guid? SessionId { get; private set; }

    /// <summary>
    /// Gets or sets the current user's account ID.
    /// </summary>
    public Guid? UserAccountId { get; private set; }

    /// <summary>
    /// Gets or sets the current user's username.
    /// </summary>
    public string? UserName { get; private set; }

    /// <summary>
    /// Gets or sets the current tenant ID.
    /// </summary>
    public Guid? TenantId { get; private set; }

    /// <summary>The remembered login ticket, held in memory like the rest of the session.</summary>
    public string? LoginTicket { get; private set; }

    /// <inheritdoc/>
    public event Action? SessionChanged;

    /// <summary>
    /// Sets the current session information.
    /// </summary>
    /// <param name="sessionId">The unique session identifier.</param>
    /// <param name="userAccountId">Optional user account identifier. If not provided, previous value is retained.</param>
    /// <param name="userName">Optional username. If not provided, previous value is retained.</param>
    /// <param name="tenantId">Optional tenant identifier. If not provided, previous value is retained.</param>
    public void SetSession(Guid sessionId, Guid? userAccountId = default, string? userName = default, Guid? tenantId = default)
    {
        // Only a different session id raises SessionChanged; updating the other fields alone does
        // not.
        bool changed = SessionId != sessionId;
        SessionId = sessionId;
        if (userAccountId.HasValue)
            UserAccountId = userAccountId;
        if (userName is not null)
            UserName = userName;
        if (tenantId.HasValue)
            TenantId = tenantId;
        if (changed)
            RaiseSessionChanged();
    }

    /// <summary>
    /// Updates the user's display name in the existing session. Unlike the other setters, a
    /// blank value is ignored rather than written.
    /// </summary>
    /// <param name="userName">The display name; blank values are ignored.</param>
    public void SetUserName(string? userName)
    {
        // Unlike SetSession, whitespace-only names are also ignored, and no change event is
        // raised.
        if (!string.IsNullOrWhiteSpace(userName))
        {
            UserName = userName;
        }
    }

    /// <summary>Remembers the device's login ticket; it is cleared together with the session.</summary>
    public void SetLoginTicket(string? loginTicket) => LoginTicket = loginTicket;

    /// <summary>
    /// Clears all session information.
    /// </summary>
    public void ClearSession()
    {
        SessionId = null;
        UserAccountId = null;
        UserName = null;
        TenantId = null;
        LoginTicket = null;
        // Raised even when no session was set.
        RaiseSessionChanged();
    }

    private void RaiseSessionChanged()
    {
        if (SessionChanged is not { } handler)
        {
            return;
        }

        // Each listener is called on its own so one failing does not stop the rest.
        foreach (var handlerItem in handler.GetInvocationList().Cast<Action>())
        {
            try
            {
                handlerItem();
            }
            catch
            {
                // A listener must not fault the session change that called it.
            }
        }
    }
}
