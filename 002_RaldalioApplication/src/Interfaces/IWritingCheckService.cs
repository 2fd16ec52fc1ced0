namespace Raldalio.Application.Interfaces;

using Raldalio.Application.DTOs.Writing;

/// <summary>
/// Checks a piece of letter-writing for the problems a support worker would rather catch here
/// than in a meeting that they are not in.
///
/// It reads, and it reports what it found. It never changes the text — not because that could
/// not be done, but because writing a support worker has checked is exactly what they must not
/// be handed writing they have not seen. Advising is the whole of this service's job.
///
/// And it keeps nothing: the text comes in, questions come back out, and nothing is saved
/// anywhere. A text that arrives in the address bar stays where address bars keep things, so
/// *Enter* (<c>AlphaGetDataIn</c>) sends it here on the way in — and out by the mailto, which
/// speaks only once the writer has chosen to send.
/// </summary>
public interface IWritingCheckService
{
    /// <summary>The longest text checked in one pass, in characters.</summary>
    public const int MaxLength = 20000;

    /// <param name="cancellationToken">
    /// Ends the call at the provider when the writer has typed on — the screen sends each pass
    /// only once they stop, so a pass still running when they leave it is waiting on an answer
    /// nobody will read.
    /// </param>
    Task<WritingCheckResult> CheckAsync(
        WritingCheckRequest request, CancellationToken cancellationToken = default);
}
