using System;
using System.Collections.Generic;
using Raldalio.Core.Offline;
using Raldalio.Core.Offline.Sealing;
using Microsoft.Extensions.Logging;

namespace Raldalio.Client.Offline.Items
{
	/// <summary>
	/// The settings the screen's reading of work held comes from: whether any of it can be
	/// discarded, and whether it ends by being erased.
	/// </summary>
	public sealed record HeldWorkEndSettings(bool NeedsYouDiscard, bool EraseAtEnd)
	{
		/// <summary>
		/// Used when no settings are given: no discards offered and nothing erased at the end.
		/// </summary>
		public static HeldWorkEndSettings Off { get; } = new(NeedsYouDiscard: false, EraseAtEnd: false);
	}

	/// <summary>
	/// What is typed on a held item, for showing it again.
	/// </summary>
	/// <param name="Title">The item's title exactly as typed; possibly blank.</param>
	/// <param name="Body">The item's body exactly as typed; possibly blank.</param>
	public sealed record HeldTypedText(string Title, string Body);

	/// <summary>
	/// A reading of the programme's held work that was set aside: whether the listing could be
	/// made at all, and when the items in it were set aside.
	/// </summary>
	/// <param name="Read">True when the listing could be made; false when it could not, so that
	/// nothing can be concluded from it.</param>
	/// <param name="SetAsideAtUtc">When each item in it was set aside, in UTC.</param>
	public sealed record HeldSetAsideRead(bool Read, IReadOnlyList<DateTime> SetAsideAtUtc)
	{
		/// <summary>
		/// A listing that was made and found nothing, unlike NotRead, where nothing can be
		/// concluded.
		/// </summary>
		public static HeldSetAsideRead None { get; } = new(Read: true, Array.Empty<DateTime>());

		public static HeldSetAsideRead NotRead { get; } = new(Read: false, Array.Empty<DateTime>());
	}

	/// <summary>
	/// No listing of held work set aside is available, so nothing can be concluded from it.
	/// </summary>
	public sealed class NoHeldItemsSetAside : IHeldItemsSetAside
	{
		public Task<HeldSetAsideRead> ListAsync(OfflineAccount account, CancellationToken cancellationToken = default) =>
			Task.FromResult(HeldSetAsideRead.NotRead);
	}

	/// <summary>
	/// Reads the names of held item units that were set aside: when each was set aside.
	/// </summary>
	public static class HeldSetAsideNames
	{
		// An item's unit: when it was set aside, the inbox's "today" then, and its id as the
		// writer minted it (lowercase hex, no dashes).
		private static readonly System.Text.RegularExpressions.Regex Item =
			new(@"^(?<at>\d{14})-[0-9a-f]{32}-items_\d{8}-[^/\\]+\.bin$",
				System.Text.RegularExpressions.RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));

