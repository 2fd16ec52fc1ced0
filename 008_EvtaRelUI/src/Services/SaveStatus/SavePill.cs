namespace EvtaRel.UI.Services.SaveStatus;

/// <summary>What a save-status pill says, and the labels of what is clicked on it.</summary>
public static class SavePill
{
    /// <summary>The lead of the kept line.</summary>
    public const string KeptLead = "Kept on this computer.";

    /// <summary>The rest of the kept line.</summary>
    public const string KeptRest = "It will be sent when Raldalio answers.";

    /// <summary>
    /// Followed by a reason from Why or OutboxWhy and then NotKeptRest.
    /// </summary>
    public const string NotKeptLead = "Not kept on this computer:";

    public const string CopyText = "Copy text";

    public const string Copied = "Copied";

    /// <summary>What is said when the disk refuses for lack of room.</summary>
    public const string DiskFull = "the disk is full";

    /// <summary>What is said when the platform will not protect the draft.</summary>
    public const string NotSealed = "Windows would not protect it";

    /// <summary>What is said when the draft could not be written for any other reason.</summary>
    public const string NotWritten = "it could not be written";

    /// <summary>Another window is writing held work.</summary>
    public const string OutboxBusy = "another window is writing held work";

    /// <summary>The computer's key for held work could not be read.</summary>
    public const string OutboxNoKey = "this computer's key could not be read";

    /// <summary>Held work is not running on this computer.</summary>
    public const string OutboxNotRunning = "held work is not running";

    /// <summary>
    /// Turns what the held-work keeper said when it could not keep something
    /// into what the pill shows.
    /// </summary>
    public static string OutboxWhy(string keeperSaid) => keeperSaid switch
    {
        "Held work is being written by another window. Try again." => OutboxBusy,
        "This computer's key for held work could not be read." or "This computer's key for naming held work could not be read." => OutboxNoKey,
        "Held work is not running on this computer, so it is not kept." => OutboxNotRunning,
        _ => NotWritten,
    };

    /// <summary>
    /// A null or unlisted reason reads as "it could not be written".
    /// </summary>
    public static string Why(Drafts.DraftNotKept? why) => why switch
    {
        Drafts.DraftNotKept.DiskFull => DiskFull,
        Drafts.DraftNotKept.NotSealed => NotSealed,
        _ => NotWritten,
    };

    /// <summary>
    /// E.g. "the disk is full" gives "the disk is full. Copy your text before closing this form."
    /// </summary>
    public static string NotKeptRest(string why) => why + ". Copy your text before closing this form.";

    /// <summary>
    /// What a phase says on the line. A phase that shows nothing says nothing.
    /// </summary>
    public static string? Line(SaveStatusPhase phase, string? why) => phase switch
    {
        SaveStatusPhase.Kept => "Kept on this computer. It will be sent when Raldalio answers.",
        SaveStatusPhase.NotKept => NotKeptLead + " " + NotKeptRest(why ?? NotWritten),
        _ => null,
    };
}

/// <summary>The system clock for the save-status pill, counting from when it was created.</summary>
public sealed class SystemSaveStatusClock : ISaveStatusClock
{
    /// <summary>
    /// One shared instance, so every pill using it counts from the same start.
    /// </summary>
    public static readonly SystemSaveStatusClock Instance = new();

    /// <summary>
    /// Monotonic, so system clock changes do not move Now.
    /// </summary>
    private readonly System.Diagnostics.Stopwatch _watch = System.Diagnostics.Stopwatch.StartNew();

    public TimeSpan Now => _watch.Elapsed;
    public Task Delay(TimeSpan delay, CancellationToken cancellation = default) =>
        Task.Delay(delay, cancellation);
}
