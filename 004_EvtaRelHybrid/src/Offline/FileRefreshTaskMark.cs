namespace EvtaRel.Hybrid.Offline;

/// <summary>Host of <see cref="IRefreshTaskMark"/>: the mark is a file.</summary>
internal sealed class FileRefreshTaskMark : IRefreshTaskMark
{
	private readonly string? _folder;

	public FileRefreshTaskMark(string? folder = null)
	{
		// With no folder, LocalDataFolder.Root is read on each access rather than captured here.
		_folder = folder;
	}

	private string Path
		=> System.IO.Path.Combine(_folder ?? LocalDataFolder.Root, "refresh-task");

	public bool IsSet
	{
		get
		{
			try
			{
				// Any error answers not set.
				return File.Exists(Path);
			}
			catch
			{
				return false;
			}
		}
	}

	/// <remarks>
	/// Empty, because its existence is all it says.
	/// </remarks>
	public void Set()
	{
		try
		{
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path)!);
			File.WriteAllBytes(Path, []);
		}
		catch
		{
			// Not set means the next offline save tries again; setting a mark that cannot be
			// written would be worse.
		}
	}

	public void Clear()
	{
		try
		{
			// A missing file does not throw; other failures leave the mark in place.
			File.Delete(Path);
		}
		catch
		{
		}
	}
}
