using Microsoft.Extensions.Logging;

namespace EvtaRel.Hybrid.Offline;

/// <summary>Keeps the refresh Task Scheduler job registered whenever it has work to do.</summary>
internal sealed class RefreshTaskKeeper
{
	private readonly IRefreshTaskScheduler _scheduler;
	private readonly IRefreshTaskMark _mark;
	private readonly ILogger<RefreshTaskKeeper>? _logger;

	public RefreshTaskKeeper(IRefreshTaskScheduler scheduler, IRefreshTaskMark mark, ILogger<RefreshTaskKeeper>? logger = null)
	{
		_scheduler = scheduler;
		_mark = mark;
		_logger = logger;
	}

	/// <summary>The step <see cref="KeepAsync"/> takes.</summary>
	/// <remarks>
	/// Keep when the setting is on and there is an enrolment; nothing when the setting is off and no task is marked; remove otherwise.
	/// </remarks>
	public static RefreshTaskStep Decide(bool settingOn, bool anyEnrolment, bool marked)
		=> settingOn && anyEnrolment ? RefreshTaskStep.Keep
		: !settingOn && !marked ? RefreshTaskStep.Nothing
		: RefreshTaskStep.Remove;

	/// <remarks>
	/// <paramref name="anyEnrolment"/> is awaited only when
	/// <paramref name="settingOn"/>. A failure is logged and answered with
	/// <see cref="RefreshTaskStep.Nothing"/> rather than thrown.
	/// </remarks>
	public async Task<RefreshTaskStep> KeepAsync(bool settingOn, Func<Task<bool>> anyEnrolment, string command)
	{
		try
		{
			// Short-circuits: anyEnrolment is never called when the setting is off.
			var any = settingOn && await anyEnrolment().ConfigureAwait(false);
			// Setting on with no enrolment removes even when nothing is marked; setting off with a
			// mark removes too.
			var step = Decide(settingOn, any, _mark.IsSet);

			switch (step)
			{
				case RefreshTaskStep.Keep:
					// With no command the step is still reported as Keep, but nothing is
					// registered and the mark is left as it was.
					if (string.IsNullOrEmpty(command))
						break;

					// The mark moves only when the task does; a refusal or a failure is tried again next time.
					if (_scheduler.IsRegistered() is true || _scheduler.Register(command))
						_mark.Set();
					break;
				case RefreshTaskStep.Remove:
					if (_scheduler.Remove())
						_mark.Clear();
					break;
			}

			// The decided step is answered even when the scheduler call failed.
			return step;
		}
		catch (Exception exception)
		{
			_logger?.LogWarning("The offline refresh task could not be kept ({Exception})", exception.GetType().Name);
			// Nothing is answered even if a scheduler call already ran before the exception.
			return RefreshTaskStep.Nothing;
		}
	}
}
