/*
 * Checks TextField and DateField validation. A field reports Bad only after Touch. An empty
 * required field gives a required message built from its label. The page's own check runs only on
 * values that are filled in.
 */
using EvtaRel.UI.Profile.Edit;

namespace Raldalio.Tests.UI.Profile;

/// <summary>The checks an editor field runs before a save: required, then the page's format check.</summary>
public class EditFieldRulesTests
{
    /// <summary>
    /// Stands in as the page's check: anything not exactly two characters long gets this message.
    /// </summary>
    private static string? TwoDigits(string v) => v.Length == 2 ? null : "Two digits.";

    /// <summary>
    /// Untouched, an empty required field is not yet bad. The blank optional row expects no message
    /// even though three spaces would fail TwoDigits, so blank values must skip the page's check.
    /// </summary>
    [Theory]
    [InlineData("", true, false, null)]
    [InlineData("", true, true, "Code is required.")]
    [InlineData("   ", false, true, null)]
    [InlineData("123", false, true, "Two digits.")]
    [InlineData("12", true, true, null)]
    public void A_text_field_is_checked_only_once_touched(string value, bool required, bool touched, string? message)
    {
        var field = new TextField("Code", value, required, validate: TwoDigits);
        if (touched) field.Touch();

        Assert.Equal(message is not null, field.Bad);
        if (message is not null) Assert.Equal(message, field.BadMessage);
    }

    /// <summary>
    /// Only yyyy-MM-dd is read, and the date must exist. A 30th of February fails even in the right
    /// form.
    /// </summary>
    [Theory]
    [InlineData("2024-02-30", true)]
    [InlineData("30/01/2024", true)]
    [InlineData("2024-01-30", false)]
    public void A_date_field_reads_only_the_iso_form(string typed, bool bad)
    {
        var field = new DateField("Start");
        field.Set(typed);
        field.Touch();

        Assert.Equal(bad, field.Bad);
    }
}
