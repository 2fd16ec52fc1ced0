using System.Globalization;

namespace EvtaRel.Hybrid;

/// <summary>
/// The last zoom level chosen, kept as a number in a local file: it is preference, not a
/// working document, and there is nothing worth syncing across machines about it.
/// </summary>
public sealed class SavedZoom
{
    /// <summary>
    /// Zooms outside 0.25 to 5 are never written and never read back.
    /// </summary>
    private const double Lowest = 0.25;
    private const double Highest = 5;

    public static SavedZoom Default { get; } = new(Path.Combine(LocalDataFolder.Root, "zoom.txt"));

    private readonly string _filePath;

    public SavedZoom(string filePath) => _filePath = filePath;

    public double? Read()
    {
        try
        {
            // The text is trimmed, so a trailing newline added by an editor still parses.
            return File.Exists(_filePath) ? Usable(File.ReadAllText(_filePath).Trim()) : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    public void Remember(double zoom)
    {
        // Checked through the same text path as Read, so what is written is always readable again;
        // NaN and out-of-range values are ignored.
        if (Usable(zoom.ToString(CultureInfo.InvariantCulture)) is null)
        {
            return;
        }

        try
        {
            // 100% is the absence of a choice, so no file is kept for it.
            if (Math.Abs(zoom - 1.0) < 0.001)
            {
                if (File.Exists(_filePath))
                {
                    File.Delete(_filePath);
                }

                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
            // Up to four decimals: 1.33333 is stored as "1.3333".
            DurableFile.WriteAllText(_filePath, zoom.ToString("0.####", CultureInfo.InvariantCulture));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Best-effort, as elsewhere in the shell: the value still applies for this session.
        }
    }

    // Only values inside the zoom range are accepted back, never clamped.
    internal static double? Usable(string text)
        => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var zoom)
           && double.IsFinite(zoom)
           && zoom is >= Lowest and <= Highest
               ? zoom
               : null;
}
