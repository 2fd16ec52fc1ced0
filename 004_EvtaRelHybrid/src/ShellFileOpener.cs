using System.Diagnostics;
using EvtaRel.UI.Services;

namespace EvtaRel.Hybrid;

/// <summary>
/// Writes the downloaded bytes into a folder the shell owns under the user's own temp, then asks
/// the system to open the path with whatever is registered for that extension. No viewer is
/// embedded.
///
/// The bytes must exist somewhere the target process can reach them, which is exactly what a
/// path is.
/// </summary>
public sealed class ShellFileOpener : IFileOpener
{
    /// <summary>Each file written here sits in its own fresh directory.</summary>
    internal static readonly string Folder = Path.Combine(Path.GetTempPath(), "EvtaRel", "open");

    public async Task OpenAsync(string fileName, string? contentType, byte[] bytes)
    {
        // Each character that is invalid in a file name becomes '_', so "a/b.pdf" is written as
        // "a_b.pdf".
        var leaf = new string(fileName.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
        if (leaf.Length == 0)
        {
            leaf = "document";
        }

        // One directory per open, never rewritten.
        var directory = Path.Combine(Folder, Guid.NewGuid().ToString("N")[..8]);
        Directory.CreateDirectory(directory);

        var path = Path.Combine(directory, leaf);
        // The file must be fully written before the handler starts, or the handler could read a
        // partial file.
        await File.WriteAllBytesAsync(path, bytes);

        // No fallback: when nothing is registered to open the extension there is no sensible
        // default, and Process.Start says so by throwing, which the page turns into a message.
        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
    }
}
