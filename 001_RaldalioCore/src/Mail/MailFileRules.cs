using System.Buffers.Binary;
using Raldalio.Core.Comms;

namespace Raldalio.Core.Mail;

/// <summary>Which files a secure message may carry, and the house says about them.
/// <para>
/// <b>Nothing here guesses at a file.</b> It reads a small stated region at its <i>start</i> and
/// says what it is: a picture, a PDF, or a file carried as sent and only offered back. A spoken
/// name is not taken on its own. The declared type beside it is not taken either.
/// </para>
/// <para>
/// <b>A file's type is worked out once, and kept.</b> Deciding against the name again later can
/// call the same file two things, so the type is decided on the way in and kept.
/// </para>
/// <para>
/// <b>A picture is looked at, not transferred.</b> The shape is read from a few bytes at the start,
/// and nothing inside drawn bytes is trusted.
/// </para>
/// <para>
/// A file waiting to be sent is kept for a day, and erased after that.
/// </para></summary>
public static class MailFileRules
{
    public const string Table = "mail_message_files";

    /// <summary>The most one file may be, in bytes. Ten megabytes.</summary>
    public const int MaxFileBytes = 10 * 1024 * 1024;

    /// <summary>At most this many files kept and not yet sent, per person.</summary>
    public const int MaxUnsent = 20;

    public const int PictureSide = 2560;
    public const int PictureQuality = 82;
    public const int PreviewSide = 480;
    public const int PreviewQuality = 75;

    /// <summary>The most pixels, for one side times the other, a picture kept on a message may have.
    /// <para>
    /// <see cref="PictureSide"/> bounds each side, not the whole. Size is seen first, from a header,
    /// before any pixels are drawn.
    /// </para></summary>
    public const long MaxPicturePixels = 60_000_000;

    /// <summary>The most pixels a picture may have to be drawn whole.</summary>
    public const long MaxFullDecodePixels = 30_000_000;

    public const int MaxFileNameLength = 100;
    public const int MaxContentTypeLength = 40;
    public const int MaxPathLength = 400;

    /// <summary>What the attach field asks for. Empty, so the picker offers what people think of
    /// as a file. <see cref="AcceptMedia"/> is for a control that asks about the media of the
    /// files offered.</summary>
    public const string Accept = "";
    public const string AcceptMedia = "*/*";

    /// <summary>What the attach field's picker is given: <see cref="Accept"/>.</summary>
    public const string PickerAccept = Accept;

    public const string Jpeg = "image/jpeg";
    public const string Png = "image/png";
    const string Gif = "image/gif";
    const string Webp = "image/webp";
    const string Heic = "image/heic";
    public const string Pdf = "application/pdf";

    /// <summary>Carried as sent, offered back as sent.
    /// <para>
    /// What a file is offered back as when its kind is neither a picture (<see cref="IsPicture"/>)
    /// nor a PDF (<see cref="IsPdf"/>). Nothing reads the type a file was sent with.
    /// </para></summary>
    public const string Other = "application/octet-stream";

    /// <summary>The longest ending a name of a file kept as sent keeps.</summary>
    public const int MaxEndingLength = 10;

    /// <summary>What the file store keeps a body-file as.</summary>
    public const string StoreEntityType = "MailFile";

    /// <summary>The store's own name for a preview, and what it is in the category.</summary>
    public const string PreviewCategory = "Preview";
    public const string PreviewStoredName = "preview.jpg";

    /// <summary>What is said when a file is gone, could not be kept, or is not the reader's.</summary>
    public const string FileGone =
        "A file on this is no longer attached. Remove it, and attach it again.";
    public const string FileNotKept =
        "The file could not be kept. Try again.";
    public const string FileNotYours =
        "That file is not one you can open.";

    #region Deciding a file

    /// <summary>The type of a kept body-file, from its own start, and nothing it is called.</summary>
    public static string FileTypeOf(ReadOnlySpan<byte> head)
    {
        // A PDF is told by its own "%PDF-" start, checked before the picture signatures, so a PDF
        // is never carried as Other.
        if (head.Length >= 5 && head[0] == '%' && head[1] == 'P' && head[2] == 'D'
            && head[3] == 'F' && head[4] == '-') return Pdf;

        var type = PictureTypeOf(head);
        // HEIC is a picture no browser draws, so when it gets this far it is carried as sent
        // rather than offered back as a picture.
        if (type is null or Heic) return Other;
        return type;
    }

