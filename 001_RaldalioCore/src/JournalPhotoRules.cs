using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Raldalio.Core;

/// <summary>
/// The rules for a photo a myPlan journal entry carries: checked on arrival, renamed, fingerprinted
/// and counted, all decidable without any storage.
/// </summary>
/// <remarks>
/// Bytes come off the wire base64-encoded; the limit applies after decoding, because four characters
/// of base64 carry three bytes and a limit checked against the text would refuse photos well under it.
/// </remarks>
public static class JournalPhotoRules
{
    /// <summary>The largest photo one journal entry may carry, in bytes.</summary>
    /// <remarks>
    /// 10 × 2²⁰ exactly, so refusals naming the limit can say "10 MB".
    /// </remarks>
    public const int MaxBytes = 10 * 1024 * 1024;

    /// <summary>How many photos one journal entry may carry.</summary>
    public const int MaxPerEntry = 5;

    /// <summary>The document table entity a journal entry's photos live under.</summary>
    public const string DocumentEntityType = "PlanJournal";

    /// <summary>The document category a journal entry's photos carry, so its records read as what they are.</summary>
    public const string DocumentCategory = "JournalPhoto";

    /// <summary>
    /// The bytes a client sent as base64, null when they are none or cannot be read, or an empty
    /// array when the text is too long to hold a photo within the limit.
    /// </summary>
    /// <remarks>
    /// A data URL's header is allowed through (a browser's photo picker sends one), then the payload
    /// must decode to more than nothing. The limit is applied to the encoded length first - an
    /// oversized base64 string is refused on its length alone, never decoded into memory - and
    /// <see cref="Problem"/> checks the decoded bytes against the real bound.
    /// </remarks>
    public static byte[]? Decode(string? base64)
    {
        // Null, empty or only spaces reads as no photo at all, which Problem words as a photo that
        // could not be read.
        if (string.IsNullOrWhiteSpace(base64))
        {
            return null;
        }
        var text = base64.Trim();
        // The comma is found before the header check, but it only matters when the text starts
        // with "data:". Text without that header keeps any comma and then fails to decode.
        int comma = text.IndexOf(',');
        if (text.StartsWith("data:", StringComparison.OrdinalIgnoreCase) && comma > 0)
        {
            text = text[(comma + 1)..];
        }
        // The long cast keeps this sum from overflowing. Every 4 characters decode to at most 3
        // bytes, so this bounds the decoded size before anything is decoded. The +3 allows for
        // padding: 13,981,016 characters estimate 10,485,762 bytes and pass, while text much
        // longer returns empty so Problem reports it as too large.
        if ((long)text.Length / 4 * 3 > MaxBytes + 3)
        {
            return [];
        }
        try
        {
            // Whitespace or line breaks inside the payload are accepted by FromBase64String. Any
            // other bad character throws FormatException and gives null.
            byte[] bytes = Convert.FromBase64String(text);
            // A payload that decodes to zero bytes, such as "data:image/png;base64," with nothing
            // after the comma, counts as unreadable, not as too large, which keeps the empty array
            // free to mean too large.
            return bytes.Length == 0 ? null : bytes;
        }
        catch (FormatException)
        {
            return null;
        }
    }

    /// <summary>The image type a photo's own bytes say it is, or null when they say it is none.</summary>
    /// <remarks>
    /// Checked on the bytes rather than believing the extension: never from what a caller typed.
    /// </remarks>
    public static string? ImageTypeOf(byte[] bytes)
    {
        // Each check needs a minimum length before it reads bytes at fixed indexes, so short input
        // returns null instead of throwing.
        if (bytes.Length >= 3 && bytes[0] == 0xFF && bytes[1] == 0xD8 && bytes[2] == 0xFF)
        {
            return "image/jpeg";
        }
        // Only the first 4 of the 8 required bytes are compared.
        if (bytes.Length >= 8 && bytes[0] == 0x89 && bytes[1] == 0x50 && bytes[2] == 0x4E && bytes[3] == 0x47)
        {
            return "image/png";
        }
        // GIF87a / GIF89a
        if (bytes.Length >= 4 && bytes[0] == 0x47 && bytes[1] == 0x49 && bytes[2] == 0x46 && bytes[3] == 0x38)
        {
            return "image/gif";
        }
        // WebP is a RIFF container: "RIFF" then a size, then the form type at byte 8
        if (bytes.Length >= 12 && bytes[0] == 0x52 && bytes[1] == 0x49 && bytes[2] == 0x46 && bytes[3] == 0x46
            && bytes[8] == 0x57 && bytes[9] == 0x45 && bytes[10] == 0x42 && bytes[11] == 0x50)
        {
            return "image/webp";
        }
        // HEIC and HEIF are an ISO-BMFF box: the first box's four letters ("ftyp") at byte 4, and
        // the brand that follows is the format - a MP4 or a MOV wears the same first box with a
        // brand that is not a still image, so the brand is the check, not the first four letters
        if (bytes.Length >= 12 && bytes[4] == 0x66 && bytes[5] == 0x74 && bytes[6] == 0x79 && bytes[7] == 0x70)
        {
            // Bytes 8 to 11 are the brand, read as ASCII. The comparison is case-sensitive.
            var brand = Encoding.ASCII.GetString(bytes, 8, 4);
            if (brand is "heic" or "heix" or "heif" or "mif1" or "msf1" or "hevc")
            {
                return "image/heic";
            }
        }
        return null;
    }

