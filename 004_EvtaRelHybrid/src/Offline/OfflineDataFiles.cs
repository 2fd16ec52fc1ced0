/*
 * Keeps each account's offline files on the local disk, resolving every path through TryFull or an
 * IsInside check so it stays within the account's folder under the root. Each file operation runs
 * through Run on the thread pool, where an exception the operation does not catch itself is logged
 * and turned into that operation's failure value instead of a faulted task. Writes are read back
 * and compared before they count as kept, and a failed write removes any ".partial" file beside
 * its target. HostCopyEraser calls the cut-write and set-aside deletions after the store has
 * erased a copy, and locks are named mutexes taken through HostLocks.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using Raldalio.Client.Offline;
using Microsoft.Extensions.Logging;

namespace EvtaRel.Hybrid.Offline;

/// <summary>
/// The offline store's files, on the machine.
/// </summary>
/// <remarks>
/// Each account's files live in a folder of its own under the store's
/// root; every path is checked to stay inside that folder.
/// </remarks>
public sealed class OfflineDataFiles : IOfflineFiles
{
	/// <summary>
	/// Written with '/' and converted to the platform separator where used; the set-aside folder
	/// sits under the root itself, beside the account folders rather than inside one.
	/// </summary>
	private const string CopyFolder = "offline/copy/";
	private const string SetAsideFolder = "quarantine/";
	/// <summary>
	/// HRESULTs that IsDiskFull compares an IOException's HResult against, to tell a full disk from
	/// other write failures.
	/// </summary>
	private const int ErrorHandleDiskFull = unchecked((int)0x80070027);
	private const int ErrorDiskFull = unchecked((int)0x80070070);

	private readonly ILogger<OfflineDataFiles> _logger;

	/// <summary>
	/// Where every account's folder is.
	/// </summary>
	private readonly string _root;

	/// <summary>
	/// The start of every lock name this store takes.
	/// </summary>
	private readonly string _lockPrefix;

	/// <summary>
	/// The accounts' files, under the app's own data folder, locked
	/// under the host's prefix.
	/// </summary>
	public OfflineDataFiles(ILogger<OfflineDataFiles> logger)
		: this(logger, LocalDataFolder.Root, HostLocks.Prefix)
	{
	}

	/// <summary>
	/// A store whose folder is not the app's data folder, under a lock
	/// prefix of its own.
	/// </summary>
	internal OfflineDataFiles(
		ILogger<OfflineDataFiles> logger, string root, string lockPrefix)
	{
		_logger = logger;
		// Made full once here, so the prefix comparisons in IsInside compare full paths with full
		// paths.
		_root = Path.GetFullPath(root);
		_lockPrefix = lockPrefix;
	}

	/// <summary>
	/// The account's folder under the store's root.
	/// </summary>
	internal string AccountFolder(OfflineAccount account) =>
		Path.Combine(_root, account.Folder);

	public Task<Raldalio.Client.Offline.OfflineWrite> WriteAsync(
		OfflineAccount account, string path,
		ReadOnlyMemory<byte> bytes,
		CancellationToken cancellationToken = default)
	{
		// Taken before the call returns its task.
		byte[] copy = bytes.ToArray();
		// The bytes are copied first because the caller's memory may change once this returns, and
		// the same copy is what the read-back is compared against.
		return Run(() =>
		{
			if (!TryFull(account, path, out var full))
			{
				return OfflineWrite.NotKept(
					"The path is not one this store keeps.");
			}
			try
			{
				// Ensure acts only when the account folder is missing, so the protected access
				// rules are set at creation; the subfolders created next inherit them.
				PrivateFolder.Ensure(AccountFolder(account));
				Directory.CreateDirectory(Path.GetDirectoryName(full)!);
				DurableFile.WriteAllBytes(full, copy);
			}
			catch (IOException ex) when (IsDiskFull(ex))
			{
				_logger.LogWarning(
					"An offline file was not kept: the disk is full");
				// DeleteCutWrite only logs if it fails, so the answer stays NotKept either way.
				DeleteCutWrite(full);
				return OfflineWrite.NotKept(
					"There is not enough free space.");
			}
			catch (Exception ex) when (
				ex is IOException or UnauthorizedAccessException
					or InvalidOperationException)
			{
				_logger.LogWarning(
					"An offline file was not kept ({Exception})",
					ex.GetType().Name);
				DeleteCutWrite(full);
				return OfflineWrite.NotKept(
					"The disk refused the write.");
			}
			// What was written is read back before it counts as kept.
			try
			{
				// A byte-for-byte comparison of the whole file; an empty write counts as Done when
				// the file reads back empty.
				return File.ReadAllBytes(full).AsSpan().SequenceEqual(copy)
					? OfflineWrite.Done
					: OfflineWrite.NotKept(
						"The file read back different from what was written.");
			}
			catch (Exception ex) when (
				ex is IOException or UnauthorizedAccessException)
			{
				_logger.LogWarning(
					"An offline file could not be read back ({Exception})",
					ex.GetType().Name);
				return OfflineWrite.NotKept(
					"The file read back different from what was written.");
			}
		},
		OfflineWrite.NotKept(
			"The disk refused the write."),
		cancellationToken);
	}

	public Task<Raldalio.Client.Offline.OfflineRead> ReadAsync(
		OfflineAccount account, string path,
		CancellationToken cancellationToken = default) =>
			Run(() =>
			{
				if (!TryFull(account, path, out var full))
				{
					return OfflineRead.Failed(
						"The path is not one this store keeps.");
				}
				try
				{
					// A missing file is Absent, not a failure; the catch below covers a file or
					// folder that disappears between the Exists check and the read.
					return File.Exists(full)
						? OfflineRead.Of(File.ReadAllBytes(full))
						: OfflineRead.Absent;
				}
				catch (Exception ex) when (
					ex is FileNotFoundException or DirectoryNotFoundException)
				{
					return OfflineRead.Absent;
				}
				catch (Exception ex) when (
					ex is IOException or UnauthorizedAccessException)
				{
					_logger.LogWarning(
						"An offline file could not be read ({Exception})",
						ex.GetType().Name);
					return OfflineRead.Failed("The file could not be read.");
				}
			}, OfflineRead.Failed(
				"The file could not be read."),
				cancellationToken);

	public Task<bool> DeleteAsync(
		OfflineAccount account, string path,
		CancellationToken cancellationToken = default) =>
			Run(() =>
			{
				if (!TryFull(account, path, out var full))
				{
					return false;
				}
				try
				{
					// Deleting a file that is not there counts as done, so this returns true when
					// neither the file nor its ".partial" existed.
					if (File.Exists(full))
						File.Delete(full);

					// A write cut short goes with the file.
					string partial = full + ".partial";
					if (File.Exists(partial))
						File.Delete(partial);

					return true;
				}
				catch (Exception ex) when (
					ex is IOException or UnauthorizedAccessException)
				{
					_logger.LogWarning(
						"An offline file could not be deleted ({Exception})",
						ex.GetType().Name);
					return false;
				}
			}, false, cancellationToken);

	/// <summary>
	/// Deletes the writes of the account's copy that were cut short.
	/// <c>true</c> only when none is left.
	/// </summary>
	internal Task<bool> DeleteCutCopyWritesAsync(
		OfflineAccount account,
		CancellationToken cancellationToken = default) =>
			Run(() =>
			{
				if (!account.IsComplete)
					return false;
				string accountFolder =
					Path.GetFullPath(AccountFolder(account));
				string copyFolder =
					Path.GetFullPath(
						Path.Combine(
							accountFolder,
							CopyFolder.TrimEnd('/')
								.Replace('/', Path.DirectorySeparatorChar)));
				// Guards against an account folder name that would put the copy folder outside the
				// account's folder.
				if (!IsInside(accountFolder, copyFolder))
					return false;

				bool clean = true;
				var partials = new List<string>();
				// These four fixed files are added as candidates whether or not they exist; the
				// loop below deletes only the ones that do.
				foreach (string file in new[]
				{
					"offline/keyring.bin", "offline/meta.bin",
					"offline/picks.bin", "offline/recent.bin",
				})
				{
					if (TryFull(account, file, out var full))
						partials.Add(full + ".partial");
				}
				try
				{
					if (Directory.Exists(copyFolder))
					{
						// The Where keeps only names that end exactly in ".partial" with an
						// ordinal, case-sensitive comparison, on top of the pattern match.
						partials.AddRange(
							Directory
								.EnumerateFiles(
									copyFolder, "*.partial",
									SearchOption.AllDirectories)
								.Where(file =>
									file.EndsWith(
										".partial", StringComparison.Ordinal)));
					}
				}
				catch (Exception ex) when (
					ex is IOException or UnauthorizedAccessException
						or SecurityException)
				{
					_logger.LogWarning(
						"The offline copy's folder could not be listed " +
							"for writes cut short ({Exception})",
						ex.GetType().Name);
					// A listing failure still lets the fixed candidates be deleted, but the answer
					// will be false.
					clean = false;
				}

				foreach (string partial in partials)
				{
					try
					{
						if (File.Exists(partial))
							File.Delete(partial);
					}
					catch (Exception ex) when (
						ex is IOException or UnauthorizedAccessException)
					{
						_logger.LogWarning(
							"A write of the offline copy cut short could " +
								"not be deleted ({Exception})",
							ex.GetType().Name);
						clean = false;
					}
				}

				// A final check: any candidate still on disk makes the answer false even if no
				// delete threw; with no candidates and a successful listing it is true.
				return clean && !partials.Any(File.Exists);
			}, false, cancellationToken);

	/// <summary>
	/// Deletes what was set aside of the account's copy.
	/// </summary>
	internal Task<bool> DeleteSetAsideCopyAsync(
		OfflineAccount account,
		CancellationToken cancellationToken = default) =>
			Run(() =>
				account.IsComplete &&
					SetAsideCopy.Delete(
						Path.Combine(
							_root, SetAsideFolder.TrimEnd('/'),
							account.Folder),
						SetAsideCopy.OfTheCopy, _logger),
				false, cancellationToken);

	/// <summary>
	/// Best-effort removal of a failed write's leftover; it never throws, since the caller already
	/// has its answer.
	/// </summary>
	private void DeleteCutWrite(string full)
	{
		try
		{
			string partial = full + ".partial";
			if (File.Exists(partial))
				File.Delete(partial);
		}
		catch (Exception ex) when (
			ex is IOException or UnauthorizedAccessException)
		{
			_logger.LogWarning(
				"A write cut short could not be deleted yet ({Exception})",
				ex.GetType().Name);
		}
	}

	public Task<OfflineList> ListAsync(
		OfflineAccount account, string prefix,
		CancellationToken cancellationToken = default) =>
			Run(() =>
			{
				if (!account.IsComplete ||
					!OfflineFileRules.TryFolder(prefix, out var folder))
				{
					return OfflineList.Failed(
						"The path is not one this store keeps.");
				}
				string accountFolder =
					Path.GetFullPath(AccountFolder(account));
				string full =
					Path.GetFullPath(
						Path.Combine(
							accountFolder,
							folder.TrimEnd('/')
								.Replace('/', Path.DirectorySeparatorChar)));
				// The prefix passed TryFolder, but the combined path is still checked to stay
				// inside the account's folder.
				if (!IsInside(accountFolder, full))
				{
					return OfflineList.Failed(
						"The path is not one this store keeps.");
				}
				try
				{
					// A folder that does not exist lists as empty rather than failed.
					if (!Directory.Exists(full))
						return OfflineList.Of(Array.Empty<string>());
					// Paths are returned relative to the account folder with '/' separators, kept
					// only when TryFile accepts them unchanged, and sorted ordinally for a stable
					// order.
					return OfflineList.Of(
						Directory
							.EnumerateFiles(
								full, "*", SearchOption.AllDirectories)
							.Select(file =>
								Path.GetRelativePath(accountFolder, file)
									.Replace(Path.DirectorySeparatorChar, '/'))
							.Where(relative =>
								OfflineFileRules.TryFile(
									relative, out var normal) &&
								normal == relative)
							.Order(StringComparer.Ordinal)
							.ToList());
				}
				catch (Exception ex) when (
					ex is IOException or UnauthorizedAccessException
						or SecurityException)
				{
					_logger.LogWarning(
						"An offline folder could not be listed ({Exception})",
						ex.GetType().Name);
					return OfflineList.Failed(
						"The folder could not be listed.");
				}
			}, OfflineList.Failed(
				"The folder could not be listed."),
				cancellationToken);

	public Task<bool> SetAsideAsync(
		OfflineAccount account, string path, string why,
		CancellationToken cancellationToken = default) =>
			Run(() =>
			{
				// TryFile is needed as well as TryFull because its normalized relative path names
				// the set-aside file and goes into the ".why.txt" note.
				if (!TryFull(account, path, out var full) ||
					!OfflineFileRules.TryFile(path, out var relative))
				{
					return false;
				}
				try
				{
					// A file that is already gone counts as set aside.
					if (!File.Exists(full))
						return true;
					string setAside =
						Path.Combine(
							_root, SetAsideFolder.TrimEnd('/'),
							account.Folder);
					PrivateFolder.Ensure(setAside);
					// The UTC time and a new GUID keep two set-asides of the same path apart, and
					// slashes become underscores, so "offline/meta.bin" ends up as
					// "<time>-<guid>-offline_meta.bin" in one flat folder.
					string target =
						Path.Combine(
							setAside,
							$"{DateTime.UtcNow:yyyyMMddHHmmss}-" +
								$"{Guid.NewGuid():N}-" +
								$"{relative.Replace('/', '_')}");
					File.Move(full, target);
					// The note beside the moved file holds the original relative path on its first
					// line and the reason after it.
					File.WriteAllText(
						target + ".why.txt", relative + "\n" + why);
					_logger.LogWarning(
						"An offline file was set aside, not deleted");
					return true;
				}
				catch (Exception ex) when (
					ex is IOException or UnauthorizedAccessException
						or InvalidOperationException)
				{
					_logger.LogWarning(
						"An offline file could not be set aside ({Exception})",
						ex.GetType().Name);
					// Success is judged by whether the original file is gone, so a failure after
					// the move (writing the note) still answers true.
					return !File.Exists(full);
				}
			}, false, cancellationToken);

	public Task<long?> FreeBytesAsync(
		CancellationToken cancellationToken = default) =>
			Run<long?>(() =>
			{
				try
				{
					// Free space of the drive that holds the root; null when it cannot be read.
					return new DriveInfo(Path.GetPathRoot(_root)!)
						.AvailableFreeSpace;
				}
				catch (Exception ex) when (
					ex is IOException or UnauthorizedAccessException
						or ArgumentException)
				{
					return null;
				}
			}, null, cancellationToken);

	public Task<IDisposable?> TryLockAsync(
		OfflineAccount account, OfflineLock scope, TimeSpan wait,
		CancellationToken cancellationToken = default)
	{
		// An incomplete account or an unknown scope answers null, or a cancelled task if the token
		// is already cancelled.
		if (!account.IsComplete || !OfflineLocks.IsLock(scope))
		{
			if (!cancellationToken.IsCancellationRequested)
				return Task.FromResult<IDisposable?>(null);
			return Task.FromCanceled<IDisposable?>(cancellationToken);
		}
		return HostLocks.TryTakeAsync(
			LockName(account, scope), wait, cancellationToken);
	}

	/// <summary>
	/// The mutex name of one of the account's locks.
	/// </summary>
	internal string LockName(OfflineAccount account, OfflineLock scope) =>
		_lockPrefix + account.Folder + "." + OfflineLocks.Name(scope);

	/// <summary>
	/// Runs the work off the caller's thread; anything it throws is
	/// logged and answered with <paramref name="failed"/>.
	/// </summary>
	private Task<T> Run<T>(
		Func<T> act, T failed, CancellationToken cancellationToken) =>
			Task.Run(() =>
			{
				// The token only affects whether the work starts: a token cancelled before then
				// makes the task cancelled instead of answering failed, and once act runs it is
				// not checked here.
				try
				{
					return act();
				}
				catch (Exception ex)
				{
					_logger.LogWarning(
						"An offline file operation failed unexpectedly " +
							"({Exception})",
						ex.GetType().Name);
					return failed;
				}
			}, cancellationToken);

	private bool TryFull(
		OfflineAccount account, string path, out string full)
	{
		// Left empty on every false return; callers use full only after a true answer.
		full = string.Empty;
		if (!account.IsComplete ||
			!OfflineFileRules.TryFile(path, out var relative))
		{
			return false;
		}
		string accountFolder = Path.GetFullPath(AccountFolder(account));
		// GetFullPath resolves any ".." segments, so a relative path that climbs out of the
		// account folder is caught by the IsInside check that follows.
		string candidate =
			Path.GetFullPath(
				Path.Combine(
					accountFolder,
					relative.Replace('/', Path.DirectorySeparatorChar)));
		if (!IsInside(accountFolder, candidate))
			return false;
		full = candidate;
		return true;
	}

	/// <summary>
	/// A separator is appended so that a sibling whose name starts with the folder's name, like
	/// "acct10" beside "acct1", is not inside it, and so is the folder itself; the case-insensitive
	/// comparison matches how Windows treats paths.
	/// </summary>
	private static bool IsInside(string folder, string path) =>
		path.StartsWith(
			folder.TrimEnd(Path.DirectorySeparatorChar) +
				Path.DirectorySeparatorChar,
			StringComparison.OrdinalIgnoreCase);

	/// <summary>
	/// Both codes are treated as a full disk, which the write answers with its own message.
	/// </summary>
	private static bool IsDiskFull(IOException ex) =>
		ex.HResult is ErrorHandleDiskFull or ErrorDiskFull;
}
