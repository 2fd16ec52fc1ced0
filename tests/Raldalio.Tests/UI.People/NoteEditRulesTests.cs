/*
 * Checks NoteEditRules, which builds the category and tier choices for editing a note and the
 * heading line shown above it.
 */
using EvtaRel.UI.Profile;
using Raldalio.Application.DTOs.Notes;

namespace Raldalio.Tests.UI.People;

public class NoteEditRulesTests
{
    private static readonly PersonNotesDto Notes = new()
    {
        Categories = [new() { Id = 1, Name = "General" }],
        WritableTiers = [new() { Id = 10, Name = "Everyone" }],
    };

    [Fact]
    public void A_retired_category_and_an_unwritable_tier_of_the_note_stay_on_offer()
    {
        // The note is in category 2 and tier 20, and the lists offer neither. Both are added after
        // the offered entries, so the note's current values can still be chosen. With no note,
        // only the one writable tier is offered.
        var note = new PersonNoteDto { CategoryId = 2, CategoryName = "Old", TierId = 20, TierName = "Managers" };
        Assert.Equal([(1, "General"), (2, "Old")], NoteEditRules.Categories(Notes, note));
        Assert.Equal([(10, "Everyone"), (20, "Managers")], NoteEditRules.Tiers(Notes, note));
        Assert.Single(NoteEditRules.Tiers(Notes, null));
    }

    [Theory]
    [InlineData(true, NoteEditRules.ChangeLine)]
    [InlineData(false, NoteEditRules.ReadLine)]
    public void HeadLine_follows_the_servers_answer(bool canChange, string expected)
    {
        // HeadLine chooses between its two constants by the note's CanChange flag alone.
        Assert.Equal(expected, NoteEditRules.HeadLine(new PersonNoteDto { CanChange = canChange }));
    }
}
