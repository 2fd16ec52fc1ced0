/*
 * Tests how GridXlsx turns cell text into numbers, flagging money amounts, and how it writes sum
 * formulas. It then opens the bytes from XlsxSheet.Build as a zip archive to check that a money
 * column gets a totals formula.
 */
using System.IO;
using System.IO.Compression;
using EvtaRel.UI.Components;

namespace Raldalio.Tests.UI;

public class GridXlsxTests
{
    [Theory]
    [InlineData("$1,234.50", 1234.50, true)]
    [InlineData("-12", -12, false)]
    [InlineData("3.25", 3.25, true)]
    public void Text_that_reads_as_a_number_becomes_one(string text, double number, bool amount)
    {
        // Typed returns the parsed decimal and reports through money whether the text reads as an
        // amount. In these cases the dollar-and-cents text and the two-decimal text do; the whole
        // number does not.
        Assert.Equal((decimal)number, GridXlsx.Typed(text, out bool money));
        Assert.Equal(amount, money);
    }

    [Theory]
    [InlineData("021 555 123")]
    [InlineData("0042")]
    [InlineData("Ward 3")]
    public void Text_that_is_not_a_figure_stays_text(string text)
    {
        // Digits split by spaces, leading zeros and words must come back from Typed unchanged, and
        // Number gives null for them.
        Assert.Equal(text, GridXlsx.Typed(text, out _));
        Assert.Null(GridXlsx.Number(text));
    }

    /// <summary>
    /// Column indexes start at zero. 0 is A, and 27 is AB, since A to Z take 0 to 25 and AA is 26.
    /// The grouped form uses SUBTOTAL with function 9, which is the spreadsheet sum.
    /// </summary>
    [Theory]
    [InlineData(0, 5, 7, false, "SUM(A5:A7)")]
    [InlineData(27, 2, 9, true, "SUBTOTAL(9,AB2:AB9)")]
    public void Sum_formulas_name_the_column_and_rows(int col, int first, int last, bool grouped, string formula)
        => Assert.Equal(formula, GridXlsx.SumFormula(col, first, last, grouped));

    [Fact]
    public void A_sheet_with_a_money_column_is_a_workbook_with_a_totals_formula()
    {
        // Paid is the second column, so it is column B, and it is declared with Money, which gives
        // it the totals formula.
        byte[] xlsx = XlsxSheet.Build("Claims", "", "Claims",
            [XlsxSheet.Column<(string Who, decimal Paid)>("Who", r => r.Who), XlsxSheet.Money<(string Who, decimal Paid)>("Paid", r => r.Paid)],
            [("Ana", 10.5m), ("Ben", 2m)]);
        using var zip = new ZipArchive(new MemoryStream(xlsx));
        string sheet = new StreamReader(zip.GetEntry("xl/worksheets/sheet1.xml")!.Open()).ReadToEnd();
        Assert.NotNull(zip.GetEntry("xl/workbook.xml"));
        // The two data rows sit on sheet rows 5 and 6 in this layout, so the total over Paid
        // covers B5:B6.
        Assert.Contains("<f>SUM(B5:B6)</f>", sheet);
        Assert.Contains("Ana", sheet);
    }
}
