/*
 * Holds the one file-viewing request at a time and raises Changed whenever it is set or cleared.
 * Show starts a request at a chosen file, Close clears it, and listeners read Showing after each
 * event.
 */
namespace EvtaRel.UI.Services;

public sealed class FileViewer
{
    public Request? Showing { get; private set; }

    public event Action? Changed;

    public void Show(IReadOnlyList<File> files, int at, Words words)
    {
        // With no files there is no index to clamp to, because Clamp's max would be -1, so Showing
        // and listeners stay untouched.
        if (files.Count is 0) return;
        // Clamping keeps At a valid index: with three files, an at of 7 becomes 2 and an at of -1
        // becomes 0.
        Showing = new Request(files, Math.Clamp(at, 0, files.Count - 1), words);
        Changed?.Invoke();
    }

    public void Close()
    {
        // Closing when nothing is showing raises no event.
        if (Showing is null) return;
        Showing = null;
        Changed?.Invoke();
    }

    public sealed record Content(byte[] Bytes, string ContentType, string FileName);

    public sealed record File(string Key, string Name,
        Func<Task<Content>> Read, bool Drawn = true);

    public sealed record Words
    {
        public required Func<int, int, string> FileOf { get; init; }
        public required Func<int, int, string, string> FileOfSpoken { get; init; }
        public required string Previous { get; init; }
        public required string Next { get; init; }
        public required string SaveCopy { get; init; }
        public required string Reading { get; init; }
        public required string DidNotOpen { get; init; }
        public required string NotYours { get; init; }
        public required string NotShown { get; init; }
        public required string NotDrawn { get; init; }
        public required Func<string, string> SavedTo { get; init; }
        public required string Saved { get; init; }
        public required Func<string, string> NotSaved { get; init; }
    }

    public sealed record Request(IReadOnlyList<File> Files, int At,
        Words Words);
}
