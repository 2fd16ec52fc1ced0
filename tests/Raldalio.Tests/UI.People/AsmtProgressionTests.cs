/*
 * Checks AsmtProgression, which walks a fixed list of questions and moves Current to the next
 * question not yet done. It keeps completed questions as prefixed keys in a store it reads through
 * a callback.
 */
using EvtaRel.UI.Profile.Assessment.Controls;

namespace Raldalio.Tests.UI.People;

public class AsmtProgressionTests
{
    [Fact]
    public void Complete_marks_the_question_and_opens_the_next_undone_wrapping_round()
    {
        var store = new List<string> { "p:B" };
        // B is already done through the stored p:B key, so the walk opens on A.
        var walk = new AsmtProgression(["A", "B", "C", "D"], () => store, "p:");
        Assert.Equal("A", walk.Current);
        walk.Open("C");
        Assert.True(walk.Complete("C"));
        Assert.Equal("D", walk.Current);
        // After D the walk wraps past the end, skips B and C because they are done, and lands on
        // A.
        Assert.True(walk.Complete("D"));
        Assert.Equal("A", walk.Current);
        Assert.Equal(AsmtFoldState.Done, walk.StateOf("B"));
        Assert.Contains("p:C", store);
    }

    [Fact]
    public void Completing_the_last_question_leaves_none_open()
    {
        var store = new List<string>();
        var walk = new AsmtProgression(["A"], () => store, "p:");
        Assert.True(walk.Complete("A"));
        Assert.False(walk.Complete("A"));
        Assert.Null(walk.Current);
        Assert.Equal(1, walk.DoneCount);
        Assert.True(walk.Reopen("A"));
        Assert.Equal(AsmtFoldState.Todo, walk.StateOf("A"));
    }
}
