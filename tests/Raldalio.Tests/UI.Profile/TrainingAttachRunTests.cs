/*
 * Checks TrainingAttachRun.EachAsync, which runs an async action for each row in order, passes
 * every row the same marks object and returns how many rows finished. A later row can see through
 * the marks what an earlier row saved. A failure after a row marked a save is raised as
 * PartlyAttachedException, carrying the count done and that row's label; a failure before anything
 * was saved is raised unchanged.
 */
using EvtaRel.UI.Training;

namespace Raldalio.Tests.UI.Profile;

public class TrainingAttachRunTests
{
    [Fact]
    public async Task A_later_row_sees_the_new_course_its_owner_row_made()
    {
        // The owner key is shared by both rows, so the first row's MarkSaved makes OwnerSaved true
        // for the second.
        var owner = new object();
        var seen = new List<bool>();
        var done = await TrainingAttachRun.EachAsync(new[] { "owner", "other" }, (row, marks) =>
        {
            seen.Add(marks.OwnerSaved(owner));
            if (row == "owner") marks.MarkSaved(owner);
            return Task.CompletedTask;
        }, row => row);

        Assert.Equal(2, done);
        Assert.Equal(new[] { false, true }, seen);
    }

    [Fact]
    public async Task A_row_that_fails_after_its_record_is_made_is_named_and_the_rest_stop()
    {
        var tried = 0;
        var ex = await Assert.ThrowsAsync<PartlyAttachedException>(() => TrainingAttachRun.EachAsync(
            new[] { "Ana", "Ben", "Cy" }, (row, marks) =>
            {
                tried++;
                // The second row marks a save and then throws, so the third row never runs; Done
                // counts the one finished row, and RecordedFor comes from the label selector.
                if (row == "Ben")
                {
                    marks.MarkSaved(null);
                    throw new InvalidOperationException("The certificate was refused.");
                }
                return Task.CompletedTask;
            }, row => row));

        Assert.Equal(2, tried);
        Assert.Equal(1, ex.Done);
        Assert.Equal("Ben", ex.RecordedFor);
    }

    /// <summary>
    /// Nothing was marked before the throw, so the original exception type comes out.
    /// </summary>
    [Fact]
    public async Task A_first_row_that_fails_before_anything_is_made_fails_as_it_is()
        => await Assert.ThrowsAsync<InvalidOperationException>(() => TrainingAttachRun.EachAsync(
            new[] { "Ana" }, (_, _) => throw new InvalidOperationException("No file."), row => row));
}
