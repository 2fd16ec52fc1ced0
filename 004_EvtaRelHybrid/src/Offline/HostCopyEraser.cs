using Raldalio.Client.Offline;
using EvtaRel.UI.Services.OfflineSignIn;
using Microsoft.Extensions.Logging;

namespace EvtaRel.Hybrid.Offline;

/// <summary>
/// Erases an account's offline copy through the store, then removes the
/// files the store leaves behind on the disk.
/// </summary>
/// <remarks>
/// A <c>false</c> says something of the copy may still be on the disk.
/// </remarks>
internal sealed class HostCopyEraser : IOfflineCopyEraser
{
	private readonly IOfflineCopyEraser _store;
	private readonly IOfflineFiles _files;
	private readonly ILogger<HostCopyEraser>? _logger;

	public HostCopyEraser(
		IOfflineCopyEraser store,
		IOfflineFiles files,
		ILogger<HostCopyEraser>? logger = null)
	{
		_logger = logger;
		_store = store ?? throw new ArgumentNullException(nameof(store));
		_files = files ?? throw new ArgumentNullException(nameof(files));
	}

	/// <summary>
	/// The eraser the copy's record is dropped by.
	/// </summary>
	public IOfflineCopyEraser Store => _store;

	public async Task<bool> EraseCopyAsync(
		VaultAccount account, OfflineEraseReason reason,
		CancellationToken cancellationToken = default)
	{
		// The store drops the record first; the leftover files are cleaned even when it reports
		// false, so a failed erase still removes what it can.
		bool erased =
			await _store
				.EraseCopyAsync(account, reason, cancellationToken)
				.ConfigureAwait(false);
		// Only the host's own file store knows its folders; any other store answers with the
		// store's result alone.
		if (_files is not OfflineDataFiles files)
			return erased;
		bool cut = await files
			.DeleteCutCopyWritesAsync(
				new OfflineAccount(
					account.TenantId, account.AccountId),
				cancellationToken)
			.ConfigureAwait(false);
		if (!cut)
		{
			_logger?.LogWarning(
				"Writes of the offline copy cut short could not all " +
					"be deleted yet ({Reason})",
				reason);
		}
		// And the set-aside folder – the files that were moved aside
		// instead of deleted. Another place the account's files stand.
		bool setAside = await files
			.DeleteSetAsideCopyAsync(
				new OfflineAccount(
					account.TenantId, account.AccountId),
				cancellationToken)
			.ConfigureAwait(false);
		if (!setAside)
		{
			_logger?.LogWarning(
				"The offline copy set aside could not all be " +
					"deleted yet ({Reason})",
				reason);
		}

		// True only when the record and both kinds of leftovers are gone; any one failure says
		// part of the copy may remain.
		return erased && cut && setAside;
	}
}