    /// <summary>What to say about a file, from what it is, or <c>null</c> to carry it on.
    /// <para>
    /// Looked at before anything is kept: a file that starts as a program is refused, and so is a
    /// picture no browser draws.
    /// </para></summary>
    public static string? HeadRefusal(string? name, ReadOnlySpan<byte> head) =>
        StartsAsProgram(head) ? CannotAttach(name)
        : PictureTypeOf(head) == Heic ? PictureUnreadable(name)
        : null;

    /// <summary>
    /// Only the first sixteen bytes are handed on, however long the head is, so a picture's type
    /// rests on its signature alone.
    /// </summary>
    static string? PictureTypeOf(ReadOnlySpan<byte> head) =>
        JournalPhotoRules.ImageTypeOf(head[..Math.Min(head.Length, 16)].ToArray());

    static bool StartsAsProgram(ReadOnlySpan<byte> head)
    {
        // "MZ" starts a Windows program and "#!" a script; two bytes are enough for either, so
        // this runs before the four-byte length check.
        if (head.Length >= 2 && ((head[0] == 'M' && head[1] == 'Z') || (head[0] == '#' && head[1] == '!')))
            return true;
        if (head.Length < 4) return false;
        if (head[0] == 0x7F && head[1] == 'E' && head[2] == 'L' && head[3] == 'F') return true;
        // Reads the first four bytes as one big-endian number, which is safe here because the
        // length was checked above.
        var magic = BinaryPrimitives.ReadUInt32BigEndian(head);
        // These are the four-byte starts of programs in both byte orders, so a program is refused
        // whichever way round it was written.
        return magic is 0xCEFAEDFE or 0xCFFAEDFE or (>= 0xFEEDFACE and <= 0xFEEDFACF);
    }

    /// <summary>
    /// HEIC is left out on purpose: it is read as a picture type, but it is not one that is offered
    /// back as a picture.
    /// </summary>
    public static bool IsPicture(string type) =>
        type is Jpeg or Png or Gif or Webp;

    public static bool IsPdf(string type) => type == Pdf;

    /// <summary>A file kept as sent, not a picture and not a PDF.</summary>
    public static bool IsOther(string type) => !IsPicture(type) && !IsPdf(type);

    /// <summary>The ending a file kept as this type is kept under.</summary>
    public static string ExtensionOf(string keptType) =>
        IsPdf(keptType) ? ".pdf" : keptType == Png ? ".png" : IsPicture(keptType) ? ".jpg" : "";

    /// <summary>The name a body-file is kept as: what they said, or nothing they said.
    /// <para>
    /// A picture or a PDF keeps its own name and is then given a proper ending, because what is
    /// offered back must not depend on what a phone happened to call it. A file kept as sent
    /// keeps what it was called, with its own ending cleaned to letters and figures. A name left
    /// empty is called "file".
    /// </para></summary>
    public static string CleanFileName(string? given, string keptType)
    {
        // A file kept as sent keeps its own cleaned ending; a picture or PDF has its ending
        // replaced, from the type, further down.
        if (IsOther(keptType))
        {
            var (name, ending) = OwnParts(given);
            // Room for the name is what is left after the ending and its dot. For example, a
            // 5-letter ending leaves 100 - 6 = 94 characters.
            var room = MaxFileNameLength - (ending.Length == 0 ? 0 : ending.Length + 1);
            // Trimming after the cut drops a space or dot left at the new end, which could leave
            // the name empty, hence the next line.
            if (name.Length > room) name = name[..room].Trim(' ', '.');
            if (name.Length == 0) name = "file";
            return ending.Length == 0 ? name : name + "." + ending;
        }

        var wanted = ExtensionOf(keptType);
        // Whatever ending was given is thrown away, so "scan.png" that is really a PDF is kept as
        // "scan.pdf".
        var bare = Path.GetFileNameWithoutExtension(OwnName(given));
        bare = new string(bare.Where(IsKeptInAName).ToArray()).Trim().Trim('.').Trim();
        // The bare name gives way to the ending, so the whole name stays within MaxFileNameLength.
        if (bare.Length > MaxFileNameLength - wanted.Length)
            bare = bare[..(MaxFileNameLength - wanted.Length)].Trim().Trim('.').Trim();
        if (bare.Length == 0) bare = "file";
        return bare + wanted;
    }

    /// <summary>Whether a character is kept in a name a person said.
    /// <para>
    /// Only letters, figures, spaces, <c>-</c>, <c>_</c> and <c>.</c>, so no name carried back
    /// holds <c>;</c> or <c>=</c> or anything else a header line reads.
    /// </para></summary>
    static bool IsKeptInAName(char c) =>
        char.IsLetterOrDigit(c) || c is ' ' or '-' or '.' or '_';

