using Raldalio.Application.Help;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The Help modal's own question line — one persisted question in, the indexed sections most
/// likely to answer it out, ranked by the on-drive classifier rather than a left-to-right node count. The
/// keyword retrieval and the pass below it stay where they were: the classifier picks among what retrieval brought
/// up, never instead of it.
/// </summary>
public interface IHelpAskService
{
    /// <summary>
    /// Whether this tenant is on a root that may use the network, isn't blocked from doing so, and has a published
    /// section to answer from — the same three conditions the pass itself checks, so a disabled control and a pass
    /// that isn't about to run never disagree.
    /// </summary>
    bool IsAvailable { get; }

    /// <summary>
    /// Asks one question on <paramref name="request"/>'s behalf. Works whether or not the pass may run — retrieval
    /// alone is <see cref="AskHelpAnswer.List"/> — and starts its own transaction; the caller opens none.
    /// </summary>
    Task<AskHelpAnswer> AskAsync(AskHelpRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// The asking person's own recent questions, newest first — never a read across people.
    /// </summary>
    Task<List<HelpConversationDto>> GetMineAsync();

    /// <summary>
    /// A thumbs up or down on one answer — one vote per answer, overwritten on a second. Nothing reads a
    /// section's accumulated vote yet; the column and this surface exist so there's somewhere to start from when a
    /// section's wording is being worked on.
    /// </summary>
    Task RateAsync(int conversationId, RateHelpRequest request);
}
