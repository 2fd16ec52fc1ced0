namespace Raldalio.Core.Diagnostics
{
    /// <summary>
    /// The rules for files attached to a feedback ticket: which kinds, how many, how large, and the
    /// name each is saved under.
    /// </summary>
    public static class FeedbackFiles
    {
        // The kind a ticket's files are filed under.
        public const string Category = "Attachment";

        // The kind a screen shot is filed under.
        public const string ScreenCategory = "Screen";

        // How many files one ticket may hold, and how large each may be.
        public const int MaxFiles = 5;

        /// <summary>
        /// 10 × 1024 × 1024 = 10,485,760 bytes, the "10 MB" that Hint and Refusal show.
        /// </summary>
        public const long MaxBytes = 10 * 1024 * 1024;

        // The longest name a file is given, to match the column that holds it.
        public const int MaxNameLength = 120;

        // What may be attached, by extension: a picture, or a document.
        private static readonly Dictionary<string, string> Types = new(StringComparer.OrdinalIgnoreCase)
        {
            [".pdf"] = "application/pdf",
            [".doc"] = "application/msword",
            [".docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            [".xls"] = "application/vnd.ms-excel",
            [".xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            [".csv"] = "text/csv",
            [".txt"] = "text/plain",
            [".jpg"] = "image/jpeg",
            [".jpeg"] = "image/jpeg",
            [".png"] = "image/png",
        };

        // The time allowed for attaching files.
        public static readonly TimeSpan AttachWindow = TimeSpan.FromMinutes(30);

        // The allowed extensions as a file picker filter.
        public static readonly string Accept = string.Join(",", Types.Keys);

        // The allowed content types as a filter.
        public static readonly string AcceptMedia = string.Join(",", Types.Values.Distinct());
        /// <summary>
        /// Written out by hand; it has to be kept in step with MaxBytes and Types.
        /// </summary>
        public static readonly string Hint = $"A picture, PDF, Word or Excel file, up to {MaxFiles} files and 10 MB each.";

        // The content type a file will be saved as, or null when it is of a sort that is not kept.
        public static string? ContentTypeOf(string? fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName)) return null;
            // The extension is the only test, matched in any case. A name without one gives null
            // and is refused.
            return Types.GetValueOrDefault(Path.GetExtension(fileName.Trim()));
        }

        // Whether a content type is a picture.
        public static bool IsPicture(string? contentType)
            => contentType?.StartsWith("image/", StringComparison.OrdinalIgnoreCase) ?? false;

        // Why a file will not be kept, written where someone reads it, or null when it will.
        public static string? Refusal(string name, long bytes)
        {
            // The length check is on the trimmed name, the same one SafeName saves.
            if (string.IsNullOrWhiteSpace(name) || name.Trim().Length > MaxNameLength)
                return $"A file's name is missing or too long. Rename it and attach it again.";

            var named = name.Trim();
            if (ContentTypeOf(named) is null)
                return $"{named} cannot be attached. Attach a picture, a PDF, or a Word or Excel file.";

            // Zero-byte files are refused as well as negative sizes.
            if (bytes <= 0) return $"{named} is empty.";
            if (bytes > MaxBytes) return $"{named} is larger than {MaxBytes / (1024 * 1024)} MB.";

            return null;
        }

        // What is wrong with a ticket's files.
        public static List<string> Problems(IReadOnlyCollection<(string Name, long Bytes)> files)
        {
            var problems = new List<string>();

            // Too many files is one problem of its own; each file is still checked, so every fault
            // is reported at once.
            if (files.Count > MaxFiles)
                problems.Add($"Attach up to {MaxFiles} files.");

            foreach (var (name, bytes) in files)
            {
                var refusal = Refusal(name, bytes);
                if (refusal is not null) problems.Add(refusal);
            }

            return problems;
        }

        // A name a file is saved under: without the characters a file name may not hold, and no
        // longer than MaxNameLength.
        public static string SafeName(string? name)
        {
            var trimmed = (name ?? string.Empty).Trim();

            // The fixed set is added to the platform's list, so these characters are replaced on
            // every OS, not only where the platform bars them.
            var invalid = Path.GetInvalidFileNameChars().Concat("/\\:*?\"<>|").ToHashSet();
            var safe = new string(trimmed.Select(c => invalid.Contains(c) || char.IsControl(c) ? '_' : c).ToArray());

            // A name that was nothing but dots and spaces is still a file.
            if (safe.Length == 0 || safe.Trim('.', ' ').Length == 0) safe = "file";

            // Cut after replacing, so the result never passes MaxNameLength. A 130-character name
            // keeps its first 120, which can cut off its extension.
            return safe.Length <= MaxNameLength ? safe : safe[..MaxNameLength];
        }
    }
}
