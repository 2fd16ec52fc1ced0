/*
 * Checks how a quiz answer is judged right, and how attempts are counted so that only a first-time
 * right answer scores.
 */
using Raldalio.Core.Forms;

namespace Raldalio.Tests.Core;

public class FormQuizTests
{
    /// <summary>
    /// A several-choice question whose correct picks are "a" and "c".
    /// </summary>
    static readonly FormFieldDef Q = new()
    {
        Key = "q1", Kind = FormFieldKind.Quiz,
        Quiz = new FormQuizQuestionDef { Question = "Which?", Several = true, Correct = ["a", "c"] },
    };

    /// <summary>
    /// Order does not matter, so "c","a" is right, but a missing pick ("a") or an extra one
    /// ("a","b","c") is wrong.
    /// </summary>
    [Theory]
    [InlineData(true, "c", "a")]
    [InlineData(false, "a")]
    [InlineData(false, "a", "b", "c")]
    public void IsRight_wants_exactly_the_correct_picks(bool right, params string[] picks) =>
        Assert.Equal(right, FormQuiz.IsRight(Q, picks));

    [Fact]
    public void A_wrong_pick_counts_as_a_try_and_only_first_time_right_scores()
    {
        // Marking from null starts the record with this wrong pick as attempt 1; marking again
        // from it makes the right pick attempt 2.
        var wrong = FormQuiz.Mark(Q, null, ["a"]);
        var then = FormQuiz.Mark(Q, wrong, ["a", "c"]);
        Assert.True(FormQuiz.Passed(Q, then));
        Assert.False(FormQuiz.RightFirstTime(Q, then));
        Assert.Equal("Right on attempt 2", FormQuiz.Status(Q, then));
    }
}
