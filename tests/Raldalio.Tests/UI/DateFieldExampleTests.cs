using EvtaRel.UI.Components;

namespace Raldalio.Tests.UI;

// The date fields tell the user to type "16 11 2026" (DatePickRules.MaskHelp); that example is taken.
public class DateFieldExampleTests
{
    [Fact]
    public void The_typed_example_is_read_as_its_date() =>
        Assert.Equal(new DateTime(2026, 11, 16), DatePickRules.ParseTyped("16 11 2026", new DateTime(2026, 1, 5)));
}