    /// <summary>The spoken name of a file kept as sent, in two halves: the name seen as written,
    /// and its ending.
    /// <para>
    /// The ending is what follows the last full stop that has letters or figures after it, as
    /// exactly one stop and letters and figures, not as a run of stops.
    /// </para></summary>
    static (string Name, string Ending) OwnParts(string? given)
    {
        // Trailing spaces and dots go first, so "report.pdf. " still finds "pdf" as its ending.
        var f = new string(OwnName(given).Where(IsKeptInAName).ToArray()).TrimEnd(' ', '.');
        while (true)
        {
            // Loops because an ending made only of kept but non-ASCII characters, such as "a.—",
            // cleans to nothing; the next stop back is tried instead.
            var stop = f.LastIndexOf('.');
            if (stop < 0) return (f.Trim(' ', '.'), "");
            // Only ASCII letters and figures count in an ending, and it is lower-cased so the
            // ending sets below, which compare by ordinal, match "EXE" as well as "exe".
            var ending = new string(f[(stop + 1)..].Where(char.IsAsciiLetterOrDigit).ToArray()).ToLowerInvariant();
            f = f[..stop].TrimEnd(' ', '.');
            if (ending.Length > 0)
                return (f.Trim(' ', '.'), ending.Length > MaxEndingLength ? ending[..MaxEndingLength] : ending);
        }
    }
    #endregion

    #region Size, before it is read

    /// <summary>Whether a body-file may be kept at all, before it has been read.
    /// <para>
    /// Looked at before its bytes, because a body-file can be a great deal larger than any body,
    /// so what is decided about a body's words has no part in it.
    /// </para></summary>
    public static string? PickRefusal(string? name, long bytes)
    {
        // Uses the same ending rules as the kept name, so a refusal here and the name kept later
        // agree on what the ending is.
        var extension = OwnParts(name).Ending;
        // Refused before anything is read, because its ending says it should never have been offered.
        if (ProgramEndings.Contains(extension)) return CannotAttach(name);
        if (UndrawnPictureEndings.Contains(extension)) return PictureUnreadable(name);
        // A zero or negative size is refused as empty before the upper bound is looked at.
        if (bytes <= 0) return Empty(name);
        if (bytes > MaxFileBytes) return TooLarge(name);
        return null;
    }

    /// <summary>Endings that name a program, a script, or anything that carries one.</summary>
    static readonly HashSet<string> ProgramEndings = new(StringComparer.Ordinal)
    {
        "exe", "msi", "msix", "appx", "bat", "cmd", "com", "scr", "pif", "cpl", "dll", "sys", "drv",
        "ps1", "psm1", "vbs", "vbe", "js", "jse", "wsf", "wsh", "hta", "jar", "lnk", "url", "reg",
        "inf", "apk", "dmg", "pkg", "deb", "rpm", "sh", "iso", "vhd",
    };

    /// <summary>Pictures kept faithfully but no browser draws, for which the type is not what tells.</summary>
    static readonly HashSet<string> UndrawnPictureEndings = new(StringComparer.Ordinal)
    {
        "heic", "heif", "tif", "tiff", "bmp", "raw", "dng", "cr2", "nef", "arw", "avif",
    };

    /// <summary>What is said about a file that is, or names, a program or a script.</summary>
    public static string CannotAttach(string? name) =>
        Said(name) + " cannot be attached. Programs and scripts cannot be sent here.";

    public static string Empty(string? name) => Said(name) + " is empty.";

    public static string TooLarge(string? name) =>
        Said(name) + $" is larger than {MaxEndingLength} MB.";

    public static string PictureUnreadable(string? name) =>
        Said(name) + " could not be read as a picture. Save it again as a JPEG or PNG, and attach that.";

    /// <summary>A picture too large to draw.
    /// <para>
    /// On its own sizes, a header read and no byte of it drawn, the same as its shape is, so the
    /// refusal happens before anything costly.
    /// </para></summary>
    public static string PictureTooLarge(string? name) =>
        Said(name) + " is too large a picture to attach. Make it smaller, and attach that.";

    public static string TooManyWaiting =>
        $"You have {MaxUnsent} files attached and not sent. Send or remove some, then attach this again.";

    /// <summary>
    /// The 5 here is written out rather than taken from a constant.
    /// </summary>
    public static string FilesFull =>
        "A message can have up to 5 files.";

    /// <summary>How to say one file. A control character is not said in it, and one with no name
    /// left still has to be said about.</summary>
    static string Said(string? name)
    {
        // Control characters go before the length cut, so an escape or newline can never reach the
        // message shown.
        var kept = new string(OwnName(name).Where(c => !char.IsControl(c)).ToArray()).Trim();
        if (kept.Length > MaxFileNameLength) kept = kept[..MaxFileNameLength].Trim();
        // Used when nothing readable is left, so the message still has a subject.
        return kept.Length == 0 ? "This file" : kept;
    }

