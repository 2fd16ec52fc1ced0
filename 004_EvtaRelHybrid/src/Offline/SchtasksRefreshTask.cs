using System.Diagnostics;
using System.Text;
using Microsoft.Extensions.Logging;

namespace EvtaRel.Hybrid.Offline;

/// <summary>Drives <c>schtasks.exe</c>.</summary>
/// <remarks>
/// Host of <see cref="IRefreshTaskScheduler"/>. Drives schtasks and reads its exit code, and leaves the registration mark (<see cref="FileRefreshTaskMark"/>)
/// to the keeper.
/// </remarks>
internal sealed class SchtasksRefreshTask : IRefreshTaskScheduler
{
	private readonly ILogger<SchtasksRefreshTask>? _logger;
	private readonly string _user;

	public SchtasksRefreshTask(ILogger<SchtasksRefreshTask>? logger = null, string? userSid = null)
	{
		_logger = logger;
		_user = userSid ?? SingleInstance.CurrentUserKey();
	}

	/// <summary>Each user's own task.</summary>
	private string Name
		=> RefreshTaskDefinition.NameFor(_user);

	/// <remarks>
	/// The task exists, it does not, or schtasks gave no answer (<see langword="null"/>).
	/// </remarks>
	public bool? IsRegistered()
		=> Schtasks(["/Query", "/TN", Name], CallLimit) switch
	{
		0 => true,
		1 => false,
		_ => null
	};

	/// <summary>
	/// Makes at most two attempts and answers false only when both fail.
	/// </summary>
	public bool Register(string command)
	{
		// With the event triggers first, and without them if Task Scheduler refuses the task with them.
		foreach (var withEvents in new[] { true, false })
		{
			// Each attempt gets a fresh temporary file, so attempts and concurrent callers never
			// share one.
			var path = Path.Combine(Path.GetTempPath(), $"raldalio-refresh-task-{Guid.NewGuid():N}.xml");
			try
			{
				// DateTime.Now is local because StartBoundary is written without an offset and
				// read as local time.
				File.WriteAllText(path, RefreshTaskDefinition.Xml(command, _user,
					Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), DateTime.Now, withEvents), Encoding.Unicode);

				// /F replaces an existing task of the same name, so registering again updates the
				// task rather than failing.
				if (Schtasks(["/Create", "/TN", Name, "/XML", path, "/F"], CallLimit) == Ok)
				{
					_logger?.LogInformation("The offline refresh task was registered{Without}", withEvents ? string.Empty : " without its event triggers");
					return true;
				}
			}
			catch (Exception exception)
			{
				// Not logged as an error: it is retryable the next time there is something to save.
				_logger?.LogWarning("The offline refresh task could not be registered ({Exception})", exception.GetType().Name);
			}
			finally
			{
				try
				{
					// The file is removed after success too; failing to remove it does not change
					// the answer.
					File.Delete(path);
				}
				catch
				{
				}
			}
		}

		return false;
	}

	/// <remarks>
	/// A task that is not there is not an error.
	/// </remarks>
	public bool Remove(TimeSpan? limit = null)
	{
		var answer = limit;
		// With no limit, the task is queried first: a task known to be absent counts as removed,
		// and an unknown answer (null) still tries the delete.
		if (answer is not { } bound)
		{
			var registered = IsRegistered();
			return (registered is false) || Schtasks(["/Delete", "/TN", Name, "/F"], CallLimit) == Ok;
		}

		// With a limit, there is no query, so any nonzero exit, including for a task that is not
		// there, answers false.
		return Schtasks(["/Delete", "/TN", Name, "/F"], bound) == Ok;
	}

	/// <summary>Runs schtasks.exe and answers its exit code, or -1 when it could not be started or did not finish within <paramref name="limit"/>.</summary>
	private int Schtasks(IReadOnlyList<string> arguments, TimeSpan limit)
	{
		try
		{
			// Full path under the system folder, so PATH is not searched.
			var startInfo = new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, "schtasks.exe"))
			{
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			foreach (var argument in arguments)
				startInfo.ArgumentList.Add(argument);

			using var process = Process.Start(startInfo);
			if (process is null)
				return -1;

			// Both pipes are drained so schtasks cannot block on a full buffer and stall
			// WaitForExit.
			_ = process.StandardOutput.ReadToEndAsync();
			_ = process.StandardError.ReadToEndAsync();

			if (process.WaitForExit(limit))
				return process.ExitCode;

			try
			{
				// A run that timed out is killed and answers -1 whether or not the kill succeeds.
				process.Kill();
			}
			catch
			{
			}

			return -1;
		}
		catch (Exception exception)
		{
			_logger?.LogInformation("Task Scheduler could not be asked ({Exception})", exception.GetType().Name);
			return -1;
		}
	}

	/// <summary>How long any one schtasks.exe call is given.</summary>
	public static readonly TimeSpan CallLimit = TimeSpan.FromSeconds(10);

	private const uint Ok = 0;
}
