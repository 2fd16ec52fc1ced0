/*
 * Checks PharmacyClientPicker. Match filters candidates by every word of a search term, and Pieces
 * splits a name into marked and unmarked runs for highlighting.
 */
using EvtaRel.UI.Residential;
using Raldalio.Application.DTOs.ResidentialHouses;

namespace Raldalio.Tests.UI.Meetings;

public class PharmacyClientPickerTests
{
    private static readonly PharmacyCandidateDto[] People =
        new[] { "Joanna Reid", "Annika Berg", "Tom Ward" }.Select((n, i) => new PharmacyCandidateDto { ClientId = i + 1, Name = n }).ToArray();

    /// <summary>
    /// ann matches inside both Annika and Joanna, and Annika comes first because her name starts
    /// with it. Matching ignores case. One word with no match empties the list, and a blank term
    /// keeps everyone in the given order.
    /// </summary>
    [Theory]
    [InlineData("ann", "Annika Berg|Joanna Reid")]
    [InlineData("ANN reid", "Joanna Reid")]
    [InlineData("ann zed", "")]
    [InlineData(" \t", "Annika Berg|Joanna Reid|Tom Ward")]
    public void Match_narrows_by_every_word_and_puts_name_starts_first(string term, string expected) =>
        Assert.Equal(expected, string.Join("|", PharmacyClientPicker.Match(People, term).Select(c => c.Name)));

    [Fact]
    public void Pieces_mark_the_first_occurrence_of_each_word()
    {
        // Each word marks only its first occurrence and keeps the name's own casing. An empty name
        // gives no pieces.
        var pieces = PharmacyClientPicker.Pieces("Anna Berg", "an be");
        Assert.Equal(new[] { ("An", true), ("na ", false), ("Be", true), ("rg", false) }, pieces.ToArray());
        Assert.Empty(PharmacyClientPicker.Pieces("", "an"));
    }
}
