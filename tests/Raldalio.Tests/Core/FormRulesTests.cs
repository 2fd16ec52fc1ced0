/*
 * Checks that a number below its minimum gets a message naming that minimum, even when the minimum
 * is zero and "-2" is the text entered.
 */
using Raldalio.Core.Forms;

namespace Raldalio.Tests.Core;

public class FormRulesTests
{
    [Fact]
    public void A_number_below_a_minimum_of_zero_says_the_minimum()
    {
        var field = new FormFieldDef { Key = "n", Kind = FormFieldKind.Number, Limits = new FormLimits { Min = 0 } };
        Assert.Equal("At least 0.", FormRules.Limit(field, FormValue.OfText("-2"), new Dictionary<string, FormValue>(), new DateTime(2026, 3, 2)));
    }
}
