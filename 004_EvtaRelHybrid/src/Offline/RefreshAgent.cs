using System.Diagnostics;
using System.Globalization;

namespace EvtaRel.Hybrid.Offline;

/// <summary>The marker that records which process is the running refresh agent.</summary>
internal static class RefreshAgent
{
	/// <summary>The marker file. It names a process by its id and start time, so a leftover from a crash never matches a later process.</summary>
	public static string FilePath
		=> Path.Combine(LocalDataFolder.Root, "agent.pid");

	/// <summary>Records this process as the running agent.</summary>
	/// <remarks>A marker that cannot be written is not an error.</remarks>
	public static void MarkThisProcess()
	{
		try
		{
			using var process = Process.GetCurrentProcess();
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
			// Start time is stored in UTC ticks so a time zone change between writing and reading
			// cannot break the match.
			File.WriteAllText(FilePath, Format(process.Id, process.StartTime.ToUniversalTime()));
		}
		catch
		{
		}
	}

	/// <summary>Forgets the running agent. Not an error when the call fails -- see <see cref="MarkThisProcess"/>.</summary>
	public static void Clear()
	{
		try
		{
			File.Delete(FilePath);
		}
		catch
		{
		}
	}

	/// <summary>Whether the process recorded there is <paramref name="process"/> -- the same id and started at the same moment.</summary>
	public static bool IsRunningRefresh(Process process)
	{
		try
		{
			// A missing, unreadable or malformed marker answers false, so it never claims a
			// process.
			return File.Exists(FilePath) && Matches(File.ReadAllText(FilePath), process.Id, process.StartTime.ToUniversalTime());
		}
		catch
		{
			return false;
		}
	}

	/// <summary>The identity of a process: its id and when it began.</summary>
	internal static string Format(int processId, DateTime startedUtc)
		=> string.Create(CultureInfo.InvariantCulture, $"{processId} {startedUtc.Ticks}");

	/// <remarks>
	/// The start times are compared to within a second, because the recorded and the read start time need not agree to the tick.
	/// </remarks>
	internal static bool Matches(string? text, int processId, DateTime startedUtc)
	{
		// One second is 10,000,000 ticks: a difference of 9,999,999 matches, while exactly
		// 10,000,000 does not, because the test is strict.
		const long tolerance = TimeSpan.TicksPerSecond;

		// Trim drops a trailing newline. Null text gives null parts and answers false.
		// NumberStyles.None rejects signs and inner spaces, so "-5 123" fails.
		var parts = text?.Trim().Split(' ');
		return parts is { Length: 2 }
			&& int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out var id) && id == processId
			&& long.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out var ticks)
			&& Math.Abs(ticks - startedUtc.Ticks) < tolerance;
	}
}