    /// <summary>The extension a photo of this image type keeps, which wins over the sender's own file name's.</summary>
    /// <remarks>
    /// A clipboard paste may name its file "image.png" while the bytes are a JPEG, so the name
    /// follows what the bytes say.
    /// </remarks>
    public static string ExtensionOf(string imageType) => imageType switch
    {
        "image/png" => ".png",
        "image/gif" => ".gif",
        "image/webp" => ".webp",
        "image/heic" => ".heic",
        _ => ".jpg",
    };

    /// <summary>
    /// The name a photo carries when stored: the sender's base name, the bytes' own extension, and
    /// nothing else.
    /// </summary>
    /// <remarks>
    /// Name characters are letters, digits, spaces, hyphens, dots and underscores; anything else is
    /// dropped. The base name is cut so that it and the extension fit in 100 characters, so the
    /// extension is always the one the bytes say.
    /// </remarks>
    public static string FileNameOf(string? sent, string imageType)
    {
        // Any image type not listed, including an unknown one, gets ".jpg".
        string extension = ExtensionOf(imageType);
        // the bytes said what the photo is, so a name that points the other way does not stay:
        // the photo's name and its media type cannot disagree
        string name = Path.GetFileNameWithoutExtension(
            (sent ?? "").Replace('\\', '/').Split('/').LastOrDefault() ?? "") ?? "";
        // The sent extension is already stripped, and dots inside the base stay. Trimming the
        // edges again after the dots keeps "name. " from ending in a dot or a space before the
        // extension is added.
        name = new string(name.Where(c => char.IsLetterOrDigit(c)
                || c is ' ' or '-' or '.' or '_').ToArray()).Trim().Trim('.').Trim();
        // An empty base is what remains when the sent name is null or every character is dropped,
        // for example "***.png".
        if (name.Length == 0)
        {
            name = "journal";
        }
        // With ".webp" the base keeps at most 95 characters, so the stored name is never longer
        // than 100.
        int room = 100 - extension.Length;
        if (name.Length > room)
        {
            name = name[..room];
        }
        return name + extension;
    }

    /// <summary>What is wrong with one photo's bytes, or null when they will do.</summary>
    /// <remarks>
    /// The text says what happened and what to do, because it is shown to whoever took the photo.
    /// An empty array is what <see cref="Decode"/> returns for a photo too large to decode.
    /// </remarks>
    public static string? Problem(byte[]? bytes)
    {
        // Null is what Decode returns for absent, unreadable or empty data.
        if (bytes == null)
        {
            return "A photo could not be read. Take it again.";
        }
        // An empty array means oversized, as Decode returns it. The second test catches decoded
        // photos just over the limit that passed the padding allowance in Decode.
        if (bytes.Length == 0 || bytes.Length > MaxBytes)
        {
            return "A photo is larger than 10 MB. Take it again at a smaller size.";
        }
        // The photo passes on its bytes alone, whatever extension it was sent with.
        if (ImageTypeOf(bytes) == null)
        {
            return "Only photos can be added to a journal entry.";
        }
        return null;
    }

    /// <summary>What is wrong with adding <paramref name="adding"/> photos to <paramref name="already"/>, or null when it stays within the limit.</summary>
    public static string? CountProblem(int already, int adding) =>
        already + adding > MaxPerEntry ? $"A journal entry can carry {MaxPerEntry} photos at most." : null;

    /// <summary>A photo's fingerprint, in the sha256: form.</summary>
    public static string Hash(byte[] bytes) =>
        $"sha256:{Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant()}";

    /// <summary>
    /// The first problem with a set of photos, or null when they will do: <see cref="Problem"/>
    /// over each, then the count check.
    /// </summary>
    public static string? CheckAll(System.Collections.Generic.IEnumerable<string> base64Photos)
    {
        int count = 0;
        // A problem with any photo returns before the count is checked, so six photos with a bad
        // second one report the bad photo, not the count.
        foreach (var photo in base64Photos)
        {
            count++;
            var problem = Problem(Decode(photo));
            if (problem != null)
            {
                return problem;
            }
        }
        // This starts from zero, so it does not count photos the entry already carries. Callers
        // adding to an existing entry need CountProblem with the real count.
        return CountProblem(0, count);
    }
}
