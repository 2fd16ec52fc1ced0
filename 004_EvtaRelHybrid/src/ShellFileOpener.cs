using System.Diagnostics;
using EvtaRel.UI.Services;

namespace EvtaRel.Hybrid;

/// <summary>
/// Writes the downloaded bytes into a folder the shell owns under the user's own temp, then asks
/// the system to open the path with whatever is registered for that extension. No viewer is
/// embedded. A name whose extension the shell would run as a program or script is refused, and
/// nothing is written for it.
///
/// The bytes must exist somewhere the target process can reach them, which is exactly what a
/// path is.
/// </summary>
public sealed class ShellFileOpener : IFileOpener
{
    /// <summary>Each file written here sits in its own fresh directory.</summary>
    internal static readonly string Folder = Path.Combine(Path.GetTempPath(), "EvtaRel", "open");

    /// <summary>Extensions the shell runs as a program or script rather than opening as a document.</summary>
    private static readonly HashSet<string> Runs = new(StringComparer.OrdinalIgnoreCase)
    {
        ".exe", ".com", ".scr", ".pif", ".cpl", ".msi", ".msp", ".msc", ".bat", ".cmd", ".ps1", ".vbs",
        ".vbe", ".js", ".jse", ".wsf", ".wsh", ".hta", ".jar", ".lnk", ".reg", ".url", ".application",
    };

    public async Task OpenAsync(string fileName, string? contentType, byte[] bytes)
    {
        // Each character that is invalid in a file name becomes '_', so "a/b.pdf" is written as
        // "a_b.pdf".
        var leaf = new string(fileName.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
        if (leaf.Length == 0)
        {
            leaf = "document";
        }
        // Windows drops trailing dots and spaces from a name, so the extension is read without
        // them. The refusal throws like any other failure to open, which the page turns into a
        // message.
        var extension = Path.GetExtension(leaf.TrimEnd('.', ' '));
        if (Runs.Contains(extension))
        {
            throw new NotSupportedException($"Files ending {extension} can run as programs, so they are not opened.");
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
