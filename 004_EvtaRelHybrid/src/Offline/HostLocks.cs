using Raldalio.Client.Offline;

namespace EvtaRel.Hybrid.Offline;

/// <summary>
/// Exclusion between the host's processes, by named Windows mutexes.
/// </summary>
/// <remarks>
/// <para>
/// Mutexes are thread-owned: what takes one is released by the thread
/// that took it. For a hold handed to an awaiting caller, a dedicated
/// thread takes the mutex, holds it until the hold is disposed, and
/// releases it there.
/// </para>
/// <para>
/// A process can be killed while holding one. The next holder then
/// finds it abandoned, and is given it as they asked.
/// </para>
/// </remarks>
internal static class HostLocks
{
	/// <summary>
	/// The name's part shared by every mutex this host takes. A
	/// <c>Local\</c> name is scoped to the Windows session.
	/// </summary>
	public const string Prefix = @"Local\EvtaRel.Offline.";

	/// <summary>
	/// Runs the body once the named mutex is held, and releases it
	/// when the body is done. <c>false</c> when the mutex could not
	/// be taken within the time.
	/// </summary>
	public static bool TryRun(string name, TimeSpan wait, Action body)
	{
		// A wait the shared rules refuse is answered as not taken, before any mutex is opened.
		if (!OfflineLocks.IsWait(wait))
			return false;
		Mutex mutex;
		try
		{
			mutex = new Mutex(initiallyOwned: false, name: name);
		}
		catch (Exception)
		{
			// A name that cannot be opened, for instance one held by another kind of object,
			// counts as busy rather than throwing.
			return false;
		}

		using (mutex)
		{
			if (!Take(mutex, wait, CancellationToken.None))
				return false;
			try
			{
				body();
				return true;
			}
			finally
			{
				// Released on this same thread, since the body runs synchronously between take and
				// release.
				mutex.ReleaseMutex();
			}
		}
	}

	/// <summary>
	/// Takes the named mutex on a thread of its own and hands back a
	/// hold that releases it when disposed. <c>null</c> when the mutex
	/// could not be taken within the time.
	/// </summary>
	public static Task<IDisposable?> TryTakeAsync(
		string name, TimeSpan wait, CancellationToken cancellationToken)
	{
		// An already cancelled caller gets a cancelled task and no thread is started.
		if (cancellationToken.IsCancellationRequested)
			return Task.FromCanceled<IDisposable?>(cancellationToken);
		if (!OfflineLocks.IsWait(wait))
			return Task.FromResult<IDisposable?>(null);

		var taken =
			new TaskCompletionSource<IDisposable?>(
				TaskCreationOptions.RunContinuationsAsynchronously);
		// The hold itself is the value handed back; disposing it wakes the thread that owns the
		// mutex.
		var hold = new Hold();
		// A dedicated thread, not the thread pool, because it blocks for as long as the hold lives
		// and must be the one to release.
		var work = new Thread(() =>
			hold.Run(name, wait, cancellationToken, taken))
		{
			IsBackground = true, Name = "EvtaRel offline lock",
		};
		work.Start();
		return taken.Task;
	}

	/// <summary>
	/// Takes the mutex. A <see cref="CancellationToken"/> that can be
	/// cancelled is waited on alongside the mutex, so a caller that
	/// left is not waited for.
	/// <para>
	/// Abandoned is taken as given.
	/// </para>
	/// </summary>
	private static bool Take(
		Mutex mutex, TimeSpan wait, CancellationToken cancellationToken)
	{
		try
		{
			if (!cancellationToken.CanBeCanceled)
				return mutex.WaitOne(wait);
			// Index 0 is the mutex; 1 means the caller cancelled and WaitTimeout means the time
			// ran out, both as not taken.
			int reached =
				WaitHandle.WaitAny(
					[mutex, cancellationToken.WaitHandle], wait);
			return reached == 0;
		}
		// An abandoned mutex is taken: given over, as asked for.
		catch (AbandonedMutexException)
		{
			return true;
		}
		catch (ObjectDisposedException)
		{
			// A cancellation source disposed while waiting closes its handle; that is answered as
			// not taken.
			return false;
		}
	}

	/// <summary>
	/// The taken mutex's holding and its release.
	/// </summary>
	private sealed class Hold : IDisposable
	{
		private readonly ManualResetEventSlim _letGo = new(false);
		/// <summary>
		/// 0 until the first Dispose, so later ones do not touch the event again.
		/// </summary>
		private int _disposed;

		public void Run(
			string name, TimeSpan wait, CancellationToken cancellationToken,
			TaskCompletionSource<IDisposable?> taken)
		{
			Mutex? mutex = null;
			bool taking = false;
			try
			{
				mutex = new Mutex(initiallyOwned: false, name: name);
				taking = Take(mutex, wait, cancellationToken);
				if (!taking)
				{
					// A caller that asked to be let go sees the
					// cancellation it knows; otherwise the answer is
					// busy.
					if (cancellationToken.IsCancellationRequested)
						taken.TrySetCanceled(cancellationToken);
					else
						taken.TrySetResult(null);
					return;
				}
				// The mutex is held until the hold is disposed.
				if (taken.TrySetResult(this))
					_letGo.Wait();
			}
			// A mutex the thread could not take at all is answered as
			// busy.
			catch (Exception)
			{
				taken.TrySetResult(null);
			}
			finally
			{
				if (taking)
				{
					// Release only what this thread took; it is the thread that took it, as a
					// mutex requires.
					try { mutex!.ReleaseMutex(); }
					// The mutex is not owned by this thread.
					catch (ApplicationException) { }
				}
				mutex?.Dispose();
				// Disposed here, after the wait, so a Dispose that comes later finds its Set on a
				// disposed event.
				_letGo.Dispose();
			}
		}

		public void Dispose()
		{
			if (Interlocked.Exchange(ref _disposed, 1) == 0)
				_letGo.Set();
		}
	}
}
