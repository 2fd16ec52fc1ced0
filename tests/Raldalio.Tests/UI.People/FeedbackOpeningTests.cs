using EvtaRel.UI.AppFeedback;
using Raldalio.Core.Enums;

namespace Raldalio.Tests.UI.People;

// "Suggest an idea": the form opened for an idea asks for one and sends it as an idea.
public class FeedbackOpeningTests
{
    [Fact]
    public void The_idea_opening_asks_for_an_idea_and_sends_one()
    {
        var idea = FeedbackOpening.Idea;
        Assert.Equal("What would you like?", FeedbackFormRules.WordsLabel(null, idea));
        Assert.False(FeedbackFormRules.PictureByDefault(null, idea));
        Assert.Equal(FeedbackKind.Idea, FeedbackFormRules.KindAtSend(null, idea));
    }
}
