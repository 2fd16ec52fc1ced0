namespace EvtaRel.Hybrid.Offline;

/// <summary>The Task Scheduler job that runs <c>--offline-refresh</c>.</summary>
internal interface IRefreshTaskScheduler
{
	/// <summary>Whether the task is there; null when Task Scheduler could not be asked.</summary>
	bool? IsRegistered();

	bool Register(string command);

	bool Remove(TimeSpan? limit = null);
}

/// <summary>The mark this host leaves once it has registered the task.</summary>
internal interface IRefreshTaskMark
{
	bool IsSet { get; }

	void Set();

	void Clear();
}

/// <summary>What <see cref="RefreshTaskKeeper"/> does with the task.</summary>
internal enum RefreshTaskStep
{
	Nothing,
	Keep,
	Remove,
}
