using System.Security;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;

namespace EvtaRel.Hybrid.Offline;

/// <summary>Deleting the files of an offline copy that was set aside.</summary>
/// <remarks>
/// A set-aside file's name is a fourteen-digit timestamp, a 32-digit hexadecimal id and the file's original path, joined with <c>-</c>.
/// </remarks>
internal static class SetAsideCopy
{
	/// <summary>How a set-aside file is named, with its original path.</summary>
	private static readonly Regex SetAsideName = new(@"^\d{14}-[0-9a-f]{32}-(?<path>.+)$", RegexOptions.CultureInvariant);

	/// <summary>The path prefixes of one copy's files.</summary>
	public static readonly IReadOnlyList<string> OfTheCopy =
	[
		"offline_keyring", "offline_aside-", "offline_meta", "offline_copy_",
	];

	/// <summary><see cref="OfTheCopy"/>, and the lists kept beside it.</summary>
	public static readonly IReadOnlyList<string> OfTheCopyAndItsLists =
	[
		.. OfTheCopy, "offline_picks", "offline_recent",
	];

	/// <remarks>
	/// Deletes every set-aside file in <paramref name="folder"/> whose original path begins with one of
	/// <paramref name="paths"/>. Answers false when the folder could not be listed or a file could not be deleted.
	/// </remarks>
	public static bool Delete(string folder, IReadOnlyList<string> paths, ILogger logger)
	{
		List<(string File, string Path)> files;
		try
		{
			// No folder means nothing is set aside, which counts as complete.
			if (!Directory.Exists(folder))
				return true;

			// Only names that match the pattern are ever deleted. For example,
			// 12345678901234-0123456789abcdef0123456789abcdef-offline_meta has the path
			// offline_meta. Uppercase hex does not match.
			files = Directory.EnumerateFiles(folder)
				.Select(file => (File: file, Match: SetAsideName.Match(Path.GetFileName(file))))
				.Where(f => f.Match.Success)
				.Select(f => (f.File, Path: f.Match.Groups["path"].Value))
				.ToList();
		}
		catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or SecurityException)
		{
			logger.LogWarning("The offline copy set aside could not be listed ({Exception})", exception.GetType().Name);
			return false;
		}

		var complete = true;
		foreach (var path in paths)
		{
			// Prefixes are compared ordinally and case-sensitively. A file matching two prefixes
			// is visited twice.
			foreach (var (file, _) in files.Where(f => f.Path.StartsWith(path, StringComparison.Ordinal)))
			{
				try
				{
					// The check skips a file already deleted under an earlier prefix or removed
					// since the listing.
					if (File.Exists(file))
						File.Delete(file);
				}
				catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
				{
					logger.LogWarning("A file of the offline copy set aside could not be deleted ({Exception})", exception.GetType().Name);
					// A failure does not stop the rest from being deleted.
					complete = false;
				}
			}
		}

		return complete;
	}
}
