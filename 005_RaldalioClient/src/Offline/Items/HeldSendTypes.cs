using Raldalio.Application.DTOs.Notes;
using Raldalio.Application.DTOs.Plan;

namespace Raldalio.Client.Offline.Items;

/// <summary>
/// A note a person wrote that the server had not answered yet, kept along
/// with whose record it is for.
/// </summary>
/// <remarks>
/// The subject is kept beside the write rather than inside it.
/// </remarks>
public sealed record HeldNoteSend(
    Guid ItemId,
    int SubjectId,
    SavePersonNoteRequest Request,
    string WriterVersion,
    int SchemaVersion,
    DateTime WrittenAtUtc,
    DateTime? SeenUtc,
    Guid SessionId,
    Guid? KeptOn = null);

/// <summary>
/// A journal entry a person wrote that the server had not answered yet,
/// kept along with whose record it is for.
/// </summary>
public sealed record HeldJournalSend(
    Guid ItemId,
    int ClientId,
    CreateJournalRequest Request,
    string WriterVersion,
    int SchemaVersion,
    DateTime WrittenAtUtc,
    DateTime? SeenUtc,
    Guid SessionId,
    Guid? KeptOn = null);

/// <summary>
/// What the server said to a held write, or which way it went quiet.
/// </summary>
public sealed record HeldSendAnswer(
    HeldSendEnding Ending,
    int? Status,
    string Code,
    string Message,
    string Reference,
    DateTime? ServerUtc,
    TimeSpan? RetryAfter = null)
{
    /// <summary>An ending with no answer from the server.</summary>
    public static HeldSendAnswer Lost(HeldSendEnding ending)
        => ending == HeldSendEnding.Answered
            ? throw new ArgumentException("An answered send has a status.", nameof(ending))
            : new HeldSendAnswer(ending, null, null, null, null, null);

    /// <summary>An answer in the server's own words.</summary>
    public static HeldSendAnswer Answer(
        int status,
        string code = null,
        string message = null,
        string reference = null,
        DateTime? serverUtc = null,
        TimeSpan? retryAfter = null,
        string module = null)
        => new(HeldSendEnding.Answered, status, code, message, reference, serverUtc, retryAfter)
        {
            Module = module,
        };

    /// <summary>Which part of Raldalio the answer came from, when the server said so.</summary>
    public string Module { get; init; }
}
