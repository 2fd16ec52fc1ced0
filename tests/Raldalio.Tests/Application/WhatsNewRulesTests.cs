/*
 * Checks which What's New lines are carried onto a given sheet, and how a part word maps to a
 * sheet, with an empty word mapping to none.
 */
using Raldalio.Application.DTOs.Updates;
using Raldalio.Application.Updates;

namespace Raldalio.Tests.Application;

public class WhatsNewRulesTests
{
    private static WhatsNewLineDto Line(string part, string version) => new(1, part, version, "main", "t", "g", "", DateTime.UtcNow);

    [Theory]
    [InlineData("Api", "9.0.0", WhatsNewSheet.Phone, "1.0.0", true)]
    [InlineData("pc", "2.1.0", WhatsNewSheet.Pc, "2.1.0.7", true)]
    [InlineData("Pc", "2.2.0", WhatsNewSheet.Pc, "2.1.9", false)]
    [InlineData("Phone", "1.0.0", WhatsNewSheet.Pc, "3.0.0", false)]
    [InlineData("Pc", "not a version", WhatsNewSheet.Pc, "1.0.0", true)]
    public void A_line_is_carried_to_its_own_sheet_from_its_version(string part, string from, WhatsNewSheet sheet, string shown, bool carried)
        => Assert.Equal(carried, WhatsNewRules.Carried(Line(part, from), sheet, Version.Parse(shown)));

    [Theory]
    [InlineData("PC", WhatsNewSheet.Pc)]
    [InlineData("phone", WhatsNewSheet.Phone)]
    [InlineData("", null)]
    public void SheetOf_reads_the_word_Word_gives(string word, WhatsNewSheet? sheet)
        => Assert.Equal(sheet, WhatsNewRules.SheetOf(word));
}
