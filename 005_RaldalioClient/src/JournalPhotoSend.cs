using Raldalio.Application.DTOs.Plan;
using Raldalio.Core;

namespace Raldalio.Client;

/// <summary>
/// The words and limits for photos sent with a journal entry, and for files sent with a mail
/// message, on the rules the server checks (<see cref="JournalPhotoRules"/>).
/// </summary>
public static class JournalPhotoSend
{
    /// <summary>What a journal send that threw fell short on: the entry itself, or only its photos (the entry landed).</summary>
    public enum Failure { Entry, Photos }

    /// <summary>
    /// What <paramref name="thrown"/> fell short on. The service's answer names no failure of the photos alone (no code,
    /// no status), so every failure is the entry's own until it does.
    /// </summary>
    public static Failure Of(Exception thrown) => Failure.Entry;

    /// <summary>A photo chosen for an entry and not sent yet: its name, type, bytes as base64 and size.</summary>
    public sealed record Picked(string Name, string ContentType, string Base64, long Size);

    /// <summary>How long the browser may take to make a smaller copy before the original is used.</summary>
    public static readonly TimeSpan ShrinkWait = TimeSpan.FromSeconds(10);

    /// <summary>How many more photos the entry may carry, with <paramref name="kept"/> kept and <paramref name="count"/> chosen.</summary>
    public static int Room(int kept, int count) => Math.Max(0, JournalPhotoRules.MaxPerEntry - kept - count);

    /// <summary>The line under the photos: how many there are of the most an entry carries.</summary>
    public static string CountLine(int kept, int count) =>
        $"{kept + count} of {JournalPhotoRules.MaxPerEntry} photos";

    /// <summary>Why some of a pick were left out, with room for <paramref name="room"/> more.</summary>
    public static string TooMany(int room) => room <= 0
        ? $"A journal entry can carry {JournalPhotoRules.MaxPerEntry} photos at most."
        : $"A journal entry can carry {JournalPhotoRules.MaxPerEntry} photos at most, so only {room} more {(room == 1 ? "was" : "were")} added.";

    /// <summary>Whether the browser says the file is a picture.</summary>
    public static bool IsImage(string? contentType) =>
        contentType is not null && contentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase);

    /// <summary>The name a photo is sent under: its own base name with the extension of its type.</summary>
    public static string NameOf(string fileName, string contentType) =>
        JournalPhotoRules.FileNameOf(fileName, contentType);

    /// <summary>What keeps a photo from being sent as it is, or null when it can go.</summary>
    public static string? Problem(string contentType, long size) =>
        !IsImage(contentType) ? "Only photos can be added to a journal entry."
        : size <= 0 || size > JournalPhotoRules.MaxBytes ? "A photo is larger than 10 MB. Take it again at a smaller size."
        : null;

    /// <summary>The chosen photos as the entry's request carries them.</summary>
    public static List<JournalPhotoUpload> Uploads(IReadOnlyList<Picked> picked) =>
        [.. picked.Select(p => new JournalPhotoUpload(p.Base64, p.Name, p.ContentType))];

    /// <summary>A file's size as a carer reads it: bytes, then KB, then MB.</summary>
    public static string SizeOf(long bytes) => bytes switch
    {
        < 1024 => $"{bytes} B",
        < 1024 * 1024 => $"{bytes / 1024.0:0.#} KB",
        _ => $"{bytes / 1024.0 / 1024.0:0.#} MB",
    };
}
