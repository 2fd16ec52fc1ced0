using Raldalio.Core.Offline;

namespace Raldalio.Client.Offline.Items
{
	/// <summary>
	/// What the item screen reads while the offline workplace is off. The counts are the ones the
	/// workplace last left, with nothing behind them able to send.
	/// </summary>
	public sealed class HeldWorkCountsWhileOff : IHeldWorkCounts
	{
		private readonly HeldItemStore _store;

		public HeldWorkCountsWhileOff(HeldItemStore store)
		{
			_store = store ?? throw new ArgumentNullException(nameof(store));
		}

		public async Task<HeldWorkCounts> CountsAsync(OfflineAccount account, CancellationToken cancellationToken = default)
		{
			var counts = await _store.CountsAsync(account, cancellationToken).ConfigureAwait(false);
			// The store's counts are kept as they are, but nothing can send while the workplace is
			// off, so the sendable count is forced to zero rather than showing work as about to
			// go.
			return counts with { CanStillSend = 0 };
		}
	}
}
