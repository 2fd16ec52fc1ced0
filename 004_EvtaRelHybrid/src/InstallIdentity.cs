namespace EvtaRel.Hybrid;

/// <summary>This copy's lasting identity, kept in a file in its data folder.</summary>
public static class InstallIdentity
{
    /// <summary>The file holding this copy's name, inside <see cref="LocalDataFolder.Root"/>.</summary>
    public const string FileName = "install-id.txt";

    /// <summary>This copy's name, made on first call.</summary>
    public static Guid Get() => GetIn(LocalDataFolder.Root);

    /// <summary>The name held in <paramref name="folder"/>, made there on first call: the
    /// testable form of <see cref="Get"/>.</summary>
    public static Guid GetIn(string folder)
    {
        var path = Path.Combine(folder, FileName);
        try
        {
            // A missing file, unreadable text or an empty Guid all count as no name, and a new one
            // is made.
            if (File.Exists(path) && Guid.TryParse(File.ReadAllText(path).Trim(), out var existing)
                && existing != Guid.Empty)
                return existing;
        }
        catch { /* fall through to a fresh name */ }
        var fresh = Guid.NewGuid();
        try
        {
            Directory.CreateDirectory(folder);
            // If the write fails, each call returns a different name until a write succeeds.
            File.WriteAllText(path, fresh.ToString());
        }
        catch { /* a copy that cannot remember keeps the fresh name */ }
        return fresh;
    }
}
