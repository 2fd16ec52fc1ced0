using Raldalio.Application.Plan;

namespace Raldalio.Tests.Application;

public class AssessmentBaseCheckTests
{
    [Theory]
    [InlineData("b1", null, "b1", "new", AssessmentBaseVerdict.Save)]          // written over what the writer saw
    [InlineData("b0", "b1", "b1", "new", AssessmentBaseVerdict.Save)]          // over what the writer last sent
    [InlineData("b1", null, "new", "new", AssessmentBaseVerdict.Done)]         // the same save arrives again
    [InlineData("b1", "b2", "other", "new", AssessmentBaseVerdict.BaseChanged)] // someone else saved in between
    public void A_save_goes_in_only_over_the_version_its_writer_saw(
        string? baseToken, string? sentToken, string current, string incoming, AssessmentBaseVerdict verdict)
        => Assert.Equal(verdict, AssessmentBaseCheck.Judge(baseToken, sentToken, current, incoming));
}
