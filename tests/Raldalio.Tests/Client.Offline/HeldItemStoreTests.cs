/*
 * Drives the held-item store over in-memory files and keys. A held note is keyed by its account
 * and idempotency key: holding the same content again returns the same item id, other content
 * under a used key is refused, and a blank key or one containing a space is refused with
 * Words.NoKey. Listing and counts are per account, and discarding asks a callback whether the item
 * is already being sent.
 */
using Raldalio.Application.DTOs.Notes;
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Items;
using Raldalio.Core.Enums;

namespace Raldalio.Tests.Client.Offline;

/// <summary>Keeping a note while the service cannot be reached: kept once, listed, refused when it differs, discarded.</summary>
public class HeldItemStoreTests
{
    private static readonly OfflineAccount Account = new(Guid.NewGuid(), Guid.NewGuid());
    /// <summary>
    /// xUnit builds a new class instance for each test, so this store and its memory backing are
    /// never shared between tests.
    /// </summary>
    private readonly HeldItemStore _store = new(new MemoryOfflineFiles(), new MemoryOfflineLocalKeys(), new HeldWorkOptions("1.0.0"));

    /// <summary>
    /// Only the account, the idempotency key and the body vary between tests, so any difference the
    /// store sees comes from those three.
    /// </summary>
    private static HeldNoteAdd Note(string key, string body = "Went for a walk", OfflineAccount? account = null) => new(
        account ?? Account, AuthorUserId: 7, SubjectId: 12, UserType.ServiceClient, "Ann Smith\nDaily note",
        new SavePersonNoteRequest { Title = "Walk", Body = body, CategoryId = 3, IdempotencyKey = key },
        new DateTime(2026, 12, 1, 9, 0, 0, DateTimeKind.Utc), null);

    [Fact]
    public async Task A_note_is_kept_once_and_listed_with_what_was_typed()
    {
        var first = await _store.HoldNoteAddAsync(Note("k-1"));
        var again = await _store.HoldNoteAddAsync(Note("k-1"));

        Assert.True(first.Kept);
        // The second hold of identical content must give back the first item's id rather than a
        // new one, and the listing must still hold just one item.
        Assert.Equal(first.ItemId, again.ItemId);
        var listing = await _store.ListAsync(Account);
        var held = Assert.Single(listing.Items);
        Assert.Equal("Went for a walk", held.Parts!.Typed.Body);
        Assert.Equal(1, (await _store.CountsAsync(Account)).Waiting);
    }

    [Fact]
    public async Task Other_words_under_the_same_key_are_refused()
    {
        await _store.HoldNoteAddAsync(Note("k-2"));
        var other = await _store.HoldNoteAddAsync(Note("k-2", body: "Something else"));

        Assert.False(other.Kept);
        Assert.Single((await _store.ListAsync(Account)).Items);
    }

    [Theory]
    [InlineData("")]
    [InlineData("has space")]
    public async Task A_note_without_a_usable_key_is_not_kept(string key)
    {
        var held = await _store.HoldNoteAddAsync(Note(key));
        Assert.False(held.Kept);
        Assert.Equal(HeldItemStore.Words.NoKey, held.Why);
    }

    [Fact]
    public async Task A_discarded_note_is_gone_unless_it_is_on_its_way()
    {
        var held = await _store.HoldNoteAddAsync(Note("k-3"));

        // A callback returning true means the item is on its way, so the discard returns false and
        // the item stays. Returning false lets the discard go through.
        Assert.False(await _store.DiscardAsync(Account, held.ItemId!.Value, () => true));
        Assert.True(await _store.DiscardAsync(Account, held.ItemId!.Value, () => false));
        Assert.Empty((await _store.ListAsync(Account)).Items);
    }

    [Fact]
    public async Task One_account_never_sees_another_accounts_notes()
    {
        await _store.HoldNoteAddAsync(Note("k-4"));
        Assert.Empty((await _store.ListAsync(new OfflineAccount(Guid.NewGuid(), Guid.NewGuid()))).Items);
    }
}
