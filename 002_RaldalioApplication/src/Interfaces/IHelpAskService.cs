using Raldalio.Application.Help;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The Help modal's own question line (PLAN-48.md §4) — one persisted question in, the indexed sections most
/// likely to answer it out, ranked by the on-drive classifier rather than a left-to-right node count (§4.2). The
/// keyword retrieval and the pass below it stay where they were: the classifier picks among what retrieval brought
/// up, never instead of it.
/// </summary>
public interface IHelpAskService
{
    /// <summary>
    /// Whether this tenant is on a root that may use the network, isn't blocked from doing so, and has a published
    /// section to answer from — the same three conditions the pass itself checks, so a disabled control and a pass
    /// that isn't about to run never disagree (PLAN-48.md §4.3).
    /// </summary>
    bool IsAvailable { get; }

    /// <summary>
    /// Asks one question on <paramref name="request"/>'s behalf. Works whether or not the pass may run — retrieval
    /// alone is <see cref="AskHelpAnswer.List"/> — and starts its own transaction; the caller opens none (PLAN-45.md
    /// §3.13, PLAN-48.md §4.5.2).
    /// </summary>
    Task<AskHelpAnswer> AskAsync(AskHelpRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// The asking person's own recent questions, newest first — never a read across people (§4.6).
    /// </summary>
    Task<List<HelpConversationDto>> GetMineAsync();

    /// <summary>
    /// A thumbs up or down on one answer (§4.11) — one vote per answer, overwritten on a second. Nothing reads a
    /// section's accumulated vote yet; the column and this surface exist so there's somewhere to start from when a
    /// section's wording is being worked on (§5.1).
    /// </summary>
    Task RateAsync(int conversationId, RateHelpRequest request);
}
