using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Import;

namespace Raldalio.Client.Import;

/// <summary>
/// Bundles claims' progress reports, together with the submitted invoice files where there are
/// any, into one zip file.
/// </summary>
public static class ClaimReadReportZip
{
    /// <summary>One claim's progress report, the invoice file where there is one (null when
    /// there is not), and a note of its own where a problem with the file is to be disclosed.</summary>
    public sealed record Entry(ClaimReadReportDto Report, byte[]? File, string? FileProblem = null);

    /// <summary>Camel case and enums as words, indented — the file is read by a person.</summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() },
    };

    /// <summary>What the downloaded file is named, with the moment in it. <paramref name="now"/>
    /// is passed in, so a test can pin the name exactly.</summary>
    public static string FileName(DateTime now) =>
        "Unread claims " + now.ToString("yyyy-MM-dd HHmm", System.Globalization.CultureInfo.InvariantCulture) + ".zip";

    /// <summary>One folder per claim, named by its id, holding the submitted file (where there
    /// is one) and a report.json describing the claim.</summary>
    public static byte[] Build(IEnumerable<Entry> entries)
    {
        using var ms = new MemoryStream();
        // leaveOpen keeps the stream usable after the archive is disposed; disposing the archive
        // is what writes the central directory, so ToArray must come after this block.
        using (var archive = new ZipArchive(ms, ZipArchiveMode.Create, leaveOpen: true))
        {
            foreach (var (report, file, fileProblem) in entries)
            {
                // The claim id names the folder, so two entries for one claim would share a folder
                // and collide on the file names inside it.
                var folder = report.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);

                string? fileName = null;
                if (file is not null)
                {
                    // The path uses '/' as the zip separator, and SafeName keeps the reported name
                    // from adding further folders.
                    fileName = folder + "/" + SafeName(report.FileName);
                    using var f = archive.CreateEntry(fileName, CompressionLevel.Optimal).Open();
                    f.Write(file);
                }

                using var j = archive.CreateEntry(folder + "/report.json", CompressionLevel.Optimal).Open();
                // report.json is always written, even without a file, and records the archived
                // path or null, plus any file problem.
                JsonSerializer.Serialize(j, new { Report = report, FileName = fileName, FileProblem = fileProblem }, Json);
            }
        }
        return ms.ToArray();
    }

    /// <summary>The reported file name cannot be trusted to be a file name at all — strip
    /// anything that would turn it into a path or is not valid in a file name.</summary>
    private static string SafeName(string name)
    {
        var bad = Path.GetInvalidFileNameChars().ToHashSet();
        bad.UnionWith(['/', '\\']);
        // Leading and trailing spaces and dots are stripped so a name like ".." does not survive
        // as a path part.
        var cleaned = new string(name.Select(c => bad.Contains(c) ? '_' : c).ToArray()).Trim(' ', '.');
        // A name that cleans down to nothing becomes "invoice".
        return cleaned.Length == 0 ? "invoice" : cleaned;
    }
}
