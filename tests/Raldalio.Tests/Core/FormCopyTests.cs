/*
 * Tests that FormCopy.Of drops a field's show condition when a field in that condition's chain is
 * not carried into the copy.
 */
using Raldalio.Core.Forms;

namespace Raldalio.Tests.Core;

public class FormCopyTests
{
    [Fact]
    public void A_condition_whose_chained_field_is_not_copied_is_dropped()
    {
        // Field b's condition chains through to s, the system field in this source. The test
        // expects b's whole When to be null in the copy.
        var when = new FormCondition { Field = "a", Values = ["yes"], And = new FormCondition { Field = "s", Any = true } };
        var source = new FormDefinitionBody
        {
            Sections =
            [
                new() { Key = "s1", Title = "One", Fields =
                [
                    new() { Key = "a" },
                    new() { Key = "s", IsSystem = true },
                    new() { Key = "b", When = when },
                ] },
            ],
        };

        var copy = FormCopy.Of(source, "Copy", "C");

        Assert.Null(copy.Field("b")!.When);
    }
}
