/*
 * Checks the policy text helpers. They number clauses under headings, take emphasis marks off,
 * split text into words, tidy blocks, read a version history table, and take the approver from a
 * label value.
 */
using Raldalio.Core.Governance;

namespace Raldalio.Tests.Core;

public class PolicyTextTests
{
    /// <summary>
    /// Each block gets a fresh id from PolicyText.NewId, and its text defaults to "x".
    /// </summary>
    static PolicyBlock B(PolicyBlockKind kind, string text = "x") => new(PolicyText.NewId(), kind, text);

    [Fact]
    public void Numbers_count_headings_and_the_clauses_under_them()
    {
        var blocks = new[]
        {
            B(PolicyBlockKind.Paragraph), B(PolicyBlockKind.Clause), B(PolicyBlockKind.Heading),
            B(PolicyBlockKind.Clause), B(PolicyBlockKind.Bullet), B(PolicyBlockKind.Clause), B(PolicyBlockKind.Heading),
            B(PolicyBlockKind.Clause),
        };
        // Paragraphs and bullets get no number. A clause before any heading still gets "1", and
        // clauses under a heading count on as 1.1 and 1.2 past a bullet. When numbering is off,
        // every entry is empty.
        Assert.Equal(new[] { "", "1", "1", "1.1", "", "1.2", "2", "2.1" }, PolicyText.Numbers(blocks, true));
        Assert.All(PolicyText.Numbers(blocks, false), n => Assert.Equal("", n));
    }

    [Theory]
    [InlineData("**Scope** of *this* policy", "Scope of this policy")]
    [InlineData("2*3*4 stays", "2*3*4 stays")]
    public void Unmarked_takes_emphasis_marks_off(string marked, string plain) =>
        Assert.Equal(plain, PolicyText.Unmarked(marked));

    [Fact]
    public void Words_are_lower_case_without_punctuation() =>
        Assert.Equal(new[] { "staff", "don't", "share", "numbers", "2024" }, PolicyText.Words("Staff don't share: numbers (2024)."));

    [Fact]
    public void Tidy_drops_empty_blocks_and_gives_a_repeated_id_a_new_one()
    {
        // The blank block is dropped and the text trimmed; the first "a" keeps its id while the
        // repeated "a" gets a new one.
        var tidy = PolicyText.Tidy([new("a", PolicyBlockKind.Clause, " one "), new("b", PolicyBlockKind.Clause, "  "), new("a", PolicyBlockKind.Clause, "two")]);
        Assert.Equal(new[] { "one", "two" }, tidy.Select(b => b.Text));
        Assert.Equal("a", tidy[0].Id);
        Assert.NotEqual("a", tidy[1].Id);
    }

    [Fact]
    public void History_table_rows_are_read_by_their_columns()
    {
        // Rows sit under a tab-separated header. Dates come as "3 May 2023" and "10/06/2024", and
        // the second is read day first as 10 June.
        var page = "Version history\nVersion\tDate\tChanges\tApproved by\n1.0\t3 May 2023\tFirst issue\tJane Smith\n1.1\t10/06/2024\tReviewed\tBoard";
        var read = PolicyHistory.Read([page]);
        Assert.Equal(2, read.Rows.Count);
        Assert.Equal(("1.1", new DateTime(2024, 6, 10), "Reviewed"), (read.Rows[1].Version, read.Rows[1].Date!.Value, read.Rows[1].Changes));
        Assert.Equal("Jane Smith", read.Rows[0].ApprovedBy);
    }

    [Theory]
    [InlineData("the Board 3 May 2024", "the Board")]
    [InlineData("12/05/2024", null)]
    public void Approver_is_the_label_value_without_its_date(string value, string? approver) =>
        Assert.Equal(approver, PolicyLayout.Approver(value));
}
