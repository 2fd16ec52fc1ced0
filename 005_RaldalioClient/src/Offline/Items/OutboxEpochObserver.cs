using Raldalio.Core.Offline;

namespace Raldalio.Client.Offline.Items
{
	/// <summary>
	/// The observation arm of epoch recovery: a reply under an epoch for the account in hand
	/// gets the sent journal hearing of it, and a recovery send is fired when the journal says
	/// the past needs a pass.
	/// </summary>
	public sealed class OutboxEpochObserver : IOfflineEpochObserver
	{
		private readonly SentJournal _journal;
		private readonly Outbox _outbox;
		private readonly ISessionStorage _session;

		public OutboxEpochObserver(SentJournal journal, Outbox outbox, ISessionStorage session)
		{
			_journal = journal;
			_outbox = outbox;
			_session = session;
		}

		public async Task SeenAsync(OfflineAccount account, EpochSaid said, CancellationToken cancellationToken = default)
		{
			// A reply for an account other than the one signed in now is ignored, so another
			// account's journal is never touched.
			if (said is null || OfflineAccount.Of(_session) != account)
			{
				return;
			}

			SentJournalRead read;
			try
			{
				read = await _journal.ReadAsync(account, cancellationToken).ConfigureAwait(false);
			}
			catch (Exception ex) when (ex is not OperationCanceledException)
			{
				return; // recovery is best effort
			}

			// A journal this build does not own is left alone; no send is fired for it.
			if (read.NotThisBuilds)
			{
				return;
			}

			if (!read.Read)
			{
				// A sent journal that could not be read gets a recovery send.
				_outbox.SendAfterRecoveryWhileOnline();
				return;
			}

			// Nothing to do when the epoch was already heard and checked against, and no start
			// is newly known.
			if (read.File.HasHeard(said) && read.File.CheckedAgainst(said) && !(said.StartId is not null && read.File.Start is null))
			{
				return;
			}

			// First guess from the unlocked read. It is replaced by the decision under the lock
			// when the change goes through.
			var needsPass = read.File.Entries.Any(entry => entry.State == SentJournalState.Sent)
				&& !read.File.CheckedAgainst(said);

			try
			{
				var passUnderLock = false;
				if (await _journal.TryChangeNowAsync(
					account,
					file =>
					{
						var heard = file.Hearing(said);
						if (!file.Entries.Any(entry => entry.State == SentJournalState.Sent))
						{
							// Nothing sent is waiting for a look: only the epoch and the start
							// are taken, so that what is sent next is sent under them.
							return heard with { Epoch = said.EpochId, Start = said.StartId ?? file.Start };
						}

						// Decided again under the lock, since the file can have changed since the read.
						passUnderLock = !file.CheckedAgainst(said);
						// With no pass needed, a start already on file is kept and the said one
						// fills it only when absent.
						return passUnderLock ? heard : heard with { Start = file.Start ?? said.StartId };
					},
					cancellationToken).ConfigureAwait(false))
				{
					// Kept as the unlocked guess if the change could not be made.
					needsPass = passUnderLock;
				}
			}
			catch (Exception ex) when (ex is not OperationCanceledException)
			{
				// As above: best effort
			}

			if (needsPass)
			{
				_outbox.SendAfterRecoveryWhileOnline();
			}
		}
	}
}
