using Raldalio.Core.Offline.Sealing;

namespace Raldalio.Core.Offline.Copy;

/// <summary>
/// The seal scopes the copy's files and an account's local files on a device are sealed under.
/// </summary>
public static class OfflineScopes
{
    /// <summary>The copy's scope: tenant, account and the device the register knows.</summary>
    public static SealScope Copy(Guid tenantId, Guid accountId, Guid registerDeviceId) =>
        new(Checked(tenantId, nameof(tenantId)), Checked(accountId, nameof(accountId)), Checked(registerDeviceId, nameof(registerDeviceId)));

    /// <summary>
    /// One account's local files on this device, keyed by the device's machine id.
    /// </summary>
    public static SealScope Local(Guid tenantId, Guid accountId, Guid machineId) =>
        new(Checked(tenantId, nameof(tenantId)), Checked(accountId, nameof(accountId)), Checked(machineId, nameof(machineId)));

    /// <summary>
    /// An empty id would let unrelated accounts or devices share one seal scope.
    /// </summary>
    private static Guid Checked(Guid id, string name)
    {
        if (id == Guid.Empty)
        {
            throw new ArgumentException("A scope never holds an empty id.", name);
        }
        return id;
    }
}