		/// <summary>
		/// The UTC stamp an item's held-work name carries, or false when the name is not one
		/// the programme minted.
		/// </summary>
		public static bool TryItem(string? fileName, out DateTime setAsideAtUtc)
		{
			// Cleared first so a false return always leaves the default, not a part-parsed stamp.
			setAsideAtUtc = default;
			if (string.IsNullOrEmpty(fileName))
			{
				return false;
			}

			var match = Item.Match(fileName);
			// Both styles are needed: AssumeUniversal reads the bare stamp as UTC, and
			// AdjustToUniversal keeps the result's Kind as UTC instead of converting it to local
			// time.
			return match.Success &&
				DateTime.TryParseExact(match.Groups["at"].Value, "yyyyMMddHHmmss",
					System.Globalization.CultureInfo.InvariantCulture,
					System.Globalization.DateTimeStyles.AdjustToUniversal |
					System.Globalization.DateTimeStyles.AssumeUniversal, out setAsideAtUtc);
		}
	}

	/// <summary>
	/// The held-work end the screen asks while the offline workplace is off: none, so that no
	/// work, no marks, and no discards are offered while it is off.
	/// </summary>
	public sealed class NoHeldWorkEnd : IHeldWorkEnd
	{
		/// <inheritdoc />
		public bool Active => false;

		/// <inheritdoc />
		public bool DiscardAllowed => false;

		/// <inheritdoc />
		public bool EraseAtEnd => false;

		/// <inheritdoc />
		public DateTime UtcNow => DateTime.UtcNow;

		/// <inheritdoc />
		public IReadOnlyList<HeldItemView> DueToTell() => Array.Empty<HeldItemView>();

		/// <inheritdoc />
		public DateTime? FirstEraseUtc() => null;

		/// <inheritdoc />
		public Task<int> MarkToldAsync(IReadOnlyCollection<Guid> itemIds, CancellationToken cancellationToken = default) =>
			Task.FromResult(0);

		/// <inheritdoc />
		public Task<HeldTypedText?> TypedAsync(Guid itemId, CancellationToken cancellationToken = default) =>
			Task.FromResult<HeldTypedText?>(null);

		/// <inheritdoc />
		public void SendNow()
		{
			// Nothing to send with the workplace off.
		}

		/// <inheritdoc />
		public Task<HeldSetAsideRead> SetAsideAsync(CancellationToken cancellationToken = default) =>
			Task.FromResult(HeldSetAsideRead.NotRead);

		/// <inheritdoc />
		public Task<HeldDiscardOutcome> DiscardAsync(Guid itemId, CancellationToken cancellationToken = default) =>
			Task.FromResult(HeldDiscardOutcome.NotAllowed);
	}

	/// <summary>
	/// The held-work end the item screen asks once the workplace is on: what work the programme is
	/// holding and whether it can still be given up, marking it told, sending it on now, and
	/// reading what was typed when there is something to show it from.
	/// </summary>
	public sealed class HeldWorkEnd : IHeldWorkEnd
	{
		private readonly HeldWork _work;
		private readonly HeldItemStore _store;
		private readonly Outbox _outbox;
		private readonly ISessionStorage _session;
		private readonly IHeldItemsSetAside _setAside;
		private readonly HeldWorkEndSettings _settings;
		private readonly ILogger<HeldWorkEnd>? _logger;

		public HeldWorkEnd(HeldWork work, HeldItemStore store, Outbox outbox, ISessionStorage session,
			IHeldItemsSetAside setAside, HeldWorkEndSettings settings, ILogger<HeldWorkEnd>? logger = null)
		{
			_work = work ?? throw new ArgumentNullException(nameof(work));
			_store = store ?? throw new ArgumentNullException(nameof(store));
			_outbox = outbox ?? throw new ArgumentNullException(nameof(outbox));
			_session = session ?? throw new ArgumentNullException(nameof(session));
			// A missing listing source falls back to one that reports NotRead, so the screen never
			// takes "none set aside" from an absent source.
			_setAside = setAside ?? new NoHeldItemsSetAside();
			_settings = settings ?? HeldWorkEndSettings.Off;
			_logger = logger;
		}

		/// <inheritdoc />
		public bool Active => true;

		/// <inheritdoc />
		public bool DiscardAllowed => _settings.NeedsYouDiscard;

		/// <inheritdoc />
		public bool EraseAtEnd => _settings.EraseAtEnd;

		/// <inheritdoc />
		public DateTime UtcNow => _store.Clock.GetUtcNow().UtcDateTime;

		/// <inheritdoc />
		public IReadOnlyList<HeldItemView> DueToTell() =>
			OfflineAccount.Of(_session) is { } account
				? _work.DueToTell(UtcNow)
				: Array.Empty<HeldItemView>();

		/// <inheritdoc />
		public DateTime? FirstEraseUtc() =>
			OfflineAccount.Of(_session) is { } account ? _work.FirstErase(UtcNow) : null;

		/// <inheritdoc />
		public async Task<int> MarkToldAsync(IReadOnlyCollection<Guid> itemIds, CancellationToken cancellationToken = default)
		{
			ArgumentNullException.ThrowIfNull(itemIds);
			// An empty set or no account does no store work and reports nothing told.
			if (itemIds.Count == 0 || OfflineAccount.Of(_session) is not { } account)
			{
				return 0;
			}

			var told = await _store.MarkToldAsync(account, itemIds, cancellationToken).ConfigureAwait(false);
			// The held work is only re-read when a mark actually took, so the due list drops what
			// was just told.
			if (told > 0)
			{
				await _work.ReadAsync(cancellationToken).ConfigureAwait(false);
			}

			return told;
		}

		/// <inheritdoc />
		public async Task<HeldTypedText?> TypedAsync(Guid itemId, CancellationToken cancellationToken = default)
		{
			if (OfflineAccount.Of(_session) is not { } account)
			{
				return null;
			}

			try
			{
				var listing = await _store.ReadAsync(account, cancellationToken).ConfigureAwait(false);
				// An item no longer in the listing, say one sent or discarded meanwhile, shows
				// nothing rather than failing.
				if (listing.Items.FirstOrDefault(entry => entry.Record.ItemId == itemId) is not { } held)
				{
					return null;
				}

				var parts = await _store.OpenNoteAsync(account, held, cancellationToken).ConfigureAwait(false);
				return parts.Succeeded
					? new HeldTypedText(parts.Value!.Typed.Title ?? string.Empty, parts.Value.Typed.Body ?? string.Empty)
					: null;
			}
			catch (Exception ex) when (ex is not OperationCanceledException)
			{
				_logger?.LogWarning("What was typed for a held item could not be read ({Exception})", ex.GetType().Name);
				return null;
			}
		}

		/// <inheritdoc />
		public void SendNow() => _outbox.SendAfter(TimeSpan.Zero);

		/// <inheritdoc />
		public async Task<HeldSetAsideRead> SetAsideAsync(CancellationToken cancellationToken = default)
		{
			if (OfflineAccount.Of(_session) is not { } account)
			{
				return HeldSetAsideRead.NotRead;
			}

			try
			{
				return await _setAside.ListAsync(account, cancellationToken).ConfigureAwait(false);
			}
			catch (Exception ex) when (ex is not OperationCanceledException)
			{
				_logger?.LogWarning("Held work set aside could not be listed ({Exception})", ex.GetType().Name);
				return HeldSetAsideRead.NotRead;
			}
		}

		/// <inheritdoc />
		public async Task<HeldDiscardOutcome> DiscardAsync(Guid itemId, CancellationToken cancellationToken = default)
		{
			// Checked before anything else, so with discards off nothing is touched even for an
			// item being sent.
			if (!_settings.NeedsYouDiscard)
			{
				return HeldDiscardOutcome.NotAllowed;
			}

			// Never discard the thing being sent now. Re-checked below, where the sending can
			// also have been started in between.
			if (_outbox.Sending == itemId)
			{
				return HeldDiscardOutcome.BeingSent;
			}

			// True means the item was removed. False is told apart by looking again at what is
			// sending, since the send may have begun while the discard ran.
			if (await _work.DiscardAsync(itemId, cancellationToken).ConfigureAwait(false))
			{
				return HeldDiscardOutcome.Gone;
			}

			return _outbox.Sending == itemId ? HeldDiscardOutcome.BeingSent : HeldDiscardOutcome.Rewritten;
		}
	}
}
