/*
 * Declares the per-device key store for offline use: a nullable machine id, a content key and a
 * naming key per account, each read under an OfflineKeyUse that defaults to ReadOrMake, and a
 * Forget that returns bool.
 */
using Raldalio.Core.Offline.Sealing;
using System.Security.Cryptography;

namespace Raldalio.Client.Offline;

/// <summary>What its users ask of MemoryOfflineLocalKeys and the other implementations.</summary>
public interface IOfflineLocalKeys
{
    Task<Guid?> MachineIdAsync(CancellationToken cancellationToken = default);
    Task<ContentKey?> LocalKeyAsync(OfflineAccount account, OfflineKeyUse use = OfflineKeyUse.ReadOrMake, CancellationToken cancellationToken = default);
    Task<byte[]?> NamingKeyAsync(OfflineAccount account, OfflineKeyUse use = OfflineKeyUse.ReadOrMake, CancellationToken cancellationToken = default);
    Task<bool> ForgetAsync(OfflineAccount account, CancellationToken cancellationToken = default);
}
