namespace Raldalio.Client.Offline;

/// <summary>
/// The one account on this computer whose offline copy and held work are meant: an
/// organisation and a user account within it.
/// </summary>
public readonly record struct OfflineAccount(Guid TenantId, Guid AccountId)
{
    /// <summary>Both ids are known; nothing is read or written for an account that is not.</summary>
    public bool IsComplete => TenantId != Guid.Empty && AccountId != Guid.Empty;

    /// <summary>The account's own folder name, the same on every run.</summary>
    public string Folder => $"{TenantId:N}-{AccountId:N}";

    /// <summary>The account signed in now, or null when there is no whole session.</summary>
    public static OfflineAccount? Of(ISessionStorage session)
        => session.TenantId is { } tenant && session.UserAccountId is { } account
            ? new OfflineAccount(tenant, account)
            : null;
}