    /// <summary>The last thing a name was called, forwards or backwards, in what it was sent as.
    /// <para>
    /// Normalised to composed form, so that a name someone typed and a name a browser picked out
    /// for itself are the same name.
    /// </para></summary>
    static string OwnName(string? given)
    {
        // Both kinds of slash are treated as separators, so a full path from either Windows or a
        // Unix system leaves only the last part.
        var name = (given ?? string.Empty).Replace('\\', '/').Split('/').LastOrDefault()
            ?? string.Empty;
        try
        {
            // Normalize throws on a string that is not valid Unicode, such as a lone surrogate; in
            // that case the name is used unnormalised.
            return name.Normalize(System.Text.NormalizationForm.FormC);
        }
        catch (ArgumentException)
        {
            return name;
        }
    }
    #endregion

    #region The dates it is offered under

    /// <summary>How long a kept file is kept before it is erased.</summary>
    public static readonly TimeSpan Kept = TimeSpan.FromDays(1);

    /// <summary>Some time kept past a file's end, before it is erased.
    /// <para>
    /// What the page and the save compare against is <see cref="Kept"/>; the erasing runs an hour
    /// late.
    /// </para></summary>
    public static readonly TimeSpan EraseMargin = TimeSpan.FromHours(1);

    /// <summary>When a file is said to run out at, for a save at <paramref name="nowUtc"/>.</summary>
    public static DateTime ExpiresAt(DateTime nowUtc) => WholeSecond(nowUtc + Kept);

    /// <summary>Files that ran out before here are the ones to erase.</summary>
    public static DateTime EraseBefore(DateTime nowUtc) => nowUtc - EraseMargin;

    /// <summary>When one that would erase now is shown as erased, rather than running out:
    /// a whole second before <see cref="EraseBefore"/>.</summary>
    public static DateTime RemovedAt(DateTime nowUtc) =>
        WholeSecond(EraseBefore(nowUtc)) - TimeSpan.FromSeconds(1);

    /// <summary>Kept to a second, since the column records one.</summary>
    static DateTime WholeSecond(DateTime time) =>
        new DateTime(time.Ticks - (time.Ticks % TimeSpan.TicksPerSecond), time.Kind);

    /// <summary>Whether a file is to be erased, at <paramref name="nowUtc"/>.</summary>
    public static bool CanErase(MailFileLine file, DateTime nowUtc) =>
        file.ExpiresAt is { } keep && keep < EraseBefore(nowUtc);

    /// <summary>Whether a file may be put on a message of someone's.
    /// <para>
    /// Their own file and still within the day they kept it, so what is sent is what they kept and
    /// is still as they kept it.
    /// </para></summary>
    public static bool CanSend(MailFileLine file, int senderId, DateTime nowUtc) =>
        file.UploadedByUserId == senderId
        && file.ExpiresAt is { } keep && keep > nowUtc;

    /// <summary>Whether a file may be opened by someone.
    /// <para>
    /// One still waiting to be sent opens only for its owner within its day; one on a message opens
    /// only where the message on the thread can be opened too.
    /// </para></summary>
    public static bool FileOpensFor(
        MailFileLine file, MailLine? message, bool onThread, int readerId, DateTime nowUtc) =>
        file.ExpiresAt is not { } keep
            ? message is not null && onThread && MailRules.IsVisibleTo(message.Value, readerId, nowUtc)
        : file.UploadedByUserId == readerId && keep > nowUtc;
    #endregion

    #region The file store

    /// <summary>The store's category for a kept file, from what it is kept as.</summary>
    public static string StoreCategory(string keptType) =>
        IsPdf(keptType) ? "Pdf" : IsPicture(keptType) ? "Picture" : "Other";

    /// <summary>The store's own name for a kept file, with the ending its kind shows.
    /// <para>
    /// Not what it was called; what it was called is kept on its own. What is offered back is
    /// decided from what the bytes are, not from its ending, so this is only a label.
    /// </para></summary>
    public static string StoredName(string keptType) =>
        IsOther(keptType) ? "file.bin" : "file" + ExtensionOf(keptType);

    /// <summary>Where the store keeps these files: under the organisation.</summary>
    public static string StorePrefix(string organisationId) =>
        $"tenants/{organisationId}/{StoreEntityType}/";
    #endregion
}

/// <summary>A copied reference that could not be used, and how.</summary>
public readonly record struct MailCopiedId(string? Kind, string? Key, MailCopiedIdProblem Problem);
