/*
 * Tests HelpState.LoadMineAsync when a second person's load starts before the first person's
 * answer has come back. The stub holds the first answer open until the second load is already
 * under way, so the late first answer arrives last. Mine must still hold only the second person's
 * reports.
 */
using EvtaRel.UI.Help;
using Raldalio.Application.DTOs.Management;
using Raldalio.Tests.UI.Roster;

namespace Raldalio.Tests.UI;

// Help (job 14): the reports a person has sent.
public class HelpStateTests
{
    [Fact]
    public async Task The_next_person_gets_their_own_reports_while_the_last_ones_are_still_coming()
    {
        var ann = new TaskCompletionSource<List<FeedbackSentDto>>();
        var ben = new List<FeedbackSentDto> { new() { Id = 2, Heading = "Ben's report" } };
        var calls = 0;
        // The first GetMyFeedbackAsync call gets the pending task and later calls get the second
        // person's list. Any other method name gets null from the lambda.
        var api = ApiStub.With((name, _) => name == "GetMyFeedbackAsync" ? (++calls == 1 ? ann.Task : Task.FromResult(ben)) : null);
        var help = new HelpState();

        var annLoad = help.LoadMineAsync(api, "1|Hillside");
        var benLoad = help.LoadMineAsync(api, "2|Hillside");
        // The first answer is released only after both loads have begun, so it finishes after the
        // second load.
        ann.SetResult([new() { Id = 1, Heading = "Ann's report" }]);
        await Task.WhenAll(annLoad, benLoad);

        Assert.Equal([2], help.Mine!.Select(r => r.Id));
    }
}
