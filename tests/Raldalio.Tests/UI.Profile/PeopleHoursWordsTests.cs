using Raldalio.Client.Appointments;

namespace Raldalio.Tests.UI.Profile;

public class PeopleHoursWordsTests
{
    [Theory]
    [InlineData(-2.0, false, "short")]   // a client line below its plan is short
    [InlineData(-2.0, true, "under")]    // a staff member below expected is under
    [InlineData(3.0, true, "over")]
    public void Difference_names_the_gap_for_whom_it_is(double hours, bool employed, string word)
        => Assert.EndsWith(word, PeopleHoursWords.Difference(hours, employed: employed));

    [Fact]
    public void Difference_reads_a_tiny_residue_as_no_gap_and_no_plan_as_nothing()
    {
        Assert.DoesNotContain("short", PeopleHoursWords.Difference(-0.04));
        Assert.Null(PeopleHoursWords.Difference(null));
    }
}
