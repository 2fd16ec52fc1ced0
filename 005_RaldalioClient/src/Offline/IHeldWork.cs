using Raldalio.Application.DTOs.Notes;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Offline;

/// <summary>
/// Holds the writes the person started while the Service could not be reached — the note,
/// the journal they typed — until they can be sent.
/// </summary>
public interface IHeldWork
{
    /// <summary>
    /// Record a note the person just wrote, with the request the connected save would have sent.
    /// </summary>
    Task<HoldResult> HoldNoteAddAsync(HeldNoteAdd note, CancellationToken cancellationToken = default);

    /// <summary>
    /// Record a journal the person just wrote. Unless an implementation says otherwise,
    /// journal entries are not kept.
    /// </summary>
    Task<HoldResult> HoldJournalAddAsync(HeldJournalAdd journal, CancellationToken cancellationToken = default)
        => Task.FromResult(HoldResult.NotKept("Journal entries are not kept here."));

    /// <summary>What is held, and how each hold has fared.</summary>
    IReadOnlyList<HeldItemView> Items { get; }

    /// <summary>An item was held, or discarded: re-read <see cref="Items"/>.</summary>
    event Action Changed;

    /// <summary>Stop keeping <paramref name="itemId"/>.</summary>
    Task<bool> DiscardAsync(Guid itemId, CancellationToken cancellationToken = default);
}

/// <summary>
/// Whether a write was held. <paramref name="ItemId"/> is set when it was kept;
/// <paramref name="Why"/> says why it was not.
/// </summary>
public sealed record HoldResult(bool Kept, Guid? ItemId, string? Why)
{
    /// <summary>
    /// Builds a kept result: ItemId is set and Why stays null, so a caller can test Kept or
    /// ItemId.HasValue and get the same answer.
    /// </summary>
    public static HoldResult KeptAs(Guid itemId) => new(true, itemId, null);

    /// <summary>
    /// Builds a refused result: ItemId is always null and the reason goes in Why, as the default
    /// journal hold does when an implementation keeps no journal entries.
    /// </summary>
    public static HoldResult NotKept(string why) => new(false, null, why);
}
