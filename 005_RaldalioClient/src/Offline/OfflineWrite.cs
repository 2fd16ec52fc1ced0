namespace Raldalio.Client.Offline;

/// <summary>Whether a write of the host's own reached the disk, and why it did not.</summary>
public sealed record OfflineWrite(bool Kept, string? Why)
{
    /// <summary>A write that reached the disk.</summary>
    public static OfflineWrite Done { get; } = new(Kept: true, Why: null);

    /// <summary>A write that did not, and why.</summary>
    public static OfflineWrite NotKept(string why) => new(Kept: false, why);
}
