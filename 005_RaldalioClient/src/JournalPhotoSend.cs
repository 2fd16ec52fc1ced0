namespace Raldalio.Client;

/// <summary>
/// The words and limits for files sent with a journal or a mail message.
/// </summary>
public static class JournalPhotoSend
{
    /// <summary>A file's size as a carer reads it: bytes, then KB, then MB.</summary>
    public static string SizeOf(long bytes) => bytes switch
    {
        < 1024 => $"{bytes} B",
        < 1024 * 1024 => $"{bytes / 1024.0:0.#} KB",
        _ => $"{bytes / 1024.0 / 1024.0:0.#} MB",
    };
}
