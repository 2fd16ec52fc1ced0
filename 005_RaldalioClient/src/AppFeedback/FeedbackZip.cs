using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Raldalio.Application.DTOs.Management;
using Raldalio.Core.Diagnostics;

namespace Raldalio.Client.AppFeedback;

/// <summary>The zip that one feedback report becomes when it is shared or downloaded: report.md and
/// report.json, the picture, and the notes' own files, in a folder named after the report's id.
///
/// A file that could not be fetched is still listed, with the reason and no bytes. The file a note points
/// at is named note-{noteId}- and the file's own name after it, with a number added when that name is
/// already taken in the folder.</summary>
public static class FeedbackZip
{
    // Indented, with enums written as their names, so the file reads as plain text.
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };

    /// <summary>What the saved picture is called; it keeps its own type when that is a known picture type,
    /// and is a .png otherwise.</summary>
    public static string PictureName(string storedName)
    {
        // A null name has no extension and so becomes screen.png; the check is on the lowercased
        // extension, so ".PNG" keeps its type as ".png".
        string extension = Path.GetExtension(storedName ?? string.Empty).ToLowerInvariant();
        return "screen" + (extension is ".png" or ".jpg" or ".jpeg" or ".webp" ? extension : ".png");
    }

    /// <summary>A report name with a minute on it, so a client who sends two over lunch gets two.</summary>
    public static string FileName(DateTime now) =>
        $"Feedback {now.ToString("yyyy-MM-dd HHmm", CultureInfo.InvariantCulture)}.zip";

    /// <summary>The same minute on one report's own file, so twenty of them are twenty rather than twenty
    /// with the last nineteen overwritten.</summary>
    public static string FileName(int id, DateTime now) =>
        $"Feedback {id.ToString(CultureInfo.InvariantCulture)} {now.ToString("yyyy-MM-dd HHmm", CultureInfo.InvariantCulture)}.zip";

    /// <summary>How many files a report's notes own: each note's picture and its attached files.</summary>
    public static int NoteFileCount(FeedbackReportDto report) =>
        report.Notes.Sum(n => (n.PictureId is null ? 0 : 1) + n.Files.Count);

    /// <summary>Fetches one report's picture and its notes' files for the zip. A picture already at hand is
    /// used as it is.</summary>
    public static async Task<Entry> OneEntryAsync(
        FeedbackReportDto report, Func<Guid, Task<(byte[] Bytes, string Name, string EvidenceType)>> download,
        Func<Exception, string> said, byte[]? picture = null, string? pictureName = null)
    {
        // Note files are fetched before the picture, and only when there are any, so a report
        // without them gets a null list rather than an empty one.
        var files = NoteFileCount(report) == 0 ? null : await NoteFilesAsync(report, download, said);
        if (report.PictureId is not { } id) { return new Entry(report, null, null, null, files); }
        // A picture already in hand is used without fetching again; its name may be null, which
        // makes it screen.png.
        if (picture is not null) { return new Entry(report, picture, null, pictureName, files); }
        try
        {
            // Only the bytes and name are used; the evidence type is dropped.
            var (bytes, name, _) = await download(id);
            return new Entry(report, bytes, null, name, files);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // A report whose picture could not come back is still a report, so it stays in the zip
            // without one, with what actually happened beside it.
            return new Entry(report, null, said(ex), null, files);
        }
    }

    /// <summary>What a saved report says, naming the picture or the files it meant to bring along and did
    /// not, and warning that the picture shows whatever was on screen.</summary>
    public static string SavedOneLine(Entry entry, string file, string folder)
    {
        // An empty folder ends the sentence at the file name instead of naming an empty place.
        var line = $"Saved report {entry.Report.Id} to {file}{(string.IsNullOrEmpty(folder) ? "." : " in " + folder + ".")}";
        // Counted only when the report had a picture to bring; a report that never had one says
        // nothing about it.
        if (entry.Picture is null && entry.Report.PictureId is not null) { line += " It went without its picture; report.json says why."; }
        var lost = entry.Files?.Count(f => f.Bytes is null) ?? 0;
        // One lost file reads "1 file sent with an addition is", more than one "3 files sent with
        // additions are".
        if (lost > 0) { line += $" {lost} {(lost == 1 ? "file sent with an addition is" : "files sent with additions are")} not in it; report.json says why."; }
        return line + " The picture shows whatever was on screen, client names included: never send it by email, and delete it once it has been read.";
    }

    /// <summary>Every file the notes own, by id, so the zip can tie each one to its note by id rather than
    /// by a name somebody typed. A file that would not come back is still listed, with the reason and
    /// no bytes.</summary>
    public static async Task<List<NoteFile>> NoteFilesAsync(
        FeedbackReportDto report, Func<Guid, Task<(byte[] Bytes, string Name, string EvidenceType)>> download, Func<Exception, string> said)
    {
        var files = new List<NoteFile>();
        foreach (var note in report.Notes)
        {
            if (note.PictureId is not null)
            {
                try
                {
                    // The stored name only decides the extension; every note picture is saved as
                    // screen with that type.
                    var (bytes, name, _) = await download(note.PictureId.Value);
                    files.Add(new NoteFile(note.Id, note.PictureId.Value, PictureName(name), bytes));
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    // The picture stays listed, with the reason instead of a file.
                    files.Add(new NoteFile(note.Id, note.PictureId.Value, "screen.png", null, said(ex)));
                }
            }
            foreach (var file in note.Files)
            {
                try
                {
                    // An attached file keeps the name the note gives it, not the stored one.
                    var (bytes, _, _) = await download(file.Id);
                    files.Add(new NoteFile(note.Id, file.Id, file.Name, bytes));
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    files.Add(new NoteFile(note.Id, file.Id, file.Name, null, said(ex)));
                }
            }
        }
        return files;
    }

    /// <summary>Where each note's own file goes, by its id. The name is the note's id and the file's own
    /// name, with a number added when that name is already taken.</summary>
    public static Dictionary<Guid, string> SavedNames(IEnumerable<NoteFile> files)
    {
        var saved = new Dictionary<Guid, string>();
        var inside = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Failed files take no name, so they never push a fetched file on to " (2)".
        foreach (var file in files.Where(static f => f.Bytes is not null))
        {
            var name = "note-" + file.NoteId.ToString(CultureInfo.InvariantCulture) + "-" + FeedbackFiles.SafeName(file.Name);
            var path = name;
            // Names clash case-insensitively, so "A.png" and "a.png" count as one; the second
            // becomes "note-7-a (2).png", the third "note-7-a (3).png".
            for (var n = 2; !inside.Add(path); n++)
            {
                path = Path.GetFileNameWithoutExtension(name) + " (" + n.ToString(CultureInfo.InvariantCulture) + ")" + Path.GetExtension(name);
            }
            saved[file.Id] = path;
        }
        return saved;
    }

    // One report's picture and files, and what went wrong fetching the picture.
    public sealed record Entry(FeedbackReportDto Report, byte[]? Picture, string? PictureProblem = null,
        string? PictureFileName = null, IReadOnlyList<NoteFile>? Files = null);

    // What a note sent, by its name: an attached file or the note's picture.
    public sealed record NoteFile(int NoteId, Guid Id, string Name, byte[]? Bytes, string? Problem = null);

    /// <summary>
    /// Writes one folder per entry into a single in-memory zip; entries sharing a report id would
    /// land in the same folder and clash on report.md and report.json.
    /// </summary>
    public static byte[] Build(IEnumerable<Entry> entries)
    {
        using var stream = new MemoryStream();
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true))
        {
            foreach (var (report, picture, problem, pictureName, files) in entries)
            {
                // Each report gets a folder named after its id.
                var folder = report.Id.ToString(CultureInfo.InvariantCulture);
                // A report with no picture still works out a path so report.md gets a consistent
                // name, though it passes null when there is no picture.
                var picturePath = PictureName(pictureName ?? "");
                string? include = null;
                if (picture is not null)
                {
                    include = folder + "/" + picturePath;
                    using var shot = zip.CreateEntry(include, CompressionLevel.Optimal).Open();
                    shot.Write(picture);
                }
                // A null file list is treated as empty, so the loops and report.json still run.
                var all = files ?? [];
                var saved = SavedNames(all);
                foreach (var file in all)
                {
                    // Only files that came back have a saved name; a failed one is skipped here
                    // and appears only in report.json.
                    if (file.Bytes is not null && saved.TryGetValue(file.Id, out var named))
                    {
                        using var excerpt = zip.CreateEntry(folder + "/" + named, CompressionLevel.Optimal).Open();
                        excerpt.Write(file.Bytes);
                    }
                }
                using (var md = zip.CreateEntry(folder + "/report.md", CompressionLevel.Optimal).Open())
                    md.Write(Encoding.UTF8.GetBytes(FeedbackText.Report(report, picture is null ? null : picturePath, saved)));
                using var json = zip.CreateEntry(folder + "/report.json", CompressionLevel.Optimal).Open();
                // The notes list keeps every file, fetched or not: a missing one has a null path
                // and its problem, so the reader learns what was lost as well as what came.
                JsonSerializer.Serialize(json, new
                {
                    report, picture = include, pictureProblem = problem,
                    notes = all.Select(f => new { f.NoteId, name = f.Name,
                        path = saved.TryGetValue(f.Id, out var p) ? folder + "/" + p : null, problem = f.Problem }).ToList(),
                }, Json);
            }
        }
        // The archive is disposed before this line so its central directory is written; reading
        // the stream while the zip was still open would give an incomplete file, which is why the
        // stream was left open.
        return stream.ToArray();
    }
}
