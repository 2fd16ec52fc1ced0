/*
 * Checks StoredFileRules.Distribute, which sorts stored files into boxes by category. Each group
 * gives an id, a heading name and a flag that marks the box for every other file.
 */
using EvtaRel.UI.Profile.Edit;
using Raldalio.Application.DTOs.Documents;
using ValraNix.DocumentStorage.Enums;

namespace Raldalio.Tests.UI.People;

public class StoredFileRulesTests
{
    /// <summary>
    /// Only the category varies; it also forms the file name.
    /// </summary>
    private static DocumentListDto File(string category) => new(Guid.NewGuid(), "User", "1", category, null,
        category + ".pdf", 1, "1 B", "application/pdf", 1, DateTime.UtcNow, Guid.Empty, null,
        default(DocumentAccessLevel), null, false, null);

    [Theory]
    [InlineData("visa", 0)]
    [InlineData("Contract", 1)]
    [InlineData("Unknown", 1)]
    public void Distribute_puts_a_file_in_its_heading_or_the_every_other_box(string category, int box)
    {
        // visa matches the Visa heading regardless of case, and Contract matches its own heading.
        // Unknown matches neither, so it goes to Contract, the group flagged true.
        var groups = new[] { (1, "Visa", false), (2, "Contract", true) };
        var boxes = StoredFileRules.Distribute([File(category)], groups);
        Assert.Single(boxes[box].Files);
        Assert.Empty(boxes[1 - box].Files);
    }

    [Fact]
    public void Distribute_falls_back_to_the_first_group_when_none_is_marked()
    {
        // With no group flagged, an unmatched file goes to the first group. With no groups at all,
        // there are no boxes.
        var boxes = StoredFileRules.Distribute([File("Other")], new[] { (1, "Visa", false), (2, "Contract", false) });
        Assert.Single(boxes[0].Files);
        Assert.Empty(StoredFileRules.Distribute([File("Other")], Array.Empty<(int, string, bool)>()));
    }
}
