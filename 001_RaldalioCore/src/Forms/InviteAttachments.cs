namespace Raldalio.Core.Forms;

/// <summary>Files sent along with an invitation by email.</summary>
public static class InviteAttachments
{
    /// <summary>
    /// Checked together with MaxBytes; an empty list of files is never a problem.
    /// </summary>
    public const int MaxFiles = 5;

    /// <summary>Ten megabytes, all files together.</summary>
    public const long MaxBytes = 10 * 1024 * 1024L;

    /// <summary>
    /// Counted after trimming the name.
    /// </summary>
    public const int MaxNameLength = 120;

    /// <summary>
    /// Must list the same extensions as Types, or the picker offers files that are then refused.
    /// </summary>
    public const string Accept = ".pdf,.doc,.docx,.jpg,.jpeg,.png";

    /// <summary>The content type of a file that may be attached, <c>null</c> for one that may not.</summary>
    public static string? ContentTypeOf(string fileName) =>
        Types.GetValueOrDefault(Path.GetExtension(fileName.Trim()));

    /// <summary>What stops these files being attached.</summary>
    public static List<string> Problems(IReadOnlyCollection<(string Name, long Bytes)> files)
    {
        // Every problem is collected rather than stopping at the first, so all of them can be
        // shown at once.
        var problems = new List<string>();
        if (files.Count == 0) {
            return problems;
        }
        if (files.Count > MaxFiles) {
            problems.Add($"Attach up to {MaxFiles} files.");
        }
        foreach (var (name, bytes) in files) {
            // Each file reports at most one problem, the first that applies in this order.
            if (string.IsNullOrWhiteSpace(name) || name.Trim().Length > MaxNameLength) {
                problems.Add("A file's name is missing or too long. Rename it and attach it again.");
            } else if (ContentTypeOf(name) == null) {
                problems.Add($"{name.Trim()} cannot be attached. Attach a PDF, a Word document or a picture.");
            } else if (bytes <= 0) {
                problems.Add($"{name.Trim()} is empty.");
            }
        }
        // Negative sizes count as zero, so one bad size cannot hide the others; a size of zero is
        // reported above.
        if (files.Sum(f => Math.Max(0L, f.Bytes)) > MaxBytes) {
            problems.Add("The files come to more than 10 MB, which is too big to send by email.");
        }
        return problems;
    }

    /// <summary>The names of the files as they are kept, <c>null</c> when there are none.</summary>
    public static string? Stored(IEnumerable<string> names)
    {
        // Names are joined by newlines, so a name holding a newline comes back as two names from
        // Names.
        var list = names.Select(n => n.Trim()).Where(n => n.Length > 0).ToList();
        return list.Count > 0 ? string.Join("\n", list) : null;
    }

    /// <summary>The names of the files from how they are kept.</summary>
    public static List<string> Names(string? stored) =>
        (stored ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

    /// <summary>
    /// Keys include the dot, since Path.GetExtension returns it; case is ignored, so ".PDF"
    /// matches.
    /// </summary>
    private static readonly Dictionary<string, string> Types = new(StringComparer.OrdinalIgnoreCase) {
        [".pdf"] = "application/pdf",
        [".doc"] = "application/msword",
        [".docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
        [".jpg"] = "image/jpeg",
        [".jpeg"] = "image/jpeg",
        [".png"] = "image/png",
    };
}
